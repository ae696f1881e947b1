using System;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace Dratara.Updater.Core.Win;

/// <summary>Keeps write rights off the folders that Windows itself needs.</summary>
public static class FolderAccessPolicy
{
    /// <summary>True when the folder may be opened to the user; else false with the reason.</summary>
    public static bool IsAllowed(string dir, SecurityIdentifier user, out string reason)
    {
        string path = Path.TrimEndingDirectorySeparator(Path.GetFullPath(dir));
        reason = Path.GetPathRoot(path) == path ? "it is a drive root"
            : (path + '\\').StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows) + '\\', StringComparison.OrdinalIgnoreCase) ? "it is in the Windows folder"
            : Enum.GetValues<Environment.SpecialFolder>().Any(folder => path.Equals(Environment.GetFolderPath(folder), StringComparison.OrdinalIgnoreCase)) ? "it is a system folder"
            : "";
        return reason == "";
    }
}
