using System;

namespace QuasaRo
{
    /// <summary>
    /// Enum will tell you if the installation occurring is Install, Modify, Repair or Uninstall operation.
    /// </summary>
    public enum InstallationType { Install, Modify, Repair, Uninstall };

    public enum UninstallTypeEnum { Manual, Automatic, Completed };
}
