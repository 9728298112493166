/*
 * Runs the example in a console: it builds the level, prints its layout, starts the engine, then
 * loops every 10 ms or so, running one engine frame and then applying queued standard-input
 * commands. A background thread moves input lines into a blocking collection, so the loop never
 * blocks waiting for input. Run turns each command into a simulated input, a UI button call, a
 * wait, a printout or a quit.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;

// The Unity player's part: builds the level, plays it in real time and takes typed commands, one a
// line, from standard input.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var level = new Level(showMainMenu: !args.Contains("--no-menu"));
Console.Write(level.layout);
Engine.Play();

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// The first frame runs before any command, as in Unity.
float waitUntil = 0;
for (bool playing = true; playing && !Engine.QuitRequested; Thread.Sleep(10))
{
    Engine.Frame();
    // A wait holds back the commands after it, but frames keep running, so the game plays on in
    // real time during the wait.
    while (playing && !Engine.QuitRequested && Time.realtimeSinceStartup >= waitUntil && lines.TryTake(out var line))
        playing = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    // IsCompleted is true only after input has ended and the queue is empty, so every command runs
    // before the loop stops.
    if (lines.IsCompleted && Time.realtimeSinceStartup >= waitUntil) break;
}

// False on quit.
bool Run(string[] words)
{
    // Joins the first two words, so "action down" and "click exit" each match a case; move and
    // wait fall through to default.
    switch (string.Join(" ", words.Take(2)))
    {
        case "quit":
            return false;
        case "show":
            Console.Write(level.Show());
            break;
        case "action down":
        case "action up":
            // Down sets (1, 0), which fires performed; up sets zero, which fires canceled.
            InputAction.Set("Action", words[1] == "down" ? new Vector2(1, 0) : default);
            break;
        case "escape":
            // Press and release happen in one command, so listeners get performed and then
            // canceled within the same call.
            InputAction.Set("Escape", new Vector2(1, 0));
            InputAction.Set("Escape", default);
            break;
        case "click continue":
            level.ui.ContinueGame();
            break;
        case "click exit":
            level.ui.ExitGame();
            break;
        default:
            if (words.Length == 3 && words[0] == "move" && float.TryParse(words[1], out var x) && float.TryParse(words[2], out var y))
                InputAction.Set("Move", new Vector2(x, y));
            else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out var seconds))
                waitUntil = Time.realtimeSinceStartup + seconds;
            else if (words.Length > 0)
                Console.WriteLine("commands: move X Y, action down, action up, escape, click continue, click exit, wait S, show, quit");
            break;
    }
    return true;
}
