// Stand-in for the maker's HTTP client, device utility and purchase validation (Kiloo.Common.HTTP, .Plugins.DeviceUtility, .Backend.PurchaseValidation): no network, no device.
using System;

namespace Kiloo.Common.HTTP
{
    public static class WebClient
    {
        [Flags]
        public enum ClearCacheFlags
        {
            EXPIRED = 1,
            ALL = 2
        }

        // Seconds; OnlineSettings uses it as its fetch timeout.
        public static float timeout = 30f;

        // There is no response cache, so there is nothing to clear.
        public static void ClearCache(ClearCacheFlags flags, double maxAgeSeconds)
        {
        }
    }

    public static class KilooWebClient
    {
        private static string identifier;

        public static void InitAutomatically(string identifier)
        {
            KilooWebClient.identifier = identifier;
        }
    }
}

namespace Kiloo.Common.Plugins.DeviceUtility
{
    public static class DeviceUtility
    {
        public static void Init()
        {
        }

        // No device, so no advertising id.
        public static string GetAndroidAdvertisingID()
        {
            return string.Empty;
        }
    }
}

namespace Kiloo.Common.Backend.PurchaseValidation
{
    public interface IPurchaseValidationServer
    {
    }

    public class PurchaseValidationServer : IPurchaseValidationServer
    {
        public bool debug;
        private readonly Uri url;

        public PurchaseValidationServer(Uri url)
        {
            this.url = url;
        }
    }
}
