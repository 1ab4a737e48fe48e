namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    /// <summary>
    /// Tells loaders when they may start: ready while a ResourceLoader lives, and not while
    /// assets are being unloaded.
    /// </summary>
    public static class LoadSchedulerNotifier
    {
        public static bool IsReady { get; set; }

        public static bool isUnloading;
    }
}
