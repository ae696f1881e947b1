using System;
using System.IO;

namespace Dratara.Updater.Core;

/// <summary>The folders that the updater uses.</summary>
public static class EnvPaths
{
    /// <summary>The Dratara folder under ProgramData.</summary>
    public static string ProgramDataDratara =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dratara");
}
