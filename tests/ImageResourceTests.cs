/*
 * Checks that every image the main window's code names by pack URI is compiled into the
 * application's WPF resources. It reads MainWindow.xaml.cs, which is embedded in the test
 * assembly, and collects each pack URI path with a regex. It then gathers every key from the app's
 * g.resources table and asserts that the named paths are a subset of those keys.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace ThaiTripCountdown.Tests;

public class ImageResourceTests
{
    [Fact]
    public void EveryImageMainWindowNamesIsEmbedded()
    {
        using var source = new StreamReader(typeof(ImageResourceTests).Assembly.GetManifestResourceStream("MainWindow.xaml.cs")!);
        // WPF keys its resources by the lower-cased path that follows the pack URI's authority.
        var named = Regex.Matches(source.ReadToEnd(), "pack://application:,,,/([^\"]+)")
            .Select(match => match.Groups[1].Value.ToLowerInvariant())
            .ToHashSet();

        var embedded = new HashSet<string>();
        using (var reader = new ResourceReader(typeof(SettingsStore).Assembly.GetManifestResourceStream("ThaiTripCountdown.g.resources")!))
        {
            var entries = reader.GetEnumerator();
            while (entries.MoveNext())
            {
                embedded.Add((string)entries.Key);
            }
        }

        // An empty set of names would pass the subset check trivially, for example if the URI
        // format in the source changed.
        Assert.NotEmpty(named);
        Assert.Subset(embedded, named);
    }
}
