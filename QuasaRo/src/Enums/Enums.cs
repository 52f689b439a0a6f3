namespace QuasaRo.Enums
{
    /// <summary>
    /// What this run of the installer does: Install from the downloaded copy, Modify from the copy
    /// in the package cache, which the user then turns into Repair or UnInstall.
    /// </summary>
    public enum InstallationTypeEnum { Install, Modify, Repair, UnInstall }

    /// <summary>
    /// Default means the machine has not been checked yet.
    /// </summary>
    public enum MachineTypeEnum { Default, WinX32, WinX64 }

    /// <summary>
    /// The action of a group's button; None shows no button.
    /// </summary>
    public enum GroupTypeEnum { None, Install, Update, Uninstall, Repair }

    /// <summary>
    /// None: nothing of the product is installed. Open: installed, current and launchable.
    /// Update: an older version is installed. Repair and UnInstall: installed, waiting for that job.
    /// InProgress: a job of the tile is running.
    /// </summary>
    public enum TileTypeEnum { None, Open, Update, Repair, UnInstall, InProgress }

    public enum AnimationMode { None, Fast, Medium, Slow }
}
