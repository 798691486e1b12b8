// Stand-in for the renamed telemetry backend (Seltalio.Common.Backend.EventLogger): the same uploader the game logs its events to.
namespace Seltalio.Common.Backend
{
    public static class EventLogger
    {
        public static Kiloo.Common.Backend.EventLogger instance => Kiloo.Common.Backend.EventLogger.instance;
    }
}
