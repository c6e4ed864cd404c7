using System.Windows;
using System.Windows.Controls;
using FenviZo.Plugin.Plugin;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Plugin.Example
{
    /// <summary>
    /// Does a host program's part for the plug-in: lists the devices, connects the first one,
    /// shows the plug-in's views in a window and disconnects when the window closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            // A host creates the plug-in on its running UI thread.
            app.Startup += (sender, e) => Start(app);
            app.Run();
        }

        private static void Start(Application app)
        {
            var entry = new EXULUSPluginEntry();
            if (entry.GetAvailableDevices(out string devices) == 0)
            {
                MessageBox.Show("No device found.");
                app.Shutdown();
                return;
            }

            // The first window is the MainWindow that owns the message box of a failed connect.
            var window = new Window { Title = "Plug-in example", Width = 1280, Height = 800 };
            DevicePlugin plugin = entry.CreatePlugin();
            PluginControler controller = plugin.GetControler();
            controller.Connect(devices.Split(',')[0]);
            if (!controller.IsConnected())
            {
                window.Close();
                app.Shutdown();
                return; // Connect has told why
            }

            FrameworkElement top = plugin.GetPluginUI().GetTopView();
            DockPanel.SetDock(top, Dock.Top);
            var panel = new DockPanel();
            panel.Children.Add(top);
            panel.Children.Add(plugin.GetPluginUI().GetMainView());
            window.Content = panel;
            window.Closed += (sender, e) => controller.Disconnect();
            window.Show();
        }
    }
}
