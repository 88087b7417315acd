/*
 * Holds shared string values: the runner's tag, the turn side names, the scene names given to
 * SceneManager.LoadScene, and the PlayerPrefs keys for sound, coins, statistics and runner choice.
 */
using UnityEngine;

public class Constants {
    public static readonly string Runner_tag = "runner";
    public static readonly string LEFT = "left";
    public static readonly string RIGHT = "right";
    public static readonly string True = "true";
    public static readonly string False = "false";

    public static readonly string Scene_Run = "Run";
    public static readonly string Scene_Main = "Main";

    /// <summary>
    /// Changing a key's text makes any values already saved under the old key unreachable.
    /// </summary>
    public static readonly string Key_soundEnabled = "soundEnabled";
    public static readonly string Key_coinCount = "coinCount";
    public static readonly string Key_statsLongestRun = "longestRun";
    public static readonly string Key_statsMostCoins = "mostCoins";
    public static readonly string Key_statsTotalDistance = "totalDistance";
    public static readonly string Key_statsTotalGames = "totalGames";
    public static readonly string Key_statsTotalCoins = "totalCoins";
    public static readonly string Key_runnerIndex = "runnerIndex";
    public static readonly string Key_runnerHas = "runnerHas";
}
