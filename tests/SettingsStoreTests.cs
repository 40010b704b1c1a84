/*
 * Tests the settings store end to end through a real file: saving and loading back, migrating an
 * older layout, normalizing bad values, and falling back to defaults. The static constructor
 * points the data folder at a fresh temporary directory before the first test instance exists.
 * Each test then either calls Save or writes raw JSON to SettingsStore.FilePath through LoadFile.
 * Models are compared by serializing both, so one assertion covers every serialized property.
 */
using System;
using System.IO;
using System.Text.Json;
using Xunit;

namespace ThaiTripCountdown.Tests;

public class SettingsStoreTests
{
    static SettingsStoreTests()
    {
        // On Linux the local application data folder follows XDG_DATA_HOME, and it must exist,
        // or the store's path silently becomes relative to the working folder. This runs before
        // SettingsStore is first touched, so the tests never write the user's real settings.
        var dataHome = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
    }

    /// <summary>
    /// Creates the folder first, since nothing may have created it yet, then writes the exact text
    /// so Load parses only what the test supplies.
    /// </summary>
    private static SettingsModel LoadFile(string json)
    {
        Directory.CreateDirectory(SettingsStore.Folder);
        File.WriteAllText(SettingsStore.FilePath, json);
        return SettingsStore.Load();
    }

    private static string Json(SettingsModel settings) => JsonSerializer.Serialize(settings);

    [Fact]
    public void SavedSettingsLoadBackUnchanged()
    {
        var settings = SettingsStore.CreateDefaults();
        settings.TripDate = new DateTime(2027, 2, 14);
        settings.IsCustom = true;
        settings.CustomLine1 = "FULL MOON";
        settings.CustomLine2 = "KOH PHANGAN";
        settings.DisplayMode = "large";
        settings.TextMode = "black";
        settings.ImageSeconds = 86400;
        settings.AlwaysOnTop = true;
        settings.StartWithWindows = false;
        settings.ShowTodayDate = false;
        settings.LargeLeft = 140;
        settings.LargeTop = 90;

        SettingsStore.Save(settings);

        // Confirms the store resolved its path under the temporary data home rather than the
        // working folder.
        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, SettingsStore.FilePath);
        Assert.Equal(Json(settings), Json(SettingsStore.Load()));
    }

    [Fact]
    public void OlderFileIsMigrated()
    {
        // The old keys map as MiniMode true to DisplayMode "mini", and Left/Top to
        // StandardLeft/StandardTop; StartWithWindows is absent and must come out true.
        var settings = LoadFile("""{ "MiniMode": true, "Left": 120, "Top": 80 }""");

        Assert.Equal("mini", settings.DisplayMode);
        Assert.Equal(120, settings.StandardLeft);
        Assert.Equal(80, settings.StandardTop);
        Assert.True(settings.StartWithWindows);
    }

    [Fact]
    public void LoadedValuesAreNormalized()
    {
        // " LARGE " is trimmed and lower-cased to "large", the unknown "purple" becomes "white",
        // 45 becomes 3600, a blank destination becomes "Bangkok", IsCustom and IsNoText together
        // leave only IsNoText, and the custom line is trimmed, upper-cased and cut to 30
        // characters.
        var settings = LoadFile("""
            {
              "DisplayMode": " LARGE ",
              "TextMode": "purple",
              "ImageSeconds": 45,
              "Destination": " ",
              "IsCustom": true,
              "IsNoText": true,
              "CustomLine1": "  a line that runs well past thirty characters  "
            }
            """);

        Assert.Equal("large", settings.DisplayMode);
        Assert.Equal("white", settings.TextMode);
        Assert.Equal(3600, settings.ImageSeconds);
        Assert.Equal("Bangkok", settings.Destination);
        Assert.False(settings.IsCustom);
        Assert.True(settings.IsNoText);
        Assert.Equal("A LINE THAT RUNS WELL PAST THI", settings.CustomLine1);
    }

    [Fact]
    public void MissingOrBrokenFileGivesDefaults()
    {
        var defaults = Json(SettingsStore.CreateDefaults());

        // Removing the file gives the missing-file case; the next assertion gives the
        // truncated-JSON case, and both must equal the defaults rather than throw.
        File.Delete(SettingsStore.FilePath);
        Assert.Equal(defaults, Json(SettingsStore.Load()));
        Assert.Equal(defaults, Json(LoadFile("{ \"DisplayMode\": ")));
    }
}
