/*
 * Tests shared infrastructure: the DataService command queue, PollingService ticking,
 * DeviceReconnectService retries and events, and language switching in the localization template.
 * Each test drives real objects and observes threads, counts or event order rather than mocks.
 * DeviceReconnectService and LocalizationManager are static or single-instance, so their tests
 * detach handlers or restore English afterwards.
 */
using System.ComponentModel;
using FenviZo.Shared.Common;
using FenviZo.Shared.DeviceDataService;
using FenviZo.Shared.Localization;
using FenviZo.Shared.PollingService;
using Xunit;

namespace FenviZo.Tests
{
    public class DataServiceTests
    {
        /// <summary>
        /// Opening sets a nonzero handle and starts the base class's queue thread, after which
        /// IsConnected is true and commands go through that thread.
        /// </summary>
        private class QueueDataService : DataService
        {
            public override int TryOpenDevice(string sn)
            {
                deviceHandle = 1;
                StartQueueThread();
                return 0;
            }

            public override int TryListDevice(ref string result)
            {
                return 0;
            }
        }

        [Fact]
        public void QueuedCommandsRunInOrderOnTheQueueThreadUntilClosed()
        {
            var service = new QueueDataService();
            var ran = new List<(int value, int thread)>();
            int testThread = Environment.CurrentManagedThreadId;

            Assert.Equal(0, service.TryOpenDevice("SN1"));
            Assert.True(service.IsConnected);
            for (int i = 0; i < 5; i++)
            {
                int value = i;
                // Value 0 sleeps 5 ms and value 4 sleeps 1 ms; if they ran concurrently, later
                // values would land first, so the ordered list shows one-at-a-time execution.
                service.InvokeAsync(() => { Thread.Sleep(5 - value); ran.Add((value, Environment.CurrentManagedThreadId)); return value; });
            }
            // Invoke waits and returns the command's result, so the five queued commands have all
            // run by the time it returns.
            Assert.Equal(42, service.Invoke(() => { ran.Add((5, Environment.CurrentManagedThreadId)); return 42; }));
            // An exception from the command is rethrown to Invoke's caller.
            Assert.Throws<InvalidOperationException>(() => service.Invoke(() => throw new InvalidOperationException()));

            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, ran.Select(r => r.value));
            Assert.Single(ran.Select(r => r.thread).Distinct());
            // All six ran on one thread that is not the test's.
            Assert.NotEqual(testThread, ran[0].thread);

            // Closed: no queue thread, so a command runs at once on the caller's thread.
            Assert.Equal(0, service.TryCloseDevice());
            Assert.False(service.IsConnected);
            Assert.Equal(testThread, service.Invoke(() => Environment.CurrentManagedThreadId));
        }
    }

    public class PollingServiceTests
    {
        [Fact]
        public void TicksWithoutOverlapUntilStopped()
        {
            // The 10 ms interval is shorter than the 30 ms handler, so any overlapping tick would
            // push running above 1.
            var polling = new PollingService(TimeSpan.FromMilliseconds(10));
            int ticks = 0, running = 0, overlaps = 0;
            polling.PollingExecuteEvent += (sender, e) =>
            {
                if (Interlocked.Increment(ref running) > 1)
                {
                    Interlocked.Increment(ref overlaps);
                }
                Thread.Sleep(30);
                Interlocked.Increment(ref ticks);
                Interlocked.Decrement(ref running);
            };

            polling.Start();
            // Waits up to five seconds for three ticks before stopping.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref ticks) >= 3, TimeSpan.FromSeconds(5)));
            polling.Stop();
            // The first wait lets a tick in progress at Stop finish; the second shows no tick
            // follows.
            Thread.Sleep(100);
            int stoppedAt = Volatile.Read(ref ticks);
            Thread.Sleep(100);

            Assert.Equal(stoppedAt, Volatile.Read(ref ticks));
            Assert.Equal(0, overlaps);
        }
    }

    // Its reconnect event stops running sequences: kept apart from the sequence tests.
    [Collection("devices")]
    public class DeviceReconnectServiceTests
    {
        [Fact]
        public async Task ReportsSuccessOnceATrySucceedsAndFailureAfterItsTries()
        {
            var log = new List<string>();
            Action<PreviewReconnectionEventParam> preview = e => log.Add("preview");
            Action<ReconnectionedEventParam> reconnected = e => log.Add("reconnected " + e.IsSuccessful);
            DeviceReconnectService.PreviewReconnect += preview;
            DeviceReconnectService.Reconnected += reconnected;
            // The events are static; the finally block detaches the handlers so they do not
            // outlive this test.
            try
            {
                // A try that throws counts as failed; the second try succeeds.
                int tries = 0;
                await DeviceReconnectService.Reconnect(() =>
                {
                    log.Add("try");
                    return ++tries == 1 ? throw new IOException() : true;
                }, null);
                Assert.Equal(new[] { "preview", "try", "try", "reconnected True" }, log);

                log.Clear();
                bool failedCalled = false;
                // Every try fails: after three, the failure callback runs and Reconnected reports
                // False.
                await DeviceReconnectService.Reconnect(() => { log.Add("try"); return false; }, () => failedCalled = true);
                Assert.Equal(new[] { "preview", "try", "try", "try", "reconnected False" }, log);
                Assert.True(failedCalled);
            }
            finally
            {
                DeviceReconnectService.PreviewReconnect -= preview;
                DeviceReconnectService.Reconnected -= reconnected;
            }
        }
    }

    /// <summary>
    /// Its member names also work as indexer keys: service["Farewell"] finds the same text as
    /// SharedTestKey.Farewell.
    /// </summary>
    public enum SharedTestKey
    {
        Hello,
        Farewell,
        Untranslated,
    }

    public class LocalizationTests
    {
        private class TestLocalizationService : LocalizationServiceTemplate<SharedTestKey>
        {
        }

        [Fact]
        public void TextsFollowTheLanguageWithEnglishFallbackAndListenersAreTold()
        {
            var manager = LocalizationManager.GetInstance();
            var service = new TestLocalizationService();
            var changed = new List<string>();
            ((INotifyPropertyChanged)service).PropertyChanged += (sender, e) => changed.Add(e.PropertyName + " " + manager.CurrentLanguage);
            manager.AddListener(service);
            try
            {
                // An empty language selects en; a key with no text returns its own name, as
                // Untranslated does.
                manager.SetLanguage("");
                Assert.Equal("en", manager.CurrentLanguage);
                Assert.Equal("Hello", service.GetLocalizationString(SharedTestKey.Hello));
                Assert.Equal("Good\nbye", service["Farewell"]);
                Assert.Equal("Untranslated", service.GetLocalizationString(SharedTestKey.Untranslated));

                // German has a table without Farewell; French has none.
                manager.SetLanguage("de");
                Assert.Equal("Hallo", service.GetLocalizationString(SharedTestKey.Hello));
                Assert.Equal("Good\nbye", service.GetLocalizationString(SharedTestKey.Farewell));
                manager.SetLanguage("fr");
                Assert.Equal("Hello", service["Hello"]);

                // Each SetLanguage raises one indexer change, Item[], after CurrentLanguage
                // already holds the new value.
                Assert.Equal(new[] { "Item[] en", "Item[] de", "Item[] fr" }, changed);
            }
            finally
            {
                // LocalizationManager is one shared instance, so English is restored for other
                // tests.
                manager.SetLanguage("");
            }
        }
    }
}
