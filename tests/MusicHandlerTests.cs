using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// MusicHandler's options that no script of the game passes, called in-process on the example's
// own level: the only test here that plays in this process, so its static state starts fresh.
public class MusicHandlerTests
{
    [Fact]
    public void SoundEffectOptionsAndTheCurrentTrackAreHonoured()
    {
        var console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            new Level(showMainMenu: false);
            Engine.Play();
            Run(0.2);
            MusicHandler.PlaySoundEffect("Beer", minDelayTime: 1);
            MusicHandler.PlaySoundEffect("Beer", minDelayTime: 1);
            MusicHandler.PlaySoundEffect("Death", alterFrecuency: true, basePitchVolume: 2);
            MusicHandler.ChangeMusicTrack("BSO");
            Run(0.7);
        }
        finally
        {
            Console.SetOut(console);
        }
        var lines = printed.ToString().Split('\n');
        Assert.Single(lines, line => line.StartsWith("sound: Beer "));
        var pitch = float.Parse(Regex.Match(lines.Single(line => line.StartsWith("sound: Death ")), @"pitch ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        Assert.InRange(pitch, 2, 2.15f);
        Assert.Single(lines, line => line.StartsWith("sound: BSO "));
    }

    private static void Run(double seconds)
    {
        for (var end = Time.realtimeSinceStartup + seconds; Time.realtimeSinceStartup < end; Thread.Sleep(10))
            Engine.Frame();
    }
}
