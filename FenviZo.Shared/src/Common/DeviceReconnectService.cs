namespace FenviZo.Shared.Common
{
    public class PreviewReconnectionEventParam
    {
    }

    public class ReconnectionedEventParam
    {
        public ReconnectionedEventParam(bool isSuccessful)
        {
            IsSuccessful = isSuccessful;
        }

        public bool IsSuccessful { get; }
    }

    /// <summary>Tries to get a lost device back.</summary>
    public static class DeviceReconnectService
    {
        private const int TryCount = 3;
        private static readonly TimeSpan TryPause = TimeSpan.FromSeconds(1);

        /// <summary>Raised on the caller's thread before the first try.</summary>
        public static event Action<PreviewReconnectionEventParam>? PreviewReconnect;

        /// <summary>Raised once the tries are over, telling whether one succeeded.</summary>
        public static event Action<ReconnectionedEventParam>? Reconnected;

        /// <summary>
        /// Calls tryReconnect up to three times, a second apart, until it returns true (an exception
        /// counts as false); onFailed, when given, is called after the last failed try.
        /// </summary>
        public static Task Reconnect(Func<bool> tryReconnect, Action? onFailed)
        {
            PreviewReconnect?.Invoke(new PreviewReconnectionEventParam());
            return Task.Run(async () =>
            {
                bool isSuccessful = false;
                for (int i = 0; i < TryCount && !isSuccessful; i++)
                {
                    if (i > 0)
                    {
                        await Task.Delay(TryPause);
                    }
                    try
                    {
                        isSuccessful = tryReconnect();
                    }
                    catch (Exception)
                    {
                        isSuccessful = false;
                    }
                }
                Reconnected?.Invoke(new ReconnectionedEventParam(isSuccessful));
                if (!isSuccessful)
                {
                    onFailed?.Invoke();
                }
            });
        }
    }
}
