/*
 * Fixed English display strings for the back end's status messages and media category names, held
 * as constants.
 */
namespace FENROZA.Localization.Foundation.Private
{
    /// <summary>
    /// The back end's display strings.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Being const, these values are copied into calling assemblies at build time, so changing
        /// one requires rebuilding those callers.
        /// </summary>
        public const string ReconcileFileIndex = "Reconciling the file index";
        public const string Checkinglocalmedia = "Checking local media...";
        public const string Checkinglocalmediadone = "Checking local media done.";
        public const string MyMusic = "My Music";
        public const string MyPhotos = "My Photos";
        public const string SocialAlerts = "Social Alerts";
        public const string MyVideos = "My Videos";
        public const string WebSites = "Web Sites";
    }
}
