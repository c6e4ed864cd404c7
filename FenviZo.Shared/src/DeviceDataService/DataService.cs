using System.Collections.Concurrent;

namespace FenviZo.Shared.DeviceDataService
{
    /// <summary>
    /// Base of the device services: keeps the device handle and runs the device commands one at a
    /// time, in the order given, on a queue thread of its own.
    /// </summary>
    public abstract class DataService
    {
        private readonly object _queueLock = new object();
        private BlockingCollection<Action>? _queue;
        private Thread? _queueThread;

        /// <summary>The native handle of the open device; -1 while closed.</summary>
        protected int deviceHandle = -1;

        public string SerialNO { get; set; } = string.Empty;

        public bool IsConnected => deviceHandle >= 0;

        public abstract int TryOpenDevice(string sn);

        /// <summary>Stops the queue thread after the queued commands have run and marks the service closed.</summary>
        public virtual int TryCloseDevice()
        {
            StopQueueThread();
            deviceHandle = -1;
            return 0;
        }

        public abstract int TryListDevice(ref string result);

        public void StartQueueThread()
        {
            lock (_queueLock)
            {
                if (_queue != null)
                {
                    return;
                }
                var queue = new BlockingCollection<Action>();
                _queue = queue;
                _queueThread = new Thread(() =>
                {
                    foreach (Action command in queue.GetConsumingEnumerable())
                    {
                        command();
                    }
                })
                { IsBackground = true, Name = GetType().Name + " queue" };
                _queueThread.Start();
            }
        }

        /// <summary>Lets the commands already queued run, then ends the queue thread.</summary>
        public void StopQueueThread()
        {
            Thread? thread;
            lock (_queueLock)
            {
                _queue?.CompleteAdding();
                _queue = null;
                thread = _queueThread;
                _queueThread = null;
            }
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Runs the command on the queue thread and returns its result; runs it at once when no queue
        /// thread runs or when called from the queue thread itself.
        /// </summary>
        public int Invoke(Func<int> command)
        {
            var result = new TaskCompletionSource<int>();
            bool queued = Thread.CurrentThread != _queueThread && Enqueue(() =>
            {
                try
                {
                    result.SetResult(command());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return queued ? result.Task.GetAwaiter().GetResult() : command();
        }

        /// <summary>Queues the command without waiting for it; its result and failure are dropped.</summary>
        public void InvokeAsync(Func<int> command)
        {
            if (!Enqueue(() =>
            {
                try
                {
                    command();
                }
                catch (Exception)
                {
                    // Nobody waits for this command.
                }
            }))
            {
                command();
            }
        }

        private bool Enqueue(Action command)
        {
            lock (_queueLock)
            {
                if (_queue == null)
                {
                    return false;
                }
                _queue.Add(command);
                return true;
            }
        }
    }
}
