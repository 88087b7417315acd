/*
 * Runs the in-run HUD and menus by polling the runner's gameStatus each frame. Start hides the
 * HUD, the pause menu, the game-over menu and the countdown panel. Buttons report through
 * onButtonClick, which swaps panels and sets the status. Update then keeps the coin and distance
 * text current while running, counts down after a resume before switching back to running, and
 * shows the final results once the run is over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour {
    public GameObject inGame;
    public GameObject pauseMenu;
    public GameObject overMenu;
    public GameObject resumeCountdown;

    public Text coinText;
    public Text meterText;
    public Text countdownText;
    /// <summary>
    /// Time.time when Resume was pressed; the countdown in Update measures from it.
    /// </summary>
    private float resumeTime;

    public Text overCoinText;
    public Text overMeterText;

    private GameObject runner;
    private RunnerController runnerController;
    private TempleMap templeMap;
    private SoundController soundController;

    // Use this for initialization
    void Start() {
        templeMap = Camera.main.GetComponent<TempleMap>();
        soundController = Camera.main.gameObject.GetComponent<SoundController>();
        runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        runnerController = runner.GetComponent<RunnerController>();
        resumeTime = 0;
        inGame.SetActive(false);
        pauseMenu.SetActive(false);
        overMenu.SetActive(false);
        resumeCountdown.SetActive(false);
    }

    /// <summary>
    /// Start hides the HUD, so it appears only after this is called or after a resume countdown
    /// ends.
    /// </summary>
    public void activeInGame() {
        inGame.SetActive(true);
    }

    // Update is called once per frame
    void Update() {
        // Pause has no branch here, so the panels set by the Pause button stay as they are.
        if (runnerController.gameStatus == GameStatus.running) {
            coinText.text = string.Empty + runnerController.coinCount;
            // The cast truncates the distance, so 12.9 shows as "12 m".
            meterText.text = string.Empty + (int)runnerController.runnerMapLength + " m";
        } else if (runnerController.gameStatus == GameStatus.resume) {
            // The 2.4 s wait splits into 0.8 s thirds: 1.0 s after Resume shows "2", and at 2.4 s
            // or later the HUD returns and the status goes back to running.
            float timeRemain = 2.4f;
            if (Time.time - resumeTime <= timeRemain * 1 / 3) {
                countdownText.text = "3";
            } else if (Time.time - resumeTime <= timeRemain * 2 / 3) {
                countdownText.text = "2";
            } else if (Time.time - resumeTime <= timeRemain) {
                countdownText.text = "1";
            }
            if (Time.time - resumeTime >= timeRemain) {
                inGame.SetActive(true);
                pauseMenu.SetActive(false);
                overMenu.SetActive(false);
                resumeCountdown.SetActive(false);
                runnerController.gameStatus = GameStatus.running;
            }
        } else if (runnerController.gameStatus == GameStatus.over) {
            // Runs every frame while the run is over, rewriting the final distance and coins and
            // keeping only the game-over panel visible.
            overMeterText.text = (int)runnerController.runnerMapLength + " m";
            overCoinText.text = string.Empty + runnerController.coinCount;
            inGame.SetActive(false);
            pauseMenu.SetActive(false);
            overMenu.SetActive(true);
            resumeCountdown.SetActive(false);
        }
    }

    /// <summary>
    /// name is the string that a UI button passes in; unmatched names do nothing.
    /// </summary>
    public void onButtonClick(string name) {
        switch (name) {
            case "Pause": {
                    soundController.play(soundController.button);
                    inGame.SetActive(false);
                    pauseMenu.SetActive(true);
                    overMenu.SetActive(false);
                    resumeCountdown.SetActive(false);
                    runnerController.gameStatus = GameStatus.pause;
                    break;
                }
            case "Resume": {
                    soundController.play(soundController.button);
                    inGame.SetActive(false);
                    pauseMenu.SetActive(false);
                    overMenu.SetActive(false);
                    resumeCountdown.SetActive(true);
                    // Stored before the status changes so that the first resume frame in Update
                    // counts from this press.
                    resumeTime = Time.time;
                    runnerController.gameStatus = GameStatus.resume;
                    break;
                }
            case "Restart": {
                    soundController.play(soundController.button);
                    // Statics such as Block.currentIndex, CoinController.coinTotal and
                    // RunnerController.lastTurnBlockIndex survive a scene load, so they are reset
                    // before the next scene starts numbering again.
                    GameData.reload();
                    SceneManager.LoadScene(Constants.Scene_Run);
                    break;
                }
            case "Back": {
                    soundController.play(soundController.button);
                    // Same reset before returning to the main scene.
                    GameData.reload();
                    SceneManager.LoadScene(Constants.Scene_Main);
                    break;
                }
            default:
                break;
        }
    }

    void debug() {
        GameObject runner = runnerController.runner;
        runner.transform.position = runnerController.runnerRecoverPosition;
        runner.transform.rotation = runnerController.runnerRecoverRotation;

        if (Helper.isTurnBlock(runnerController.runnerBlock.type)) {
            runnerController.runnerDirection = Helper.autoTurn(runnerController.runnerBlock);
            runnerController.runner.transform.position = runnerController.runnerBlock.origin;
            runner.transform.rotation = Helper.directionToRotate(runnerController.runnerDirection);
            runnerController.runnerMapLength += runnerController.runnerBlock.startLength + 2.5f;

            if (runnerController.runnerBlock.type == BlockType.T) {
                templeMap.chooseAfterT(Helper.autoTurnDirection, runnerController.runnerDirection);
            }
        } else {
            runnerController.runner.transform.position += Helper.directionToOffset(runnerController.runnerDirection);
            runnerController.runnerMapLength += 5;
        }
        if (runner.transform.position.y != runnerController.runnerBlock.origin.y) {
            runner.transform.position = new Vector3(runner.transform.position.x, runnerController.runnerBlock.origin.y, runner.transform.position.z);
        }

        runnerController.stumbleCount = 0;
        runnerController.gameStatus = GameStatus.running;
        inGame.SetActive(true);
        pauseMenu.SetActive(false);
        overMenu.SetActive(false);
        resumeCountdown.SetActive(false);
    }
}
