/*
 * Drives one pickup coin: it spins in place and flies toward the runner once the runner is close
 * enough. On contact it adds to the runner's count, plays a sound, shrinks and flies toward a
 * screen corner before it is destroyed. The magnet flag on the runner's PowerupController widens
 * the attraction radius and doubles the value. saveCoin separately adds earnings to the stored
 * coin total.
 */
using UnityEngine;

public class CoinController : MonoBehaviour {
    /// <summary>
    /// Counts coins started since the last GameData.reload; each coin uses its number only to
    /// stagger its starting angle.
    /// </summary>
    public static int coinTotal;

    private int index;
    private float scaleTime;
    private bool moveToRunner;
    private bool moveToCoin;
    private readonly Vector3 rotation = new Vector3(0, 1, 0);
    private Vector2 coinPosition;

    private GameObject runner;
    private RunnerController runnerController;
    private PowerupController powerupController;
    private SoundController soundController;

    // Use this for initialization
    void Start() {
        index = coinTotal++;
        scaleTime = 0;
        moveToRunner = false;
        moveToCoin = false;
        coinPosition = new Vector2(30, Camera.main.pixelHeight - 20);

        soundController = Camera.main.gameObject.GetComponent<SoundController>();
        runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        runnerController = runner.GetComponent<RunnerController>();
        powerupController = runner.GetComponent<PowerupController>();
        // The starting angle cycles through 12 steps of 30 degrees, so coin 13 starts at 30
        // degrees.
        transform.Rotate(rotation * ((index) % 12) * 30);
    }

    // Update is called once per frame
    void Update() {
        if (!moveToRunner && !moveToCoin) {
            transform.Rotate(rotation * Time.deltaTime * 60 * 5);
        }

        float scale = 1.5f;
        if (powerupController.isMagnetOn) {
            scale = 20.0f;
        }
        if (!moveToCoin && Vector3.Distance(runner.transform.position, transform.position) <= scale) {
            moveToRunner = true;
        }

        // The !moveToCoin check makes collection happen once per coin, even though the coin stays
        // near the runner for up to 0.7 s.
        if (!moveToCoin && Vector3.Distance(runner.transform.position, transform.position) <= 1.2) {
            moveToCoin = true;
            moveToRunner = false;
            transform.localScale = Vector3.one * 0.6f;
            addCoin();
            Destroy(gameObject, 0.7f);
        }

        if (moveToRunner) {
            transform.position = Vector3.MoveTowards(transform.position, runner.transform.position + Vector3.up, 30 * Time.deltaTime);
        }

        if (moveToCoin) {
            scaleTime += Time.deltaTime;
            transform.localScale = Vector3.one * (0.6f - scaleTime);

            // The target is the world point just beyond the near clip plane under screen pixel
            // (30, height - 20), near the top-left corner.
            Vector3 corner = Camera.main.ScreenToWorldPoint(
                                 new Vector3(coinPosition.x, coinPosition.y, Camera.main.nearClipPlane + 1));
            transform.position = Vector3.MoveTowards(
                                     transform.position,
                                     corner,
                                     40 * Time.deltaTime);
        }
    }

    void addCoin() {
        soundController.play(soundController.eatCoin, this.transform.position);
        if (powerupController.isMagnetOn) {
            runnerController.coinCount += 2;
        } else {
            runnerController.coinCount += 1;
        }
    }

    public static void saveCoin(int earn) {
        int current = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        PlayerPrefs.SetInt(Constants.Key_coinCount, current + earn);
        PlayerPrefs.Save();
    }
}
