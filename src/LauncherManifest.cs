using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratara.Updater.Core.Models;

/// <summary>The launcher's manifest, deserialized from its JSON.</summary>
public class LauncherManifest
{
    /// <summary>Every top-level property of the manifest's JSON.</summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Extra { get; set; } = new();
}
