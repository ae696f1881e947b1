using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dratara.Updater.Core.Win;

/// <summary>Reads and changes the access rules of folders.</summary>
public static class AclOps
{
    private const InheritanceFlags Inherit = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

    /// <summary>True when an inheritable Allow rule, own or inherited, gives the SID Write rights.</summary>
    public static bool HasInheritableWrite(string dir, SecurityIdentifier sid) =>
        new DirectoryInfo(dir).GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier))
            .Cast<FileSystemAccessRule>()
            .Any(rule => rule.AccessControlType == AccessControlType.Allow && sid.Equals(rule.IdentityReference)
                && rule.FileSystemRights.HasFlag(FileSystemRights.Write) && rule.InheritanceFlags.HasFlag(Inherit));

    /// <summary>Gives the SID inheritable Modify rights on the folder.</summary>
    public static void GrantModify(string dir, SecurityIdentifier sid)
    {
        var info = new DirectoryInfo(dir);
        var security = info.GetAccessControl();
        security.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Modify, Inherit, PropagationFlags.None, AccessControlType.Allow));
        info.SetAccessControl(security);
    }
}
