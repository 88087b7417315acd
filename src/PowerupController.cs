/*
 * Manages the two in-run pickups, a magnet and an invincibility item. generate is handed map
 * blocks and may place a pickup on a long road block; Update pulses placed pickups, detects the
 * runner reaching one and times the effect; destroy hides a placed pickup once a block beyond it
 * is passed in. It reads the runner's map length and current block from the RunnerController on
 * the same object and drives a ForceField3Y3 and a tagged particle system. Upgrade levels and
 * coins live in PlayerPrefs, and static methods let the store read prices and buy levels.
 */
using UnityEngine;
using System;

public class PowerupController : MonoBehaviour
{
    public GameObject magnet;
    public GameObject invincible;

    private RunnerController runnerController;
    private ForceField3Y3 forceField3Y3;
    private ParticleSystem magnetParticle;

    /// <summary>
    /// Price to reach each level, indexed by the target level, so magnet level 1 costs 1000. The
    /// trailing 0 at index 5 lets getTextForStore read one past level 4.
    /// </summary>
    public static readonly int[] magnetLevelCoins = new int[] { 0, 1000, 2500, 6000, 10000, 0 };
    public static readonly int[] invincibleLevelCoins = new int[] { 0, 1500, 3500, 8000, 15000, 0 };
    private static readonly string Key_magnet = "magnetLevel";
    private static readonly string Key_invincible = "invincibleLevel";
    /// <summary>
    /// Effect length in seconds is Init + level * Step: the magnet runs 8 s at level 0 and 20 s at
    /// level 4, invincibility 6 s to 14 s.
    /// </summary>
    private static readonly int magnetLastTimeInit = 8;
    private static readonly int magnetLastTimeStep = 3;
    private static readonly int invincibleLastTimeInit = 6;
    private static readonly int invincibleLastTimeStep = 2;

    // powerup status
    private float magnetLastTime;
    public float invincibleLastTime;
    public int magnetLevel;
    public int invincibleLevel;

    public bool isMagnetOn;
    private float magnetStartTime;
    public bool isInvincibleOn;
    public float invincibleStartTime;
    
    // powerup generate
    private float generateLength; // run how far will powerup be generated
    private bool magnetGenerated;
    /// <summary>
    /// Map length where the last magnet was placed. It stays set after pickup, so the next spawn
    /// gap is measured from it.
    /// </summary>
    private float magnetGenerateLength;
    private float magnetScale;
    /// <summary>
    /// The scale moves 0.14 per frame between these bounds and can overshoot by one step before
    /// turning.
    /// </summary>
    private readonly float magnetScaleMin = 3f;
    private readonly float magnetScaleMax = 5f;
    private readonly float magnetScaleStepInit = 0.14f;
    private float magnetScaleStep;
    private bool invincibleGenerated;
    private float invincibleGenerateLength;
    private float invincibleScale;
    private readonly float invincibleScaleMin = 4f;
    private readonly float invincibleScaleMax = 6f;
    private readonly float invincibleScaleStepInit = 0.14f;
    private float invincibleScaleStep;

    /// <summary>
    /// Frames counted during the final 1.2 seconds of invincibility, used to flicker the force
    /// field.
    /// </summary>
    private int blinkCount;

    private System.Random random;

    // Use this for initialization
    void Start()
    {
        // Both components come from this object; the particle system belongs to the object tagged
        // particle and stays stopped until a magnet is collected.
        runnerController = gameObject.GetComponent<RunnerController>();
        forceField3Y3 = gameObject.GetComponent<ForceField3Y3>();
        magnetParticle = GameObject.FindGameObjectWithTag("particle").GetComponent<ParticleSystem>();
        magnetParticle.Stop();

        magnet.SetActive(false);
        invincible.SetActive(false);

        // Durations are fixed here from the saved levels, so upgrades bought later apply from the
        // next Start.
        loadPrefs();

        isMagnetOn = false;
        magnetStartTime = 0;
        isInvincibleOn = false;
        invincibleStartTime = 0;

        generateLength = 0.0f;
        magnetGenerated = false;
        magnetGenerateLength = 0.0f;
        magnetScale = magnetScaleMin;
        magnetScaleStep = magnetScaleStepInit;
        invincibleGenerated = false;
        invincibleGenerateLength = 0.0f;
        invincibleScale = invincibleScaleMin;
        invincibleScaleStep = invincibleScaleStepInit;

        blinkCount = 0;

        random = new System.Random();
    }

    // Update is called once per frame
    void Update()
    {
        // update powerup scale
        if (magnetGenerated)
        {
            magnetScale += magnetScaleStep;
            magnet.transform.localScale = new Vector3(magnetScale, magnetScale, magnetScale);
            if (magnetScale < magnetScaleMin)
            {
                magnetScaleStep = magnetScaleStepInit;
            }
            if (magnetScale > magnetScaleMax)
            {
                magnetScaleStep = -magnetScaleStepInit;
            }
        }
        if (invincibleGenerated)
        {
            invincibleScale += invincibleScaleStep;
            invincible.transform.localScale = new Vector3(invincibleScale, invincibleScale, invincibleScale);

            if (invincibleScale < invincibleScaleMin)
            {
                invincibleScaleStep = invincibleScaleStepInit;
            }
            if (invincibleScale > invincibleScaleMax)
            {
                invincibleScaleStep = -invincibleScaleStepInit;
            }
        }

        // Collecting needs both checks: the runner's map length within 6 of the pickup's spot and
        // its world position within 1.6 of the pickup.
        if (magnetGenerated
            && Mathf.Abs(runnerController.runnerMapLength - magnetGenerateLength) < 6f
            && Vector3.Distance(gameObject.transform.position, magnet.transform.position) < 1.6)
        {
            magnet.SetActive(false);
            magnetGenerated = false;
            isMagnetOn = true;
            magnetStartTime = Time.time;
            magnetParticle.Play();
        }

        if (invincibleGenerated
            && Mathf.Abs(runnerController.runnerMapLength - invincibleGenerateLength) < 6f
            && Vector3.Distance(gameObject.transform.position, invincible.transform.position) < 1.6)
        {
            invincible.SetActive(false);
            invincibleGenerated = false;
            isInvincibleOn = true;
            invincibleStartTime = Time.time;
            forceField3Y3.isOn = true;
            blinkCount = 0;
        }

        // While the magnet is off, the particles are also stopped if they are still playing.
        if (isMagnetOn)
        {
            if (Time.time - magnetStartTime > magnetLastTime)
            {
                isMagnetOn = false;
                magnetParticle.Stop();
            }
        }
        else
        {
            if (magnetParticle.isPlaying)
            {
                magnetParticle.Stop();
            }
        }

        if (isInvincibleOn)
        {
            // In the last 1.2 seconds the field shows on every third frame only (counts 3, 6, 9
            // ...), which makes it blink.
            if (Time.time - invincibleStartTime > invincibleLastTime - 1.2f)
            {
                blinkCount++;
                if (blinkCount % 3 == 0)
                {
                    forceField3Y3.isOn = true;
                }
                else
                {
                    forceField3Y3.isOn = false;
                }
            }

            // Expiry waits for road: the effect ends only on a road block with at least 7.5 length
            // left. With startLength 100, length 20 and the runner at 110, 10 remains and it ends;
            // at 114 only 6 remains and invincibility continues.
            if (Time.time - invincibleStartTime > invincibleLastTime)
            {
                Block block = runnerController.runnerBlock;
                if (block.type == BlockType.road
                    && block.startLength + block.length - runnerController.runnerMapLength >= 7.5f)
                {
                    isInvincibleOn = false;
                    forceField3Y3.isOn = false;
                }
            }
        }
    }

    public void generate(Block block)
    {
        // Only road blocks at least 15 long can hold a pickup, which is placed 7.5 into the block
        // and 2.3 up.
        if (block.type != BlockType.road || block.length < 15)
        {
            return;
        }

        // generateLength is one gap shared by both pickups: it is rolled when 0 and reset to 0
        // after any spawn, so each spawn draws a new gap.
        if (generateLength == 0)
        {
            generateLength = getRandomDistance();
        }

        double r;
        // The magnet spawns with chance 0.8 once the block starts more than the gap past the last
        // magnet. With the last magnet at 407.5 and a gap of 650, a block starting at 1100
        // qualifies.
        if (!magnetGenerated && (block.startLength - magnetGenerateLength) > generateLength)
        {
            r = random.NextDouble();
            if (r < 0.8)
            {
                magnetGenerated = true;
                generateLength = 0;
                magnetGenerateLength = block.startLength + 7.5f;
                magnet.transform.position = block.origin + Helper.directionToOffset(block.direction) + Vector3.up * 2.3f;
                magnet.transform.rotation = Helper.directionToMagnetRotate(block.direction);
                magnetScale = magnetScaleMin;
                magnetScaleStep = magnetScaleStepInit;
                magnet.transform.localScale = new Vector3(magnetScale, magnetScale, magnetScale);
                magnet.SetActive(true);
                return; // do not generate two powerups at same block
            }
        }

        if (generateLength == 0)
        {
            generateLength = getRandomDistance();
        }
        // Invincibility uses the same gap, measured from its own last spot, and spawns with chance
        // 0.6. Any block that just got a magnet returned above and is skipped.
        if (!invincibleGenerated && (block.startLength - invincibleGenerateLength) > generateLength)
        {
            r = random.NextDouble();
            if (r < 0.6)
            {
                invincibleGenerated = true;
                generateLength = 0;
                invincibleGenerateLength = block.startLength + 7.5f;
                invincible.transform.position = block.origin + Helper.directionToOffset(block.direction) + Vector3.up * 2.3f;
                invincible.transform.rotation = Helper.directionToInvincibleRotate(block.direction);
                invincibleScale = invincibleScaleMin;
                invincibleScaleStep = invincibleScaleStepInit;
                invincible.transform.localScale = new Vector3(invincibleScale, invincibleScale, invincibleScale);
                invincible.SetActive(true);
            }
        }
    }

    public void destroy(Block block)
    {
        // When given a block that starts past a pickup's map length, that pickup is hidden and
        // freed for a later spawn.
        if (magnetGenerated)
        {
            if (block.startLength > magnetGenerateLength)
            {
                magnetGenerated = false;
                magnet.SetActive(false);
            }
        }
        if (invincibleGenerated)
        {
            if (block.startLength > invincibleGenerateLength)
            {
                invincibleGenerated = false;
                invincible.SetActive(false);
            }
        }
    }

    // APIs
    public static bool upgradeMagnet()
    {
        // At level 4, next becomes 5 and the method returns true without charging. Otherwise the
        // next level's price is taken, so 1200 coins at level 0 leave 200 after reaching level 1.
        int level = PlayerPrefs.GetInt(Key_magnet, 0);
        int next = level + 1;

        if (next >= 5)
        {
            // max lvl
            return true;
        }

        int needCoins = magnetLevelCoins[next];
        int hasCoins = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        if (hasCoins < needCoins)
        {
            return false;
        }

        PlayerPrefs.SetInt(Constants.Key_coinCount, hasCoins - needCoins);
        PlayerPrefs.SetInt(Key_magnet, next);
        PlayerPrefs.Save();

        return true;
    }

    /// <summary>
    /// Same rules as upgradeMagnet, using the invincibility level and prices, so level 0 to 1 costs
    /// 1500.
    /// </summary>
    public static bool upgradeShield()
    {
        int level = PlayerPrefs.GetInt(Key_invincible, 0);
        int next = level + 1;
        if (next >= 5)
        {
            // max lvl
            return true;
        }

        int needCoins = invincibleLevelCoins[next];
        int hasCoins = PlayerPrefs.GetInt(Constants.Key_coinCount, 0);
        if (hasCoins < needCoins)
        {
            return false;
        }

        PlayerPrefs.SetInt(Constants.Key_coinCount, hasCoins - needCoins);
        PlayerPrefs.SetInt(Key_invincible, next);
        PlayerPrefs.Save();

        return true;
    }

    public static int[] getTextForStore()
    {
        // Returns next-level duration and price for each pickup, followed by both current levels.
        // At magnet level 1 the current time is 11, so 14 and 2500 are returned; at level 4 the
        // price is the trailing 0.
        int magnetLv = PlayerPrefs.GetInt(Key_magnet, 0);
        int invincibleLv = PlayerPrefs.GetInt(Key_invincible, 0);
        int magneticTime = magnetLastTimeInit + magnetLv * magnetLastTimeStep;
        int invincibleTime = invincibleLastTimeInit + invincibleLv * invincibleLastTimeStep;

        return new int[] { magneticTime + magnetLastTimeStep, magnetLevelCoins[magnetLv + 1],
            invincibleTime + invincibleLastTimeStep, invincibleLevelCoins[invincibleLv + 1], 
            magnetLv, invincibleLv };
    }

    public static void reset()
    {
        // Sets both levels to 0 and the coin count to 10000, then saves.
        PlayerPrefs.SetInt(Key_magnet, 0);
        PlayerPrefs.SetInt(Key_invincible, 0);

        PlayerPrefs.SetInt(Constants.Key_coinCount, 10000);

        PlayerPrefs.Save();
    }

    // helper methods
    private float getRandomDistance()
    {
        // Gap in map length before the next pickup: 30% chance of 300–600, 20% of 500–900, 30% of
        // 700–1200, and 20% of 1000–1600.
        float r = (float) random.NextDouble();

        if (r < 0.3)
        {
            return 300f + 300f * (float)random.NextDouble();
        }
        if (r < 0.5)
        {
            return 500f + 400f * (float)random.NextDouble();
        }
        if (r < 0.8)
        {
            return 700f + 500f * (float)random.NextDouble();
        }
        return 1000f + 600f * (float)random.NextDouble();
    }

    private void loadPrefs()
    {
        magnetLevel = PlayerPrefs.GetInt(Key_magnet, 0);
        invincibleLevel = PlayerPrefs.GetInt(Key_invincible, 0);
        magnetLastTime = magnetLastTimeInit + magnetLevel * magnetLastTimeStep;
        invincibleLastTime = invincibleLastTimeInit + invincibleLevel * invincibleLastTimeStep;
    }

    private void savePrefs()
    {
        PlayerPrefs.SetInt(Key_magnet, magnetLevel);
        PlayerPrefs.SetInt(Key_invincible, invincibleLevel);
        PlayerPrefs.Save();
    }
}
