namespace FenviZo.Shared.PollingService
{
    public class PollingExecuteEventArgs : EventArgs
    {
    }

    public interface IPollingService
    {
        event EventHandler<PollingExecuteEventArgs>? PollingExecuteEvent;

        void Start();

        void Stop();
    }

    /// <summary>
    /// Raises PollingExecuteEvent on a worker thread every interval from Start until Stop. The next
    /// interval starts when the handlers return, so two raises never overlap.
    /// </summary>
    public class PollingService : IPollingService
    {
        private readonly TimeSpan _interval;
        private CancellationTokenSource? _cancellation;

        public PollingService(TimeSpan interval)
        {
            _interval = interval;
        }

        public event EventHandler<PollingExecuteEventArgs>? PollingExecuteEvent;

        public void Start()
        {
            if (_cancellation != null)
            {
                return;
            }
            var cancellation = new CancellationTokenSource();
            _cancellation = cancellation;
            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(_interval, cancellation.Token);
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }
                    PollingExecuteEvent?.Invoke(this, new PollingExecuteEventArgs());
                }
            });
        }

        /// <summary>Ends the polling without waiting for a raise in progress, so a handler may call it.</summary>
        public void Stop()
        {
            _cancellation?.Cancel();
            _cancellation = null;
        }
    }
}
