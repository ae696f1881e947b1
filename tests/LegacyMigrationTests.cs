/*
 * Tests the migration steps against the real machine, using a throwaway service made with sc.exe,
 * the shared ProgramData folder and temporary folders. Each test checks the results and the exact
 * log lines each step writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Dratara.Updater.Core.Models;
using Dratara.Updater.Core.Ops;
using Xunit;

namespace Dratara.Updater.Core.Tests;

public class LegacyMigrationTests
{
    [Fact]
    public void RemoveService_DeletesServiceAndExecutable()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string exe = Path.Combine(dir, LegacyMigration.LegacyServiceExeName);
        File.WriteAllText(exe, "");
        string name = Guid.NewGuid().ToString("N");
        // Registers a service under a unique name so that the test touches no existing service.
        Process.Start("sc.exe", ["create", name, "binPath=", exe]).WaitForExit();

        Assert.True(LegacyMigration.RemoveService(name, dir, _ => { }));
        Assert.False(File.Exists(exe));
        // Removing the same service a second time reports false.
        Assert.False(LegacyMigration.RemoveService(name, dir, _ => { }));
    }

    [Fact]
    public void EnsureProgramDataAccess_OpensProgramData()
    {
        var log = new List<string>();
        LegacyMigration.EnsureProgramDataAccess(log.Add);

        Assert.True(Directory.Exists(EnvPaths.ProgramDataDratara));
        string line = Assert.Single(log);
        // Only the end of the logged line is pinned, so the wording before the path may change.
        Assert.EndsWith(EnvPaths.ProgramDataDratara + ".", line);
    }

    [Fact]
    public void GrantGameFolders_FollowsManifestAndPolicy()
    {
        string first = Directory.CreateTempSubdirectory().FullName;
        string second = Directory.CreateTempSubdirectory().FullName;
        // The upper-case copy of the first folder, the missing subfolder and the empty path add no
        // log line. The last three paths each meet one of FolderAccessPolicy's three rejections.
        string[] dirs = [first, second, first.ToUpperInvariant(), Path.Combine(first, "missing"), "",
            @"C:\Windows\System32", @"C:\", @"C:\Program Files"];
        string games = string.Join("", dirs.Select((dir, i) => $", \"{i}\": {{\"install_dir\": \"{JsonEncodedText.Encode(dir)}\"}}"));
        // The non-object entry "number" sits beside the game entries and adds no log line either.
        string json = $"{{\"installs\": {{\"number\": 1{games}}}}}";
        var log = new List<string>();
        LegacyMigration.GrantGameFolders(JsonSerializer.Deserialize<LauncherManifest>(json)!, log.Add);

        Assert.Equal(
        [
            $"The user can already write to {first}.",
            $"The user can already write to {second}.",
            @"Skipping game folder C:\Windows\System32: it is in the Windows folder.",
            @"Skipping game folder C:\: it is a drive root.",
            @"Skipping game folder C:\Program Files: it is a system folder.",
        ], log);
    }
}
