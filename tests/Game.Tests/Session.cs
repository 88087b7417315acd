using System;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts play's Main scene on fresh prefs and reaches into the scenes it builds.
/// </summary>
public static class Session {
    public static void start(params string[] prefs) {
        Prefs.fresh(prefs);
        Input.acceleration = Vector3.zero;
        Host.start();
    }

    public static MainMenu menu { get { return Camera.main.GetComponent<MainMenu>(); } }
    public static GameObject runnerObject { get { return GameObject.FindGameObjectWithTag(Constants.Runner_tag); } }
    public static RunnerController runner { get { return runnerObject.GetComponent<RunnerController>(); } }
    public static PowerupController powerups { get { return runnerObject.GetComponent<PowerupController>(); } }
    public static TempleMap map { get { return Camera.main.GetComponent<TempleMap>(); } }

    /// <summary>
    /// Runs frames until the condition holds, at most max of them; fails the test if it never does.
    /// </summary>
    public static void until(Func<bool> condition, int max, Action eachFrame = null) {
        for (int i = 0; i < max && !condition(); i++) {
            eachFrame?.Invoke();
            Engine.frame();
        }
        Assert.True(condition(), "not reached in " + max + " frames");
    }

    /// <summary>
    /// From the Main scene: the intro, Play, and the swing-in until the run begins.
    /// </summary>
    public static void startRun(params string[] prefs) {
        start(prefs);
        Host.frames(150);
        Host.click("Play");
        until(() => runner.gameStatus == GameStatus.running, 300);
    }
}
