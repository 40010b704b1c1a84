/*
 * Adds or removes the current executable as a value under the per-user Run registry key, which
 * Windows reads to launch programs at sign-in.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace ThaiTripCountdown;

public static class StartupManager
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "FendeLixThailandCountdown";

    public static void SetEnabled(bool enabled)
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, writable: true);
        if (key is null)
        {
            // Returns silently if the key cannot be opened.
            return;
        }

        if (enabled)
        {
            var exe = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(exe))
            {
                // The path is quoted so folders with spaces still launch.
                key.SetValue(ValueName, "\"" + exe + "\"");
            }
        }
        else
        {
            // Turning startup off when it is already off does not throw.
            key.DeleteValue(ValueName, throwOnMissingValue: false);
        }
    }
}
