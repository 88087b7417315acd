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
        Pilot.pickups = false;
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

    public static Block block { get { return runner.runnerBlock; } }
    public static Block next { get { return map.blocks.TryGetValue(block.index + 1, out Block b) ? b : null; } }
    public static float blockLeft { get { return block.startLength + block.length - runner.runnerMapLength; } }

    /// <summary>
    /// How far the runner stands to the right of its block's middle.
    /// </summary>
    public static float lateral {
        get {
            Vector3 side = Helper.directionToTilt(runner.runnerDirection);
            Vector3 offset = runnerObject.transform.position - block.origin;
            return offset.x * side.x + offset.z * side.z;
        }
    }

    /// <summary>
    /// Running in the middle of a road with room left, and no turn block next.
    /// </summary>
    public static bool onRoad(float room) {
        return runner.gameStatus == GameStatus.running && runner.runnerStatus == RunnerStatus.run && block.type == BlockType.road
            && blockLeft >= room && next != null && !Helper.isTurnBlock(next.type) && Mathf.Abs(lateral) < 0.1f;
    }

    /// <summary>
    /// Lets the pilot play until the condition holds.
    /// </summary>
    public static void pilot(Func<bool> condition, int max = 60000) {
        until(condition, max, Pilot.step);
        Input.acceleration = Vector3.zero;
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
