namespace BeastBreaker.AssetManagement
{
    /// <summary>
    /// Groups of loaded assets that are waited on and released together. Tracking is the default
    /// group of the loads that name none.
    /// </summary>
    public enum AssetGroup
    {
        Tracking,
        Expedition,
        Shared,
        Climate,
        DynamicContent,
        FluxLobby,
        FontsAndIcons,
        Gameplay,
        DialogueOverlay,
        Region
    }
}
