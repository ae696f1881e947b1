/*
 * Runs sc.exe once per command, logs its exit code and trimmed output, and returns that code;
 * Remove stops the service, then deletes it.
 */
using System;
using System.Diagnostics;

namespace Dratara.Updater.Core.Win;

/// <summary>Controls Windows services through sc.exe.</summary>
public static class ServiceControl
{
    /// <summary>Stops and deletes the service. Returns true when sc.exe deleted it.</summary>
    public static bool Remove(string serviceName, Action<string> log)
    {
        // The stop result is ignored, so delete still runs when stopping fails, for example
        // because the service was already stopped.
        Run("stop", serviceName, log);
        return Run("delete", serviceName, log) == 0;
    }

    private static int Run(string command, string serviceName, Action<string> log)
    {
        using var process = Process.Start(new ProcessStartInfo("sc.exe", [command, serviceName]) { RedirectStandardOutput = true })!;
        // Reading the output before WaitForExit keeps sc.exe from blocking on a full output pipe.
        string output = process.StandardOutput.ReadToEnd().Trim();
        process.WaitForExit();
        log($"sc.exe {command} {serviceName} exited with {process.ExitCode}: {output}");
        return process.ExitCode;
    }
}
