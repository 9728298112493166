// A small working replacement for the LeanTween library, written for this project from the calls
// the game makes: value tweens over game time with an easing, and LeanTest's report.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeOutCirc
}

public class LTDescr
{
    internal GameObject owner;
    internal Action<float> callback;
    internal float from, to, time, passed;
    internal LeanTweenType ease;

    public LTDescr setEase(LeanTweenType easeType)
    {
        ease = easeType;
        return this;
    }

    // Calls back with the eased value; true once it has reached to.
    internal bool Step(float deltaTime)
    {
        passed = Math.Min(time, passed + deltaTime);
        float t = time > 0 ? passed / time : 1;
        if (ease == LeanTweenType.easeOutCirc) t = MathF.Sqrt(1 - (t - 1) * (t - 1));
        callback(from + (to - from) * t);
        return passed >= time;
    }
}

// Runs the tweens from a component of its own, every frame.
public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween runner;

    public static LTDescr value(GameObject gameObject, Action<float> callback, float from, float to, float time)
    {
        if (runner == null) runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var tween = new LTDescr { owner = gameObject, callback = callback, from = from, to = to, time = time };
        tweens.Add(tween);
        return tween;
    }

    private void Update()
    {
        foreach (var tween in tweens.ToArray())
            if (tween.owner == null || tween.Step(Time.deltaTime)) tweens.Remove(tween);
    }
}

public static class LeanTest
{
    public static bool testsFinished;
    public static int passes, fails;

    public static string formatB(string str) => "<b>" + str + "</b>";

    public static void overview() =>
        Debug.Log($"Out of {passes + fails} tests {passes} passed, {fails} failed{(testsFinished ? "" : "; unfinished")}");
}
