/// <summary>
/// The keys of the UI messages sent through EventManager.
/// </summary>
public static class EventKeyUI
{
    /// <summary>The loaded content shows: the loading screen can go.</summary>
    public const string LoadingShow = "LoadingShow";
    /// <summary>The loading screen is going.</summary>
    public const string HideLoadingScreen = "HideLoadingScreen";
}
