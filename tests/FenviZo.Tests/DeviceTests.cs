/*
 * Checks the plug-in's device services, image transforms, pattern generators, display path and
 * sequence player against native libraries whose stub_setup entry points decide which devices,
 * monitors and frames they report. Every SE and HD test first calls Devices.Reset, directly or
 * through ConnectSE, so it starts from SE-01 and HD-01 attached and a 1920 x 1080 primary monitor
 * beside a w x h SLM monitor, while the LK220 tests attach their own devices. The sequence tests
 * learn what reached the SLM by reading the first byte of the last displayed frame whenever an
 * item is deselected, with a Stopwatch timing how long it stayed selected. Waits are bounded at
 * five seconds, so a hung run fails instead of blocking.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Service;
using FenviZo.Plugin.ViewModel;
using FenviZo.Shared.Event;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace FenviZo.Tests
{
    /// <summary>
    /// Sets up the native stand-ins (their state is per process, so every test that uses them is in
    /// the "devices" collection) and joins the plug-in's services as the program does.
    /// </summary>
    internal static class Devices
    {
        /// <summary>
        /// The HD spec in AttachHD's form; the listing test expects this exact text after the SE
        /// pairs, HD-01 as serial and the rest as description, so editing it changes that
        /// expectation.
        /// </summary>
        public const string Hd = "HD-01,0001&0002&SLM-HD2&Maker&COM3";

        /// <summary>
        /// Each stub_setup takes one spec string; several devices are separated by ';', as in the
        /// listing test's SE-01;SE-02, and a later call replaces the earlier list, which is why
        /// that test counts two SE devices and not three.
        /// </summary>
        [DllImport("EXULUS_SE_Control.dll", EntryPoint = "stub_setup")]
        public static extern void AttachSE(string spec);

        [DllImport("EXULUS_HD_Control.dll", EntryPoint = "stub_setup")]
        public static extern void AttachHD(string spec);

        [DllImport("Thorlabs.LK220.CommandLibrary-x64.dll", EntryPoint = "stub_setup")]
        public static extern void AttachLK220(string spec);

        /// <summary>
        /// The number of displays reported; with 1 the open test expects -4, the SLM monitor then
        /// not being on an extended desktop.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "stub_setup")]
        private static extern void SetDisplays(int count);

        /// <summary>
        /// Called three ways: with a monitor spec to set the screens, and with a null spec to read
        /// the last frame, first without a buffer to get its size and then with one to copy it.
        /// </summary>
        [DllImport("D2D_DISPLAY.dll", EntryPoint = "stub_setup")]
        private static extern int SetupD2D(string? spec, byte[]? lastFrame, int size);

        /// <summary>The last frame a displayer showed (BGRA).</summary>
        public static byte[] LastFrame()
        {
            // The first call returns the byte count of the last frame, 32 for a 4 x 2 BGRA frame,
            // and the second fills an array of that size.
            var frame = new byte[SetupD2D(null, null, 0)];
            SetupD2D(null, frame, frame.Length);
            return frame;
        }

        /// <summary>SE-01 and HD-01 attached and closed; a primary monitor and the SLM's (w x h, or none).</summary>
        public static void Reset(int w = 4, int h = 2, bool slmMonitor = true, int displays = 2)
        {
            AttachSE("");
            AttachSE("SE-01");
            AttachHD("");
            AttachHD(Hd);
            SetDisplays(displays);
            // The SLM's entry starts with 0,1, the pair the display test reads back as the
            // displayer's screen ID; with slmMonitor false the slm tag is dropped and OpenDevice
            // returns -3.
            SetupD2D($"0,0,1920,1080,Primary;0,1,{w},{h},SLM{(slmMonitor ? ",slm" : "")}", null, 0);
        }

        /// <summary>A connected SE service with the image service the program joins to it, on a w x h SLM screen.</summary>
        public static (EventAggregator ea, EXULUS_SEDataService ds, ImageService images) ConnectSE(int w = 4, int h = 2)
        {
            Reset(w, h);
            var ea = new EventAggregator();
            var ds = new EXULUS_SEDataService(ea);
            Assert.Equal(0, ds.OpenDevice("SE-01"));
            // Init comes after OpenDevice; the pattern test then reads the SLM's w x h back as
            // ScreenWidth and ScreenHeight, 64 x 32 giving 2048-byte images.
            var images = new ImageService(ea, ds);
            images.Init();
            return (ea, ds, images);
        }

        /// <summary>A 4 x 2 frame of one grey level, in Gray8 and BGRA.</summary>
        public static ImageData Frame(byte level)
        {
            // Each pixel is one byte in SingleChannelData and four in MultiChannelsData, so 8 and
            // 32 bytes; every byte equals level, which lets a test recognise the frame from its
            // first byte.
            return new ImageData { XSize = 4, YSize = 2, SingleChannelData = Enumerable.Repeat(level, 8).ToArray(), MultiChannelsData = Enumerable.Repeat(level, 32).ToArray() };
        }
    }

    [Collection("devices")]
    public class DeviceServiceTests
    {
        [Fact]
        public void ListsTheAttachedSeAndHdDevicesAsSerialDescriptionPairs()
        {
            Devices.Reset();
            Devices.AttachSE("SE-01;SE-02");
            string list = string.Empty;

            // 3 counts SE-01 and SE-02 from the spec just attached plus HD-01 from Reset; each
            // device adds its serial, description and a trailing comma to list.
            Assert.Equal(3, EXULUSDataService.TryListAllDevices(ref list));
            Assert.Equal($"SE-01,Thorlabs SLM,SE-02,Thorlabs SLM,{Devices.Hd},", list);
        }

        /// <summary>
        /// Return codes as expected here: 0 opened, -1 unknown serial, -2 the HD-02 attached
        /// without power, -3 no monitor tagged slm, -4 a single display.
        /// </summary>
        [Theory]
        [InlineData(false, "SE-01", true, 2, 0)]
        [InlineData(false, "SE-09", true, 2, -1)]
        [InlineData(false, "SE-01", false, 2, -3)]
        [InlineData(false, "SE-01", true, 1, -4)]
        [InlineData(true, "HD-01", true, 2, 0)]
        [InlineData(true, "HD-09", true, 2, -1)]
        [InlineData(true, "HD-02", true, 2, -2)]
        public void OpenDeviceNeedsTheDevicePoweredAndTheSlmMonitorOnAnExtendedDesktop(bool hd, string sn, bool slmMonitor, int displays, int expected)
        {
            Devices.Reset(slmMonitor: slmMonitor, displays: displays);
            // HD-02 is attached with nopower beside HD-01, so an unknown serial (-1) and an
            // unpowered device (-2) can be told apart.
            Devices.AttachHD($"{Devices.Hd};HD-02,0001&0002&SLM-HD2&Maker&COM4,nopower");
            var ea = new EventAggregator();
            EXULUSDataService ds = hd ? new EXULUS_HDxDataService(ea) : new EXULUS_SEDataService(ea);

            Assert.Equal(expected, ds.TryOpenDevice(sn));
            Assert.Equal(expected == 0, ds.IsConnected);
            // Closing keeps a device opened here from staying open into the next test of the
            // collection.
            ds.TryCloseDevice();
        }

        [Fact]
        public void TryCloseDeviceClosesTheDeviceHandle()
        {
            var (ea, se, _) = Devices.ConnectSE();
            var hd = new EXULUS_HDxDataService(ea);
            Assert.Equal(0, hd.OpenDevice("HD-01"));
            bool flip = false;
            byte ack = 0;

            Assert.Equal(0, se.TryCloseDevice());
            Assert.Equal(0, hd.TryCloseDevice());

            Assert.False(se.IsConnected);
            Assert.False(hd.IsConnected);
            // After the close, native calls on handle 0 return -1, so the check reaches the native
            // side and not only the IsConnected flags.
            Assert.Equal(-1, EXULUS_SECommandProvider.EXULUS_SE_GetHorizontalFlip(0, ref flip));
            Assert.Equal(-1, EXULUS_HDxCommandProvider.EXULUS_HDx_CheckCommunication(0, ref ack));
        }

        [Fact]
        public void SettingsRoundTripThroughTheQueueToTheDevice()
        {
            var (ea, se, _) = Devices.ConnectSE();
            var hd = new EXULUS_HDxDataService(ea);
            Assert.Equal(0, hd.OpenDevice("HD-01"));

            // Writes come before reads: SE vertical flip, set true then false, must read false, so
            // the last write wins, and HD horizontal flip, never written, reads false.
            se.SetHorizontalFlip(true);
            se.SetVerticalFlip(true);
            se.SetVerticalFlip(false);
            hd.SetVerticalFlip(true);
            hd.SetPhaseStrokeMode(true);
            hd.SetTestPatternStatus(true);

            Assert.True(se.GetHorizontalFlip());
            Assert.False(se.GetVerticalFlip());
            Assert.False(hd.GetHorizontalFlip());
            Assert.True(hd.GetVerticalFlip());
            Assert.True(hd.GetPhaseStrokeMode());
            Assert.True(hd.GetTestPatternStatus());
            Assert.True(hd.SaveDefaultSetting());
        }

        [Fact]
        public void HdCommandsThrowOnceTheDeviceLosesPower()
        {
            Devices.Reset();
            var hd = new EXULUS_HDxDataService(new EventAggregator());
            Assert.Equal(0, hd.OpenDevice("HD-01"));
            hd.PollingCheck();

            // Re-attaching HD-01 with nopower while it is open makes later commands throw;
            // PollingCheck passed once above, so the throw comes from the power loss.
            Devices.AttachHD(Devices.Hd + ",nopower");

            Assert.Throws<Exception>(() => hd.PollingCheck());
            Assert.Throws<Exception>(() => hd.SetPhaseStrokeMode(true));
            Assert.Throws<Exception>(() => hd.SaveDefaultSetting());
        }

        [Fact]
        public void Lk220ListsOnlyOtherLk220sAndReadsTheTemperatureWhileConnected()
        {
            // Three devices, one a KPC101 that the LK220 list leaves out; the trailing 24.5 on
            // LK-01 is the temperature GetActualTemp later returns.
            Devices.AttachLK220("LK-01,0001&0002&LK220&Maker&COM5,24.5;K-01,0001&0003&KPC101&Maker&COM6;LK-02,0001&0002&LK220&Maker&COM7");
            var lk = new LK220ConnectService();
            Assert.Equal(new[] { "LK-01", "LK-02" }, lk.TryListDevice().Select(d => d.SerialNumber));

            Assert.True(lk.Connect("LK-01"));
            lk.SetControlSensorMode(1);
            lk.SetExtSensorConstant(3);

            Assert.Equal("LK-01", lk.ConnectedSN);
            // The connected LK-01 drops out of the list, leaving only the other LK220.
            Assert.Equal(new[] { "LK-02" }, lk.TryListDevice().Select(d => d.SerialNumber));
            Assert.Equal(1, lk.GetControlSensorMode());
            Assert.Equal(24.5, lk.GetActualTemp());

            Assert.True(lk.Disconnect());
            Assert.False(lk.IsConnected);
            // After disconnecting, the sensor mode reads 0 instead of throwing, while the
            // temperature read throws.
            Assert.Equal(0, lk.GetControlSensorMode());
            Assert.Throws<Exception>(() => lk.GetActualTemp());
        }

        [Fact]
        public void Lk220ConnectFailsForAnUnknownSerialAndAFailingReadThrows()
        {
            // fail in place of a temperature makes the read throw even though Connect succeeds.
            Devices.AttachLK220("LK-01,0001&0002&LK220&Maker&COM5,fail");
            var lk = new LK220ConnectService();

            Assert.False(lk.Connect("LK-09"));
            Assert.True(lk.Connect("LK-01"));
            Assert.Throws<Exception>(() => lk.GetActualTemp());
        }

        [Fact]
        public void TransformsTurnAndMirrorTheImageAndTrackTheirStatus()
        {
            var (_, _, images) = Devices.ConnectSE();
            images.UpdateOriginalImageData(new ImageData { XSize = 4, YSize = 2, SingleChannelData = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } });

            // Transforms are not undone between checks, so each one acts on the state the previous
            // one left unless ResetTransformation is called.
            void Check(Action transform, ImageRotation rotation, Flip flip, params byte[] pixels)
            {
                transform();
                Assert.Equal(rotation, images.GetRotationStatus());
                Assert.Equal(flip, images.GetFlipStatus());
                Assert.Equal(pixels, images.TransformedImageData.SingleChannelData);
            }

            // A turned 4 x 2 image is scaled to the screen's height (1 x 2) and centred.
            Check(images.RotateRight90, ImageRotation.deg90, Flip.None, 0, 2, 0, 0, 0, 4, 0, 0);
            // ResetTransformation brings back the original pixels with deg0 and no flip, so the
            // left turn below starts from the untransformed image.
            Check(images.ResetTransformation, ImageRotation.deg0, Flip.None, 1, 2, 3, 4, 5, 6, 7, 8);
            Check(images.RotateLeft90, ImageRotation.deg270, Flip.None, 0, 7, 0, 0, 0, 5, 0, 0);
            Check(images.ResetTransformation, ImageRotation.deg0, Flip.None, 1, 2, 3, 4, 5, 6, 7, 8);
            // Flips toggle: horizontal reverses each row (4 3 2 1 / 8 7 6 5), adding vertical
            // gives Both (8 down to 1), and horizontal again leaves only Vertical (5 6 7 8 / 1 2 3
            // 4).
            Check(images.FlipHorizontal, ImageRotation.deg0, Flip.Horizon, 4, 3, 2, 1, 8, 7, 6, 5);
            Check(images.FlipVertical, ImageRotation.deg0, Flip.Both, 8, 7, 6, 5, 4, 3, 2, 1);
            Check(images.FlipHorizontal, ImageRotation.deg0, Flip.Vertical, 5, 6, 7, 8, 1, 2, 3, 4);
            // On a mirrored image a right turn is kept as a left one, mirrored after it.
            Check(images.RotateRight90, ImageRotation.deg270, Flip.Vertical, 0, 6, 0, 0, 0, 8, 0, 0);
        }

        [Fact]
        public void PatternsFillTheSlmSizedImage()
        {
            var (_, ds, images) = Devices.ConnectSE(64, 32);
            int w = images.ScreenWidth, h = images.ScreenHeight;
            var patterns = new Action<byte[]>[]
            {
                buffer => ds.GenerateFresnelLens(w, h, 6.3e-6, 0.25, 633e-9, 633e-9, 1, buffer),
                buffer => ds.GenerateDiffraction(w, h, 6.3e-6, 633e-9, 0.1, 45, buffer),
                buffer => ds.GenerateVortex(w, h, 1, 633e-9, 633e-9, 1, buffer),
                buffer => ds.GenerateCubicPhase(w, h, 6.3e-6, 100, 633e-9, 633e-9, 1, buffer),
            };

            // Each generator writes into OriginalImageData after images.Reset; a length of 64 * 32
            // = 2048 shows the buffer matches the screen, and more than one distinct value rules
            // out a flat image.
            foreach (var generate in patterns)
            {
                images.Reset();
                generate(images.OriginalImageData.SingleChannelData);
                Assert.Equal(64 * 32, images.OriginalImageData.SingleChannelData.Length);
                Assert.True(images.OriginalImageData.SingleChannelData.Distinct().Count() > 1);
            }
            // The same Fresnel call with its fourth argument 0 in place of 0.25 must throw.
            Assert.Throws<Exception>(() => ds.GenerateFresnelLens(w, h, 6.3e-6, 0, 633e-9, 633e-9, 1, images.OriginalImageData.SingleChannelData));
        }

        [Fact]
        public void DisplayImageShowsTheFrameOnTheSlmUntilTheDisplayerIsDestroyed()
        {
            var (ea, ds, _) = Devices.ConnectSE();
            byte[] frame = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();

            // The 32-byte frame is 4 x 2 BGRA; it must land on the screen whose ID matches the
            // SLM's 0,1 entry from Reset.
            ds.DisplayImage(frame, 4, 2, 16);
            Assert.Equal((0, 1), ds.GetD2DDisplayerScreenID());
            Assert.Equal(frame, Devices.LastFrame());

            // After DestroyD2DDisplayerEvent the next DisplayImage shows nothing new, so LastFrame
            // still holds the 0 to 31 ramp.
            ea.GetEvent<DestroyD2DDisplayerEvent>().Publish();
            ds.DisplayImage(new byte[32], 4, 2, 16);
            Assert.Equal(frame, Devices.LastFrame());
        }
    }

    [Collection("devices")]
    public class SequenceTests
    {
        /// <summary>A sequence of 4 x 2 frames (item i shows grey level i + 1); each item's end is
        /// recorded with the level on the SLM and how long the item was selected.</summary>
        private static (EXULUSSequence seq, ConcurrentQueue<(int index, byte level, long ms)> shown, EventAggregator ea) Sequence(params int[] durations)
        {
            var (ea, ds, images) = Devices.ConnectSE();
            var seq = new EXULUSSequence(ea, ds, images);
            var shown = new ConcurrentQueue<(int, byte, long)>();
            for (int i = 0; i < durations.Length; i++)
            {
                var item = new SequenceItem { Index = i, Name = $"S{i}", Duration = durations[i], Data = Devices.Frame((byte)(i + 1)) };
                var clock = new Stopwatch();
                item.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(SequenceItem.IsSelected) && item.IsSelected)
                    {
                        clock.Restart();
                    }
                    else if (e.PropertyName == nameof(SequenceItem.IsSelected))
                    {
                        shown.Enqueue((item.Index, Devices.LastFrame().FirstOrDefault(), clock.ElapsedMilliseconds));
                    }
                };
                seq.Items.Add(item);
            }
            return (seq, shown, ea);
        }

        [Fact]
        public async Task StartShowsEachFrameForItsDurationInOrderUntilStopped()
        {
            var (seq, shown, _) = Sequence(30, 30, 30);

            Task run = seq.Start();
            // Four records need one wrap: without a mode set the run loops 0, 1, 2 and back to 0
            // until Stop, each level one above its index.
            Assert.True(SpinWait.SpinUntil(() => shown.Count >= 4, 5000));
            seq.Stop();
            await run.WaitAsync(TimeSpan.FromSeconds(5));

            var first = shown.Take(4).ToArray();
            Assert.Equal(new[] { 0, 1, 2, 0 }, first.Select(s => s.index));
            Assert.Equal(new byte[] { 1, 2, 3, 1 }, first.Select(s => s.level));
            // Each item must stay selected for its 30 ms duration, with 1 ms of timer slack.
            Assert.All(first, s => Assert.True(s.ms >= 29, $"{s.ms} ms"));
            Assert.False(seq.IsRunning);
            int count = shown.Count;
            // No record may arrive in the 100 ms after the run ends, so Stop halts the loop rather
            // than leaving frames changing.
            Thread.Sleep(100);
            Assert.Equal(count, shown.Count);
        }

        [Fact]
        public async Task CycleModeRunsCycleNumberCyclesCountingDown()
        {
            var (seq, shown, ea) = Sequence(10, 10);
            var states = new ConcurrentQueue<bool>();
            // The true argument is Prism's keepSubscriberReferenceAlive, so the method-group
            // delegate is held strongly and not dropped as a weak reference during the run.
            ea.GetEvent<UpdateSequenceStateEvent>().Subscribe(states.Enqueue, true);
            var countDown = new List<uint>();
            seq.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(EXULUSSequence.CountDownCycle))
                {
                    countDown.Add(seq.CountDownCycle);
                }
            };
            // SeqMode 1 with CycleNumber 3 plays both items three times, six records, while
            // CountDownCycle reports 3, 2, 1, 0 and the state event gives true at the start and
            // false at the end.
            seq.SeqMode = 1;
            seq.CycleNumber = 3;

            await seq.Start().WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, shown.Select(s => s.index));
            Assert.Equal(new uint[] { 3, 2, 1, 0 }, countDown);
            Assert.False(seq.IsRunning);
            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public async Task ARunStartedBeforeTheStoppedRunEndsCanBeStopped()
        {
            var (seq, _, ea) = Sequence(1000);
            Task first = seq.Start();
            Assert.True(SpinWait.SpinUntil(() => seq.IsRunning && seq.Items[0].IsSelected, 5000));
            // The stopped run ends only after the second run has started.
            using var started = new ManualResetEventSlim();
            // The handler blocks the thread that publishes UpdateStatusEvent until started is set,
            // which happens only after the second Start call.
            ea.GetEvent<UpdateStatusEvent>().Subscribe(_ => started.Wait(5000), true);

            seq.Stop();
            Task second = seq.Start();
            started.Set();
            await first.WaitAsync(TimeSpan.FromSeconds(5));
            // This Stop must reach the second run; if the ending first run took it, second would
            // not finish within five seconds.
            seq.Stop();

            await second.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(seq.IsRunning);
        }

        [Fact]
        public async Task PauseHoldsTheFrameUntilContinue()
        {
            var (seq, shown, _) = Sequence(20, 10);
            seq.SeqMode = 1;
            using var paused = new ManualResetEventSlim();
            seq.Items[0].PropertyChanged += (s, e) =>
            {
                // Paused as the first frame is shown, once the run has started.
                if (seq.Items[0].IsSelected && !paused.IsSet)
                {
                    SpinWait.SpinUntil(() => seq.IsRunning, 5000);
                    seq.Pause();
                    paused.Set();
                }
            };

            Task run = seq.Start();
            Assert.True(paused.Wait(5000));
            // 300 ms is far beyond item 0's 20 ms, so an empty record list shows the pause held
            // the first frame.
            Thread.Sleep(300);
            Assert.True(seq.IsRunning && seq.IsPause);
            Assert.Empty(shown);

            seq.Continue();
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(new[] { 0, 1 }, shown.Select(s => s.index));
            // Item 0's Stopwatch kept running through the pause, so its time includes the 300 ms
            // wait.
            Assert.True(shown.First().ms >= 300);
        }

        [Fact]
        public void RemoveDeletesTheFocusedItemsRenumbersAndSelectsTheNeighbour()
        {
            var (seq, _, _) = Sequence(10, 10, 10, 10);
            var kept = new[] { seq.Items[0], seq.Items[2] };
            // Items 1 and 3 are focused; Remove deletes those, keeps 0 and 2 renumbered 0 and 1,
            // and selects the former item 2.
            seq.Items[1].IsFocused = true;
            seq.Items[3].IsFocused = true;

            seq.Remove(true);

            Assert.Equal(kept, seq.Items);
            Assert.Equal(new[] { 0, 1 }, seq.Items.Select(i => i.Index));
            Assert.Same(kept[1], seq.SelectedItem);
        }

        [Fact]
        public void ApplyToAllCopiesTheSelectedDuration()
        {
            var (seq, _, _) = Sequence(10, 70, 20);
            seq.SelectedItem = seq.Items[1];

            // The selected item's 70 replaces the other items' 10 and 20.
            seq.ApplyToAll();

            Assert.All(seq.Items, i => Assert.Equal(70, i.Duration));
        }

        [Fact]
        public void OverlapAddsTheItemsModulo256AndDragMovesAnItem()
        {
            var (ea, ds, images) = Devices.ConnectSE();
            var container = new UnityContainerExtension();
            container.RegisterInstance(typeof(IEventAggregator), ea);
            container.RegisterInstance(typeof(EXULUSDataService), ds);
            container.RegisterInstance(typeof(ImageService), images);
            ContainerLocator.SetContainerExtension(container);
            var slide = new SlideViewModel(ea, images);
            var items = new byte[] { 200, 100, 7 }.Select((level, i) => new ItemModel { Index = i, Name = $"O{i}", Data = Devices.Frame(level) }).ToArray();
            foreach (var item in items)
            {
                slide.OverlappingItems.Add(item);
            }

            slide.OverlapCommand.Execute(null);
            // Bytes add modulo 256: 200 + 100 + 7 = 307, and 307 - 256 = 51; the sum fills the
            // BGRA result and is also written as the image service's original single-channel
            // image.
            Assert.Equal(Devices.Frame(51).MultiChannelsData, slide.OverlappedData.MultiChannelsData);
            Assert.Equal(Devices.Frame(51).SingleChannelData, images.OriginalImageData.SingleChannelData);

            // Dragging item 2 onto item 0 puts it before its target, giving 2, 0, 1, with the
            // indices renumbered 0, 1, 2.
            slide.CurrentOverlappingDragItem = items[2];
            slide.TargetOverlappingDropItem = items[0];
            slide.OverlappingDragFinishCommand.Execute(null);
            Assert.Equal(new[] { items[2], items[0], items[1] }, slide.OverlappingItems);
            Assert.Equal(new[] { 0, 1, 2 }, slide.OverlappingItems.Select(i => i.Index));

            // A drag that ends on no item leaves both lists as they were.
            slide.TargetOverlappingDropItem = null;
            slide.OverlappingDragFinishCommand.Execute(null);
            Assert.Equal(new[] { items[2], items[0], items[1] }, slide.OverlappingItems);
            // A sequence drag with no drop target set leaves its single item in place.
            var step = new SequenceItem { Name = "S0", Duration = 10, Data = Devices.Frame(1) };
            slide.Sequence.Items.Add(step);
            slide.CurrentSequenceDragItem = step;
            slide.SequenceDragFinishCommand.Execute(null);
            Assert.Equal(new[] { step }, slide.Sequence.Items);
        }
    }
}
