using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Text.Json;
using System.Threading;
using Dratara.Updater.Core.Models;
using Dratara.Updater.Core.Win;

namespace Dratara.Updater.Core.Ops;

/// <summary>
/// Migration support for machines that were set up by the old software and its Windows service.
/// </summary>
public static class LegacyMigration
{
    public const string LegacyServiceExeName = "DrataraService.exe";

    /// <summary>
    /// Stops and removes the legacy service and deletes its executable. Returns the result of
    /// removing the service.
    /// </summary>
    public static bool RemoveService(string serviceName, string installDir, Action<string> log)
    {
        bool removed = ServiceControl.Remove(serviceName, log);

        string legacyExe = Path.Combine(installDir, LegacyServiceExeName);
        // Try up to five times, one second apart, because the file can stay locked briefly after
        // the service stops. The loop also ends as soon as the file is gone.
        for (int attempt = 1; attempt <= 5 && File.Exists(legacyExe); attempt++)
        {
            try
            {
                File.Delete(legacyExe);
                log($"Deleted {legacyExe}");
            }
            catch (Exception ex)
            {
                log($"Could not delete {legacyExe} (attempt {attempt}): {ex.Message}");
                Thread.Sleep(1000);
            }
        }

        // Only reflects the service removal; a leftover executable after five failed deletes does
        // not change the result.
        return removed;
    }

    /// <summary>
    /// Makes the ProgramData folder writable for every standard user.
    /// </summary>
    public static void EnsureProgramDataAccess(Action<string> log)
    {
        try
        {
            string dir = EnvPaths.ProgramDataDratara;
            Directory.CreateDirectory(dir);

            // Built-in Users is matched by its well-known SID, not by group name, so localized
            // group names do not matter.
            var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            // Skips rewriting the ACL on every run when inheritable write access is already in
            // place.
            if (AclOps.HasInheritableWrite(dir, users))
            {
                log($"All users can already write to {dir}.");
                return;
            }

            AclOps.GrantModify(dir, users);
            log($"Gave all users Modify rights on {dir}.");
        }
        catch (Exception ex)
        {
            log($"Could not give all users access to ProgramData\\Dratara: {ex.Message}");
        }
    }

    /// <summary>
    /// Gives the current user Modify rights on the game install folders, after the
    /// folder access policy check.
    /// </summary>
    public static void GrantGameFolders(LauncherManifest manifest, Action<string> log)
    {
        // As SYSTEM the updater cannot know which account is the interactive user.
        if (ElevationHelper.IsSystem())
        {
            log("Skipping game folder permissions: the updater runs as SYSTEM and does not know the user.");
            return;
        }

        SecurityIdentifier? user;
        using (var identity = WindowsIdentity.GetCurrent())
            user = identity.User;
        if (user == null) return;

        foreach (string dir in GetInstallDirs(manifest))
        {
            // Each folder has its own try, so one failing folder does not stop the others.
            try
            {
                if (!Directory.Exists(dir)) continue;

                // The policy check comes before any grant; refused folders are logged and left
                // unchanged.
                if (!FolderAccessPolicy.IsAllowed(dir, user, out string reason))
                {
                    log($"Skipping game folder {dir}: {reason}.");
                    continue;
                }

                if (AclOps.HasInheritableWrite(dir, user))
                {
                    log($"The user can already write to {dir}.");
                    continue;
                }

                AclOps.GrantModify(dir, user);
                log($"Gave the user Modify rights on {dir}.");
            }
            catch (Exception ex)
            {
                log($"Could not give the user access to {dir}: {ex.Message}");
            }
        }
    }

    /// <summary>Install folders declared in the manifest's installs.{game}.install_dir.</summary>
    private static IEnumerable<string> GetInstallDirs(LauncherManifest manifest)
    {
        if (!manifest.Extra.TryGetValue("installs", out var installs)
            || installs.ValueKind != JsonValueKind.Object)
            yield break;

        // Windows paths are case-insensitive, so a folder shared by several games is granted once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var game in installs.EnumerateObject())
        {
            if (game.Value.ValueKind != JsonValueKind.Object) continue;
            if (!game.Value.TryGetProperty("install_dir", out var dir)
                || dir.ValueKind != JsonValueKind.String)
                continue;

            string? path = dir.GetString();
            // Blank or whitespace-only paths are skipped.
            if (!string.IsNullOrWhiteSpace(path) && seen.Add(path))
                yield return path;
        }
    }
}
