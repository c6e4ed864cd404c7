/*
 * Shows an image file on a DrawingCanvas. The combo box sets the canvas's tool (its available
 * tools plus the dragger); the shapes the tools report through AddROI and RemoveROI are added to
 * and removed from the canvas's items, each added one numbered in turn. Save writes the image with
 * its shapes at the image's pixel size.
 */
using DrawingTool;
using DrawingTool.Factory.Material;
using DrawingTool.Tools;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DrawingToolExample
{
    public partial class MainWindow : Window
    {
        private readonly Coordinate _coordinate = new();
        private readonly ImageViewModel _image = new();
        private readonly ObservableCollection<GraphicViewModelBase> _items = new();
        private int _roiCount;

        public MainWindow()
        {
            InitializeComponent();
            _items.Add(_image);
            canvas.Coordinate = _coordinate;
            canvas.Items = _items;
            toolBox.ItemsSource = canvas.AvailableTools.Append(typeof(ToolDragger)).ToList();
            toolBox.SelectedItem = typeof(ToolDragger);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.tif;*.tiff" };
            if (dialog.ShowDialog(this) != true) return;
            var bitmap = new BitmapImage(new Uri(dialog.FileName));
            // One physical unit per image pixel.
            _image.Image = bitmap;
            _image.Rect = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            _coordinate.PixelSize = new Size(bitmap.PixelWidth, bitmap.PixelHeight);
            _coordinate.PhysicalRect = _image.Rect;
            _coordinate.AutoFit();
        }

        private void Tool_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var type = (Type)toolBox.SelectedItem;
            // ToolPolygonArbitrary has no parameterless constructor; it draws a closed outline here.
            var tool = type == typeof(ToolPolygonArbitrary) ? new ToolPolygonArbitrary(true) : (ToolBase)Activator.CreateInstance(type);
            if (tool is ToolROIBase roiTool)
            {
                roiTool.AddROI += (s, args) =>
                {
                    // Numbered as added; the number is the shape's label.
                    if (args.Graphic is ROIViewModelBase roi) roi.Id = ++_roiCount;
                    _items.Add(args.Graphic);
                };
                roiTool.RemoveROI += (s, args) => _items.Remove(args.Graphic);
            }
            canvas.CurrentTool = tool;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (_image.Image == null) return;
            var dialog = new SaveFileDialog { Filter = "TIFF|*.tiff" };
            if (dialog.ShowDialog(this) != true) return;
            // SaveImage appends the .tiff extension itself.
            DrawingToolHelper.SaveImage(Path.ChangeExtension(dialog.FileName, null), _items, _coordinate);
        }
    }
}
