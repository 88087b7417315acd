using UnityEngine;

public class GameData : MonoBehaviour {
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Resets the static counters before a scene load, since static fields keep their values across
    /// scene loads.
    /// </summary>
    public static void reload() {
        Block.currentIndex = 0;
        CoinController.coinTotal = 0;
        RunnerController.lastTurnBlockIndex = -1;
    }
}
