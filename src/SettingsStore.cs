/*
 * Loads and saves a SettingsModel as indented JSON in a per-user folder under local application
 * data. Load returns defaults when the file is missing or when reading or parsing throws.
 * Otherwise it fills in fields that older files lack by checking the raw JSON for property names.
 * It then passes every value through the Normalize helpers, so only known modes and intervals and
 * uppercase lines of at most 30 characters come back. The settings window reuses the public
 * helpers when it shows and saves values.
 */
using System;
using System.IO;
using System.Text.Json;

namespace ThaiTripCountdown;

public static class SettingsStore
{
    public static readonly string Folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "FendeLix",
        "ThailandCountdown");

    public static readonly string FilePath = Path.Combine(Folder, "settings.json");

    public static SettingsModel Load()
    {
        if (!File.Exists(FilePath))
        {
            return CreateDefaults();
        }

        try
        {
            var json = File.ReadAllText(FilePath);
            // A JSON literal null deserializes to null, so the defaults are used in that case too.
            var settings = JsonSerializer.Deserialize<SettingsModel>(json) ?? CreateDefaults();

            // Migration of older settings files:
            // - Old screen positions are migrated to mode-specific positions.
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;

            // Presence is checked on the raw JSON because a missing property and one holding its
            // default value deserialize the same way.
            if (!root.TryGetProperty("DisplayMode", out _))
            {
                settings.DisplayMode = settings.MiniMode ? "mini" : "standard";
            }

            if (!root.TryGetProperty("StandardLeft", out _))
            {
                // Both coordinates must be present; a half-stored position is not copied.
                if (settings.Left.HasValue && settings.Top.HasValue)
                {
                    settings.StandardLeft = settings.Left;
                    settings.StandardTop = settings.Top;
                }
            }

            if (!root.TryGetProperty("StartWithWindows", out _))
            {
                // Older files without this property get startup enabled, matching CreateDefaults.
                settings.StartWithWindows = true;
            }

            settings.Destination = string.IsNullOrWhiteSpace(settings.Destination) ? "Bangkok" : settings.Destination;
            settings.DisplayMode = NormalizeDisplayMode(settings.DisplayMode);
            settings.TextMode = NormalizeTextMode(settings.TextMode);
            settings.ImageSeconds = NormalizeImageSeconds(settings.ImageSeconds);
            settings.CustomLine1 = NormalizeCustomText(settings.CustomLine1);
            settings.CustomLine2 = NormalizeCustomText(settings.CustomLine2);

            // No-text and custom are exclusive, and no-text wins.
            if (settings.IsNoText)
            {
                settings.IsCustom = false;
            }

            return settings;
        }
        catch
        {
            // Any failure, such as malformed JSON or a locked file, gives defaults; the unreadable
            // file stays on disk until the next Save overwrites it.
            return CreateDefaults();
        }
    }

    /// <summary>
    /// TripDate is 90 days after the day this runs, so it differs between calls on different days.
    /// </summary>
    public static SettingsModel CreateDefaults() => new()
    {
        Destination = "Bangkok",
        IsCustom = false,
        IsNoText = false,
        CustomLine1 = string.Empty,
        CustomLine2 = string.Empty,
        TripDate = DateTime.Today.AddDays(90),
        DisplayMode = "standard",
        TextMode = "white",
        AlwaysOnTop = false,
        StartWithWindows = true,
        ImageSeconds = 3600,
        ShowTodayDate = true,
        MiniLeft = null,
        MiniTop = null,
        StandardLeft = null,
        StandardTop = null,
        LargeLeft = null,
        LargeTop = null
    };

    public static void Save(SettingsModel settings)
    {
        // Needed before the first save; it does nothing when the folder already exists.
        Directory.CreateDirectory(Folder);
        var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions
        {
            WriteIndented = true
        });
        File.WriteAllText(FilePath, json);
    }

    /// <summary>
    /// Only the five listed intervals survive, so 7200 becomes 3600.
    /// </summary>
    public static int NormalizeImageSeconds(int seconds) => seconds switch
    {
        900 or 1800 or 3600 or 14400 or 86400 => seconds,
        _ => 3600
    };

    public static string NormalizeDisplayMode(string? mode)
    {
        // For example " Large " becomes "large", while null or any unknown text becomes
        // "standard".
        var value = (mode ?? string.Empty).Trim().ToLowerInvariant();
        return value switch
        {
            "mini" or "large" => value,
            _ => "standard"
        };
    }

    public static string NormalizeTextMode(string? mode)
    {
        return string.Equals(mode, "black", StringComparison.OrdinalIgnoreCase)
            ? "black"
            : "white";
    }

    private static string NormalizeCustomText(string? value)
    {
        var text = (value ?? string.Empty).Trim().ToUpperInvariant();
        // Trimming and uppercasing happen before the cut, so a 35-character line keeps its first
        // 30 uppercase characters.
        return text.Length <= 30 ? text : text[..30];
    }
}
