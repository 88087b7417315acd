/*
 * Drives the title scene. On Start it restores the saved runner choice. Update then flies this
 * object from its start point to a fixed spot, opens the main menu when it arrives, and keeps the
 * main camera swinging slowly around a centre point. UI buttons route through onButtonClick by
 * name to the store, stats and runner-select panels, each shown by toggling panel GameObjects.
 * While the runner panel is active, updateRunnerSelect handles swipes, idle gestures, arrows,
 * price and camera every frame. Coins, stats, runner ownership and the chosen runner live in
 * PlayerPrefs, and saveStats is a static entry for recording a finished run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    // local c# vars
    private Vector3 flightStart;
    private Vector3 flightEnd;
    private float speed;
    private float distance;
    private float startTime;
    private bool stageMove;
    private bool stageRotate;
    private Vector3 rotateCenter;
    private float yAngle;
    private float rotateStep;
    private readonly float yAngleMin = 140f;
    private readonly float yAngleMax = 220f;
    private readonly float rotateStepInit = 0.2f;
    /// <summary>
    /// Objects tagged monster, found once in Start and checked by Update every frame.
    /// </summary>
    private GameObject[] monsters;
    private SoundController soundController;
    /// <summary>
    /// Counts Locomotion hits across all monsters, so the howl plays at most twice per scene load.
    /// </summary>
    private int howlCount;

    private System.Random random = new System.Random();

    /// <summary>
    /// Static copy of the confirmed runner, so it outlives this scene. It changes only in Start and
    /// on runner-ok, while runnerIndex moves as the player browses.
    /// </summary>
    public static int globalRunnerIndex = 0;
    public int runnerIndex = 0;
    /// <summary>
    /// runners, targetCamPositions and runnerPrices are all indexed by runnerIndex, so each needs
    /// at least runnerCount entries.
    /// </summary>
    private readonly int runnerCount = 16;
    public Camera runnerCamera;
    public Vector3[] targetCamPositions;
    public GameObject[] runners;
    public Animator[] runnerAnimators;
    private float runnerAnimationLastTime = 0f;
    /// <summary>
    /// True once the current touch has changed the runner, or before any touch has begun. Only a
    /// Began phase clears it, so one swipe switches at most one runner.
    /// </summary>
    private bool inputProcessed = false;
    private Vector3 inputStart;
    private Vector3 inputEnd;
    /// <summary>
    /// Coin price per runner index. A price of 0 means free, so indices 0 to 3 never show a price
    /// or Buy button.
    /// </summary>
    private int[] runnerPrices = new int[] {
        0, 0, 0, 0, 1000,         // 0-4
        1000, 1000, 1000, 1500,   // 5-8
        1500, 1500, 1500, 2000,   // 9-12
        2000, 2000, 2000          // 13-15
    };

    // public scene refs
    public GameObject mainMenu;
    public Text coinText;
    public GameObject store;
    public Text storeTotalCoinText;
    public Text storeMagnetTimeText;
    public Text storeMagnetCoinText;
    public Text storeInvincibleTimeText;
    public Text storeInvincibleCoinText;
    public Image[] magnetLevels;
    public Image[] invincibleLevels;
    public GameObject moreCoin;
    public GameObject statsMenu;
    public Text statsCoin;
    public Text statsLongestRun;
    public Text statsMostCoins;
    public Text statsTotalDistance;
    public Text statsTotalGames;
    public Text statsTotalCoins;

    public GameObject runnerMenu;
    public GameObject runnerMenuSub;
    public GameObject runnerLeft;
    public GameObject runnerRight;
    public Text runnerPrice;
    public GameObject runnerOk;
    public GameObject runnerBuy;

    void Start()
    {
        // The saved index is clamped into 0..runnerCount-1 before it indexes any array, so a
        // stored 20 becomes 15.
        runnerIndex = PlayerPrefs.GetInt(Constants.Key_runnerIndex, 0);
        if (runnerIndex < 0)
        {
            runnerIndex = 0;
        }
        else if (runnerIndex > runnerCount - 1)
        {
            runnerIndex = runnerCount - 1;
        }

        // Touch phases are ignored until a fresh touch begins.
        inputProcessed = true;

        globalRunnerIndex = runnerIndex;

        // Snaps the runner camera to the selected runner's spot, so the first visit to the select
        // screen does not glide in.
        runnerCamera.transform.localPosition = targetCamPositions[runnerIndex];

        runnerAnimators = new Animator[runnerCount];
        for (var i = 0; i < runnerCount; ++i)
        {
            runnerAnimators[i] = runners[i].GetComponent<Animator>();
        }

        flightStart = transform.position;
        flightEnd = new Vector3(0, 4, -2);
        speed = 3.0f;
        // At 3 units per second, a start point 15 units from (0,4,-2) arrives after 5 seconds.
        distance = Vector3.Distance(flightStart, flightEnd);
        startTime = Time.time;
        stageMove = true;
        stageRotate = false;
        rotateCenter = new Vector3(0, 0, -15);
        yAngle = 180f;
        rotateStep = rotateStepInit;

        monsters = GameObject.FindGameObjectsWithTag("monster");

        soundController = Camera.main.gameObject.GetComponent<SoundController>();

        // All panels start hidden; the main menu appears only when the flight ends.
        mainMenu.SetActive(false);
        store.SetActive(false);
        moreCoin.SetActive(false);

        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);

        soundController.playMainBg();

        howlCount = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (stageMove)
        {
            float currentLocation = (Time.time - startTime) * speed;
            // t grows without bound, but Lerp clamps it to 1, so the position settles exactly on
            // flightEnd and the 0.01 check below ends the stage.
            float t = currentLocation / distance;
            transform.position = Vector3.Lerp(flightStart, flightEnd, t);
            Camera.main.transform.LookAt(rotateCenter);

            // Within 0.01 of the end point the flight stops, the swing stage starts in this same
            // frame, and the main menu opens.
            if (Vector3.Distance(transform.position, flightEnd) < 0.01)
            {
                stageMove = false;
                stageRotate = true;
                Camera.main.transform.LookAt(rotateCenter);
                showMainMenu();
            }
        }

        if (stageRotate)
        {
            // yAngle only tracks the swing; the camera turns a third of rotateStep per frame. The
            // sweep reverses at 140 and 220, so it stays within about ±13 degrees of the start
            // direction.
            yAngle += rotateStep;
            Camera.main.transform.RotateAround(rotateCenter, Vector3.up, rotateStep / 3f);
            Camera.main.transform.LookAt(rotateCenter);

            if (yAngle > yAngleMax)
            {
                rotateStep = -rotateStepInit;
            }
            if (yAngle < yAngleMin)
            {
                rotateStep = rotateStepInit;
            }
        }

        // Each frame, any monster whose base layer is in Locomotion gets Action 5. howlCount rises
        // on every such hit, so only the first two hits play a howl.
        foreach (GameObject monster in monsters)
        {
            Animator anim = monster.GetComponent<Animator>();

            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Locomotion"))
            {
                anim.SetInteger("Action", 5);

                if (howlCount++ < 2)
                {
                    soundController.howl();
                }
            }
        }

        // Runs every frame but returns at once unless the runner panel is active.
        updateRunnerSelect();
    }

    private void updateRunnerSelect()
    {
        // Per-frame work for the runner panel: swipe input, random idle gestures, arrow
        // visibility, price/Buy/OK state and the camera glide.
        if (runnerMenu.activeSelf == false)
        {
            return;
        }

        // Only the first touch counts. A 20-pixel horizontal drag switches runners mid-drag; a
        // shorter drag of at least 3 pixels switches when the finger lifts.
        if (Input.touchCount > 0)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                inputProcessed = false;
                inputStart = Input.GetTouch(0).position;
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                if (inputProcessed == false)
                {
                    inputEnd = Input.GetTouch(0).position;
                    doTouch(inputStart, inputEnd, 20);
                }
            }
            else if (Input.GetTouch(0).phase == TouchPhase.Ended)
            {
                if (inputProcessed == false)
                {
                    inputEnd = Input.GetTouch(0).position;
                    doTouch(inputStart, inputEnd, 3);
                }
            }
        }

        // Seconds since the last gesture change of the shown runner.
        runnerAnimationLastTime += Time.deltaTime;

        AnimatorStateInfo curState = runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0);
        // After more than 2 seconds in Idle, one of four gesture flags is set with equal 0.25
        // chances (r = 0.6 picks Happy), and the timer restarts.
        if (curState.IsName("Idle") && runnerAnimationLastTime > 2)
        {
            double r = random.NextDouble();
            if (r < 0.25)
            {
                runnerAnimators[runnerIndex].SetBool("Talking", true);
                runnerAnimationLastTime = 0;
            }
            else if (r < 0.5)
            {
                runnerAnimators[runnerIndex].SetBool("Wave Hand", true);
                runnerAnimationLastTime = 0;
            }
            else if (r < 0.75)
            {
                runnerAnimators[runnerIndex].SetBool("Happy", true);
                runnerAnimationLastTime = 0;
            }
            else
            {
                runnerAnimators[runnerIndex].SetBool("Shake Head", true);
                runnerAnimationLastTime = 0;
            }
        }

        // Once the timer passes 4 seconds, the flag matching the current state is cleared. The
        // timer restarts whichever branch matched, so a gesture is held about 4 seconds.
        if (runnerAnimationLastTime > 4)
        {
            if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("Talking"))
            {
                runnerAnimators[runnerIndex].SetBool("Talking", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("WaveHand"))
            {
                runnerAnimators[runnerIndex].SetBool("Wave Hand", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("Happy"))
            {
                runnerAnimators[runnerIndex].SetBool("Happy", false);
            }
            else if (runnerAnimators[runnerIndex].GetCurrentAnimatorStateInfo(0).IsName("ShakeHead"))
            {
                runnerAnimators[runnerIndex].SetBool("Shake Head", false);
            }

            runnerAnimationLastTime = 0;
        }

        // The left arrow is hidden on the first runner and the right arrow on the last.
        if (runnerIndex == 0)
        {
            runnerLeft.SetActive(false);
            runnerRight.SetActive(true);
        }
        else if (runnerIndex == runnerCount - 1)
        {
            runnerLeft.SetActive(true);
            runnerRight.SetActive(false);
        }
        else
        {
            runnerLeft.SetActive(true);
            runnerRight.SetActive(true);
        }

        // Ownership is stored per runner under Key_runnerHas followed by the index. A priced
        // runner without that flag shows its price and Buy; any other runner shows OK, so a
        // purchase shows up here on the next frame.
        if (runnerPrices[runnerIndex] > 0
            && PlayerPrefs.GetInt(Constants.Key_runnerHas + runnerIndex, 0) == 0)
        {
            runnerPrice.gameObject.SetActive(true);
            runnerPrice.text = "" + runnerPrices[runnerIndex];
            runnerBuy.SetActive(true);
            runnerOk.SetActive(false);
        }
        else
        {
            runnerPrice.gameObject.SetActive(false);
            runnerBuy.SetActive(false);
            runnerOk.SetActive(true);
        }

        // Moves at 30 units per second, so after a switch the camera glides to the new spot over
        // several frames instead of jumping.
        runnerCamera.transform.localPosition = Vector3.MoveTowards(runnerCamera.transform.localPosition, targetCamPositions[runnerIndex], Time.deltaTime * 30.0f);
    }

    private void doTouch(Vector3 start, Vector3 end, int threshHold)
    {
        // A horizontal drag of at least threshHold pixels becomes one runner step: dragging left
        // (negative x) shows the next runner, dragging right the previous. Marking the touch as
        // processed stops later phases of the same touch from stepping again.
        if (Mathf.Abs(end.x - start.x) >= threshHold)
        {
            inputProcessed = true;
            soundController.play(soundController.button);

            Vector2 deltaVector = end - start;
            if (deltaVector.x < 0)
            {
                showRunner(1);
            }
            else
            {
                showRunner(-1);
            }
        }
    }

    private void showRunner(int step)
    {
        // Steps that would leave 0..runnerCount-1 are ignored. A valid step is saved at once, so
        // the browsed runner is what Start restores next time.
        int tmpRunnerIndex = runnerIndex + step;

        if (tmpRunnerIndex < 0 || tmpRunnerIndex >= runnerCount)
        {
            return;
        }

        runnerIndex = tmpRunnerIndex;

        PlayerPrefs.SetInt(Constants.Key_runnerIndex, runnerIndex);
        PlayerPrefs.Save();
    }

    // other methods

    private void showMainMenu()
    {
        // The coin total is read fresh each time, so coins spent in the store or on runners show
        // on return.
        coinText.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        mainMenu.SetActive(true);
        store.SetActive(false);

        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);
    }

    private void showRunnerSelect()
    {
        // Swaps the main menu and store for the runner panel; updateRunnerSelect does its
        // per-frame work from then on.
        mainMenu.SetActive(false);
        store.SetActive(false);

        runnerMenu.SetActive(true);
        runnerMenuSub.SetActive(true);
    }

    private void showStore()
    {
        // Fills the store from getTextForStore, whose six values are: next-level magnet time and
        // price, next-level invincibility time and price, then the two current levels.
        storeTotalCoinText.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        int[] data = PowerupController.getTextForStore();
        storeMagnetTimeText.text = string.Empty + data[0];
        storeMagnetCoinText.text = string.Empty + data[1];
        storeInvincibleTimeText.text = string.Empty + data[2];
        storeInvincibleCoinText.text = string.Empty + data[3];
        int magnetLevel = data[4];
        int invincibleLevel = data[5];

        // Level pips: the first four images of each array are hidden, then the first level images
        // are shown, so level 2 lights pips 1 and 2. This fits levels 0 to 4 with at least four
        // images per array.
        for (int i = 1; i <= 4; ++i)
        {
            magnetLevels[i - 1].gameObject.SetActive(false);
            invincibleLevels[i - 1].gameObject.SetActive(false);
        }

        for (int i = 1; i <= magnetLevel; ++i)
        {
            magnetLevels[i - 1].gameObject.SetActive(true);
        }

        for (int i = 1; i <= invincibleLevel; ++i)
        {
            invincibleLevels[i - 1].gameObject.SetActive(true);
        }

        mainMenu.SetActive(false);
        store.SetActive(true);

        runnerMenu.SetActive(false);
        runnerMenuSub.SetActive(false);
    }

    private void showStats()
    {
        // Stats come straight from PlayerPrefs, and distances get an " m" suffix. Only the main
        // menu is hidden here; exit-stats hides this panel and restores the menu.
        statsCoin.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        statsLongestRun.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_statsLongestRun, 0) + " m";
        statsMostCoins.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_statsMostCoins, 0);
        statsTotalDistance.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_statsTotalDistance, 0) + " m";
        statsTotalGames.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_statsTotalGames, 0);
        statsTotalCoins.text = string.Empty + PlayerPrefs.GetInt(Constants.Key_statsTotalCoins, 0);

        mainMenu.SetActive(false);
        statsMenu.SetActive(true);
    }

    // data storage APIs
    public static void saveStats(int distance, int coin)
    {
        // Static, so a finished run can be recorded without this menu present. Bests only rise,
        // while totals always add. With a stored longest run of 500 and a distance of 300, the
        // best stays 500, total distance grows by 300 and total games by 1.
        int longestRun = PlayerPrefs.GetInt(Constants.Key_statsLongestRun, 0);
        int mostCoins = PlayerPrefs.GetInt(Constants.Key_statsMostCoins, 0);
        int totalDistance = PlayerPrefs.GetInt(Constants.Key_statsTotalDistance, 0);
        int totalGames = PlayerPrefs.GetInt(Constants.Key_statsTotalGames, 0);
        int totalCoins = PlayerPrefs.GetInt(Constants.Key_statsTotalCoins, 0);

        if (distance > longestRun)
        {
            PlayerPrefs.SetInt(Constants.Key_statsLongestRun, distance);
        }

        if (coin > mostCoins)
        {
            PlayerPrefs.SetInt(Constants.Key_statsMostCoins, coin);
        }

        PlayerPrefs.SetInt(Constants.Key_statsTotalDistance, totalDistance + distance);
        PlayerPrefs.SetInt(Constants.Key_statsTotalGames, totalGames + 1);
        PlayerPrefs.SetInt(Constants.Key_statsTotalCoins, totalCoins + coin);

        PlayerPrefs.Save();
    }

    // button methods
    public void onButtonClick(string name)
    {
        // Each UI button passes its own string; an unrecognised name does nothing.
        switch (name)
        {
            case "Play":
                // GameData.reload runs before the run scene loads.
                GameData.reload();
                soundController.play(soundController.button);
                SceneManager.LoadScene(Constants.Scene_Run);
                break;
            case "Store":
                soundController.play(soundController.storeOpen);
                showStore();
                break;
            case "Stats":
                soundController.play(soundController.button);
                showStats();
                break;
            case "exit-store":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                store.SetActive(false);
                showMainMenu();
                break;
            case "exit-stats":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                store.SetActive(false);
                statsMenu.SetActive(false);
                showMainMenu();
                break;
            case "morecoin-ok":
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                break;
            case "magnet-upgrade":
                // Success refreshes the store with the new level and prices; failure opens the
                // more-coins panel. The upgrade methods also report success at the top level
                // without charging.
                if (PowerupController.upgradeMagnet())
                {
                    soundController.play(soundController.success);
                    showStore();
                }
                else
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                break;
            case "shield-upgrade":
                if (PowerupController.upgradeShield())
                {
                    soundController.play(soundController.success);
                    showStore();
                }
                else
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                break;
            case "runner-select":
                showRunnerSelect();
                soundController.play(soundController.button);
                break;
            case "runner-left":
                soundController.play(soundController.button);
                showRunner(-1);
                break;
            case "runner-right":
                soundController.play(soundController.button);
                showRunner(1);
                break;
            case "runner-ok":
                // Confirming saves the index again and publishes it to globalRunnerIndex.
                // inputProcessed is set so a leftover drag cannot change runners after the panel
                // closes.
                PlayerPrefs.SetInt(Constants.Key_runnerIndex, runnerIndex);
                PlayerPrefs.Save();

                soundController.play(soundController.button);
                
                globalRunnerIndex = runnerIndex;
                inputProcessed = true;
                showMainMenu();
                break;
            case "runner-back":
                // Leaves without touching globalRunnerIndex, though browsing has already saved
                // runnerIndex to PlayerPrefs.
                soundController.play(soundController.button);
                moreCoin.SetActive(false);
                showMainMenu();
                inputProcessed = true;
                break;
            case "runner-buy":
                // Buying deducts the price and sets the owned flag, so 1200 coins and a price of
                // 1000 leave 200. The panel stays on the same runner, and updateRunnerSelect swaps
                // Buy for OK on the next frame. Too few coins opens the more-coins panel instead.
                soundController.play(soundController.button);

                int needCoins = runnerPrices[runnerIndex];
                int hasCoins = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
                if (hasCoins < needCoins)
                {
                    soundController.play(soundController.fail);
                    moreCoin.SetActive(true);
                }
                else
                {
                    PlayerPrefs.SetInt(Constants.Key_coinCount, hasCoins - needCoins);
                    PlayerPrefs.SetInt(Constants.Key_runnerHas + runnerIndex, 1);
                    PlayerPrefs.Save();
                }

                break;
        }
    }
}
