/*
 * Runs the migration steps in order. The arguments are a service name, that service's folder and a
 * manifest path.
 */
#:project ../src/Dratara.Updater.Core.csproj
#:property PublishAot=false
using System;
using System.IO;
using System.Text.Json;
using Dratara.Updater.Core.Models;
using Dratara.Updater.Core.Ops;

// Prints whether the service was removed.
Console.WriteLine(LegacyMigration.RemoveService(args[0], args[1], Console.WriteLine));
LegacyMigration.EnsureProgramDataAccess(Console.WriteLine);
var manifest = JsonSerializer.Deserialize<LauncherManifest>(File.ReadAllText(args[2]))!;
LegacyMigration.GrantGameFolders(manifest, Console.WriteLine);
