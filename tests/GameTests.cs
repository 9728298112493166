using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each test plays the example as a user would: commands typed on its standard input, its printed
// output checked. The waits are real time, so the checks are directions, orders and bounds.
public class GameTests
{
    [Fact]
    public void SwimmingRightMovesTheFishAndTheHudCountsNoBeer()
    {
        var output = Play("move 1 0; wait 0.5; show");
        Assert.True(Positions(output, "player")[0].x > 0.5f);
        Assert.Equal("0 / 9", Shown(output, "hud")[0]);
    }

    [Fact]
    public void TheTailsLinksTurnAfterTheFishTheLastLagging()
    {
        var tails = Shown(Play("wait 0.5; show; move 1 0; wait 1.8; show"), "tail");
        Assert.All(tails, t => Assert.StartsWith("4 links", t));
        Assert.True(Vector(tails[0], "first forward").x < -0.3f);
        Assert.True(Vector(tails[1], "first forward").x > 0.3f);
        Assert.True(Vector(tails[1], "last forward").x < Vector(tails[1], "first forward").x);
    }

    private static string Play(string commands, bool mainMenu = false)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        if (!mainMenu) start.ArgumentList.Add("--no-menu");
        using var example = Process.Start(start);
        example.StandardInput.Write(string.Join('\n', commands.Split("; ")) + "\n");
        example.StandardInput.Close();
        var output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        return output;
    }

    // What each show printed after "key: ", in order.
    private static List<string> Shown(string output, string key) =>
        output.Split('\n').Where(line => line.StartsWith(key + ": ")).Select(line => line.Substring(key.Length + 2).Trim()).ToList();

    private static List<(float x, float y)> Positions(string output, string key) => Shown(output, key).Select(s => Vector(s)).ToList();

    // The first vector printed after label.
    private static (float x, float y) Vector(string shown, string label = "")
    {
        var match = Regex.Match(shown.Substring(shown.IndexOf(label) + label.Length), @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)");
        return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }
}
