/*
 * Starts the example once per Play call as its own dotnet process, writes a script of commands to
 * its standard input and asserts on everything it printed. Play turns the "; "-separated script
 * into one command per line, then reads the whole output after the process exits. Shown picks the
 * text after "key: " on each matching line, in order. Positions and Vector pull x and y out of the
 * "(x, y, z)" vectors in that text, while Count and Number count sound lines and read labelled
 * numbers.
 */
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
    /// <summary>
    /// The cinematic's first two lines. They are compared whole, or through Typing as the text that
    /// a partly typed line must start with.
    /// </summary>
    private const string FirstLine = "Anda! ¿Quién ha dejado esta lata de caviar en mi huerto aquapónico?";
    private const string SecondLine = "Este tipo de contaminaciones no se pueden permitir, pueden tener efectos irreversibles en la calidad del producto";

    [Fact]
    public void SwimmingMovesTheFishWithinMaxVelocityMirrorsItLeftAndStopsOnRelease()
    {
        // Five shows: after half a second and then one more second swimming right, after 0.3 s
        // swimming left, and twice after letting go.
        var output = Play("move 1 0; wait 0.5; show; wait 1; show; move -1 0; wait 0.3; show; move 0 0; wait 1; show; wait 0.5; show");
        var at = Positions(output, "player");
        Assert.True(at[0].x > 0.5f);
        Assert.Equal("0 / 9", Shown(output, "hud")[0]);
        // maxVelocity 0.1 a 0.02 s step, and game time never outruns real time but by a frame.
        Assert.InRange(at[1].x - at[0].x, 1, 0.1f * 1.15f / 0.02f);
        Assert.Equal(new[] { false, false, true, true, true }, Shown(output, "player").Select(p => p.EndsWith("mirrored True")));
        Assert.Equal(at[3].x, at[4].x);
    }

    [Fact]
    public void SwimmingUpLeavesTheWaterAndGravityBringsTheFishBack()
    {
        // Half a second swimming up, then fifteen readings 0.07 s apart. The test counts y above
        // 0.5 as out of the water and wants a later reading back below it.
        var heights = Positions(Play("move 0 1; wait 0.6" + Repeat("; wait 0.07; show", 15)), "player").Select(p => p.y).ToList();
        int above = heights.FindIndex(y => y > 0.5f);
        Assert.True(above >= 0, "the fish never left the water");
        Assert.Contains(heights.Skip(above), y => y < 0.5f);

        // Dashed out faster than the falling cap, the fish still slows and falls.
        var dashed = Positions(Play("move 0 1; action down; wait 0.45; action up; move 0 0; wait 0.3; show; wait 0.3; show"), "player");
        Assert.True(dashed[1].y < dashed[0].y);
    }

    [Fact]
    public void WaterDashGoesAlongTheLastMoveFasterThanSwimmingAndWaitsForItsCooldown()
    {
        var output = Play("move 1 0; wait 0.5; show; wait 0.3; show; action down; wait 0.3; show; action up; wait 0.1; action down; wait 0.2; action up; wait 0.2");
        var at = Positions(output, "player");
        // Both intervals are 0.3 s, one swimming and one dashing, so the dash must go over one and
        // a half times as far.
        Assert.True(at[2].x - at[1].x > 1.5f * (at[1].x - at[0].x));
        Assert.InRange(at[2].y - at[1].y, -0.1f, 0.1f);
        // The second press comes 0.1 s after the first dash ends, and only one dash sound may
        // play.
        Assert.Equal(1, Count(output, "sound: DashUnderwater "));
    }

    [Fact]
    public void AirDashWorksOnceUntilTheFishIsBackInTheWater()
    {
        var output = Play("move 0 1; action down; wait 0.45; action up; show; action down; wait 0.1; action up; show; action down; wait 0.1; action up; show; move 0 0; wait 2; show");
        // Read after the first dash has lifted the fish above 0.5, after each of two presses in
        // the air, and after two seconds of sinking. Only the first press in the air uses up the
        // dash.
        Assert.Equal(new[] { "1", "0", "0", "1" }, Shown(output, "air dash").Select(s => s.Split(' ')[1]));
        var at = Positions(output, "player");
        Assert.True(at[0].y > 0.5f);
        Assert.True(at[3].y < 0.5f);
        Assert.Equal(1, Count(output, "sound: DashOutofWater "));
    }

    [Fact]
    public void TheLeftWallStopsTheFish()
    {
        var at = Positions(Play("move -1 0; wait 2.5; show; wait 0.3; show"), "player");
        // After 2.5 s swimming left, x must lie in -9.51 to -9, and 0.3 s more of pushing must not
        // change it.
        Assert.InRange(at[0].x, -9.51f, -9);
        Assert.Equal(at[0].x, at[1].x);
    }

    // The respawn point is where the fish entered the second room.
    [Fact]
    public void TheKillBoxPlaysDeathAndPutsTheFishBackAtItsRespawnPoint()
    {
        // 3.2 s right, then 1.2 s down into the kill box. A single Death sound and x in 10 to 11
        // show that the fish was put back.
        var output = Play("move 1 0; wait 3.2; move 0 -1; wait 1.2; move 0 0; show");
        Assert.Equal(1, Count(output, "sound: Death "));
        var at = Positions(output, "player")[0];
        Assert.InRange(at.x, 10, 11);
        Assert.True(at.y > -6);

        // Dashed into it and let go, the fish comes back at rest and only floats up.
        output = Play("move 1 0; wait 3.2; move 0 -1; move 0 0; action down; wait 0.6; action up; wait 1; show");
        Assert.Equal(1, Count(output, "sound: Death "));
        Assert.True(Positions(output, "player")[0].y > -2);
    }

    [Fact]
    public void EachBeerPlaysDisappearsAndCountsOnce()
    {
        var output = Play("move 1 0" + Repeat("; wait 0.3; show", 8));
        var huds = Shown(output, "hud");
        Assert.Equal(new[] { "0 / 9", "1 / 9", "2 / 9" }, huds.Distinct());
        // Sorting the strings as text gives numeric order here only because every count is one
        // digit.
        Assert.Equal(huds.OrderBy(h => h), huds);
        // For each show, one parenthesised vector is expected per beer still listed. With "1 / 9"
        // shown, h[0] - '0' is 1 and one vector is expected. Only the first digit is read.
        Assert.Equal(huds.Select(h => 2 - (h[0] - '0')), Shown(output, "beers left").Select(b => b.Split('(').Length - 1));
        Assert.Equal(2, Count(output, "sound: Beer "));
    }

    [Fact]
    public void CrossingIntoTheSecondRoomSwitchesToItsCameraAlone()
    {
        var output = Play("wait 0.2; show; move 1 0; wait 2.6; show");
        Assert.Equal(new[] { "Room 1, cameras Room 1 on, Room 2 off", "Room 2, cameras Room 1 off, Room 2 on" }, Shown(output, "room"));
        Assert.Equal(new[] { -1f, 21f }, Positions(output, "camera").Select(c => c.x));
    }

    [Fact]
    public void TheCaviarOpensTheEndMenuInSlowMotionAndStopsTheFish()
    {
        // After 6.5 s right the caviar is reached. The two leftward readings must match, and
        // continue brings the time scale back to 1.
        var output = Play("move 1 0; wait 6.5; show; move -1 0; wait 0.5; show; wait 0.5; show; escape; show; click continue; wait 0.2; show");
        // Escape does not open the pause menu over the ending.
        Assert.Equal(new[] { "end time scale 0.3", "end time scale 0.3", "end time scale 0.3", "end time scale 0.3", "none time scale 1" }, Shown(output, "menu"));
        var at = Positions(output, "player");
        Assert.True(at[1].x > 23);
        Assert.Equal(at[1].x, at[2].x);
    }

    [Fact]
    public void TheMainMenuPlaysItsMusicThenTheCinematicThenTheGame()
    {
        // The seventy presses 0.15 s apart, each followed by a show, step through the cinematic
        // before the final half second of swimming.
        var output = Play("show; wait 2; show; escape; show; click continue; wait 0.3; escape; wait 0.1; show"
            + Repeat("; action down; action up; wait 0.15; show", 70) + "; move 1 0; wait 0.5; show", mainMenu: true);
        var menus = Shown(output, "menu");
        // Distinct keeps the first appearance of each state, so the order is fixed too: main menu,
        // then none with time still stopped, then play.
        Assert.Equal(new[] { "main time scale 0", "none time scale 0", "none time scale 1" }, menus.Distinct());
        Assert.True(output.IndexOf("sound: BSOMenuIntro volume 0.8 pitch 1 loop False") < output.IndexOf("sound: BSOMenuBucle volume 0.8 pitch 1 loop True"));
        // Once playing: the menu music fades and goes while BSO loops.
        var music = Shown(output.Substring(output.IndexOf("menu: none time scale 1")), "music");
        Assert.Contains(music, m => m.StartsWith("BSOMenuBucle") && Number(m, "volume") < 0.8f);
        Assert.Equal("BSO volume 0.8 loop True", music.Last());
        var at = Positions(output, "player");
        Assert.True(at[^1].x > at[^2].x);

        Assert.EndsWith("quit: the game asked to quit", Play("wait 0.3; click exit; wait 1; show", mainMenu: true).TrimEnd());
    }

    [Fact]
    public void EscapePausesAndResumesAndExitQuits()
    {
        var output = Play("wait 0.3; escape; move 1 0; wait 0.5; show; escape; wait 0.5; show; escape; click exit; wait 0.5; show");
        Assert.Equal(new[] { "pause time scale 0", "none time scale 1" }, Shown(output, "menu"));
        var at = Positions(output, "player");
        Assert.Equal(0, at[0].x);
        Assert.True(at[1].x > 0);
        Assert.EndsWith("quit: the game asked to quit", output.TrimEnd());
    }

    [Fact]
    public void TheCinematicTypesEachLineSkipsOnActionAndEndsHidden()
    {
        // Shows 0 to 2 catch line one mid-typing, then complete after a press, then line two
        // mid-typing. Six readings give shows 3 to 8, a three-second wait gives show 9, and four
        // more presses lead to the last two shows.
        var output = Play("click continue; wait 0.8; show; action down; action up; wait 0.1; show; action down; action up; wait 0.3; show"
            + Repeat("; action down; action up; wait 0.15", 10) + Repeat("; wait 0.07; show", 6) + "; wait 3; show"
            + Repeat("; action down; action up; wait 0.15", 4) + "; wait 0.2; show; wait 1.2; show", mainMenu: true);
        var shown = Shown(output, "cinematic");
        var text = shown.Select(s => s.Substring(s.IndexOf('"') + 1).TrimEnd('"')).ToList();
        Assert.StartsWith("panel on chef on fish off", shown[0]);
        Assert.True(Typing(text[0], FirstLine));
        Assert.Equal(FirstLine, text[1]);
        Assert.True(Typing(text[2], SecondLine));
        var flicker = shown.Skip(3).Take(6).ToList();
        Assert.Contains(flicker, s => s.Contains("chef on fish off"));
        Assert.Contains(flicker, s => s.Contains("chef off fish off"));
        Assert.StartsWith("panel on chef off fish on", shown[9]);
        Assert.True(Typing(text[9], "*GLUP GLUP GLUP* (Que desastre, esto si que no entraba en mis planes)"));
        Assert.Equal("panel off chef off fish off text \"\"", shown[^1]);
    }

    [Fact]
    public void TheBackgroundFollowsHalfTheCameraAcrossAndAllOfItUpAndDown()
    {
        var output = Play("wait 0.2; show; move 1 0; wait 2.6; show");
        var camera = Positions(output, "camera");
        var background = Positions(output, "background");
        Assert.Equal(21, camera[1].x);
        // The background's x moves half as far as the camera's, compared to two decimal places.
        Assert.Equal(0.5f * (camera[1].x - camera[0].x), background[1].x - background[0].x, 2);
        Assert.Equal(camera[1].y, background[1].y);
    }

    [Fact]
    public void TheProceduralTailEndsOnItsTargetAndTrailsBehind()
    {
        var tail = Shown(Play("move 1 0; wait 1.5; show"), "procedural tail")[0];
        // After 1.5 s moving right, the last point must equal the target and the first must sit
        // over 0.3 to its left.
        Assert.Equal(Vector(tail, "last"), Vector(tail, "target"));
        Assert.True(Vector(tail, "first").x < Vector(tail, "last").x - 0.3f);
    }

    [Fact]
    public void LeanTesterLogsTheTimeoutOnceItHasPassed()
    {
        var output = Play("wait 4; show; wait 1.5");
        int timedOut = output.IndexOf("log: <b>Tests timed out!</b>");
        // The timeout line must come after the show at four seconds, and an "Out of" line must
        // follow it.
        Assert.True(timedOut > output.IndexOf("player:"));
        Assert.Contains("log: Out of", output.Substring(timedOut));
    }

    [Fact]
    public void TheTailsLinksTurnAfterTheFishTheLastLagging()
    {
        var tails = Shown(Play("wait 0.5; show; move 1 0; wait 1.8; show"), "tail");
        Assert.All(tails, t => Assert.StartsWith("4 links", t));
        // The first link's forward points left at rest and right after swimming. The last link's
        // forward lags behind it.
        Assert.True(Vector(tails[0], "first forward").x < -0.3f);
        Assert.True(Vector(tails[1], "first forward").x > 0.3f);
        Assert.True(Vector(tails[1], "last forward").x < Vector(tails[1], "first forward").x);
    }

    [Fact]
    public void ExactDiagonalDashesAreBoostedAndAWallAheadEndsADash()
    {
        // Each dash follows a tap that only sets the direction: first straight right from x 0,
        // then down and right at once.
        var at = Positions(Play("move 1 0; move 0 0; action down; wait 0.6; action up; wait 0.5; show; move 1 -1; move 0 0; action down; wait 0.6; action up; wait 0.5; show"), "player");
        // An unboosted normalised diagonal would give 1/√2, about 0.71, of the straight dash's x.
        // The test demands over 1.1 of it, plus more than three units of drop.
        Assert.True(at[1].x - at[0].x > 1.1f * at[0].x);
        Assert.True(at[1].y < at[0].y - 3);

        // Into the wall diagonally: without the ray the dash would slide down along it.
        var output = Play("move -1 0; wait 2.5; move -1 -1; move 0 0; action down; wait 0.5; action up; wait 0.3; show");
        Assert.Equal(1, Count(output, "sound: DashUnderwater "));
        Assert.True(Positions(output, "player")[0].y > -2.5f);
    }

    private static string Play(string commands, bool mainMenu = false)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
        if (!mainMenu) start.ArgumentList.Add("--no-menu");
        using var example = Process.Start(start);
        // Only "; " separates commands. The whole script is written and the input closed before
        // reading, so the example meets end of input after the last command.
        example.StandardInput.Write(string.Join('\n', commands.Split("; ")) + "\n");
        example.StandardInput.Close();
        var output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();
        return output;
    }

    /// <summary>
    /// True only for a non-empty strict prefix. "Anda!" passes against FirstLine, while the full
    /// line and the empty string fail.
    /// </summary>
    private static bool Typing(string shown, string line) => shown.Length > 0 && shown.Length < line.Length && line.StartsWith(shown);

    private static string Repeat(string commands, int times) => string.Concat(Enumerable.Repeat(commands, times));

    /// <summary>
    /// The prefixes end in a space, as in "sound: Beer ", so a name is not counted inside a longer
    /// one.
    /// </summary>
    private static int Count(string output, string start) => output.Split('\n').Count(line => line.StartsWith(start));

    // What each show printed after "key: ", in order.
    private static List<string> Shown(string output, string key) =>
        output.Split('\n').Where(line => line.StartsWith(key + ": ")).Select(line => line.Substring(key.Length + 2).Trim()).ToList();

    private static List<(float x, float y)> Positions(string output, string key) => Shown(output, key).Select(s => Vector(s)).ToList();

    // The first vector printed after label.
    private static (float x, float y) Vector(string shown, string label = "")
    {
        // An empty label gives IndexOf 0, so the search starts at the beginning. The pattern
        // matches the "(x, y, z)" form, and z is dropped.
        var match = Regex.Match(shown.Substring(shown.IndexOf(label) + label.Length), @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)");
        return (float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The E and minus in the pattern let exponent forms such as 1E-05 through, which float
    /// formatting prints for very small values.
    /// </summary>
    private static float Number(string shown, string label) =>
        float.Parse(Regex.Match(shown, label + @" (-?[\d.E-]+)").Groups[1].Value, CultureInfo.InvariantCulture);
}
