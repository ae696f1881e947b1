using System.Security.Principal;

namespace Dratara.Updater.Core.Win;

/// <summary>Tells which account the process runs as.</summary>
public static class ElevationHelper
{
    /// <summary>True when the process runs as the LocalSystem account.</summary>
    public static bool IsSystem()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return identity.IsSystem;
    }
}
