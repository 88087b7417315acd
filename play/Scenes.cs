/*
 * Builds each scene's objects when SceneManager loads it, after the engine has cleared the
 * previous scene. register maps the Main and Run names to buildMain and buildRun. Each build makes
 * a MainCamera-tagged camera through buildCamera, fills the public fields of the scene's scripts
 * with blank objects, and creates the UI panels through panel, child, text and buttons. The static
 * panels list is the state shared with Host, which reads it to print panels and to check that a
 * clicked button is visible.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds the scenes "Main" and "Run" in code, as the editor's scene files would: the objects, tags and
/// components that the scripts look for, with blank placeholders for art and sound.
/// </summary>
public static class Scenes {
    /// <summary>
    /// The UI panels of the current scene, in the order they were built.
    /// </summary>
    public static readonly List<GameObject> panels = new List<GameObject>();

    public static void register() {
        SceneManager.register(Constants.Scene_Main, buildMain);
        SceneManager.register(Constants.Scene_Run, buildRun);
    }

    public static void buildMain() {
        // The list is static and outlives scene loads, so it is emptied first; otherwise panels of
        // the destroyed scene would stay listed.
        panels.Clear();
        // About 6 units from (0,4,-2), so the intro flight takes 2 s at speed 3.
        GameObject camera = buildCamera(new Vector3(0, 4, -8));
        SoundController sound = camera.GetComponent<SoundController>();
        // Host matches clicked names against these objects' names, so they must stay Sound-on and
        // Sound-off.
        sound.soundOn = new GameObject("Sound-on");
        sound.soundOff = new GameObject("Sound-off");
        MainMenu menu = camera.AddComponent<MainMenu>();
        menu.runnerCamera = new GameObject("Runner Camera").AddComponent<Camera>();
        menu.targetCamPositions = new Vector3[16];
        menu.runners = new GameObject[16];
        // Sixteen runners stand 3 units apart along x, and each camera target sits 1 up and 5 back
        // from its runner. For example, runner 2 is at (6,0,0) and its view is from (6,1,-5).
        for (int i = 0; i < 16; i++) {
            menu.targetCamPositions[i] = new Vector3(i * 3, 1, -5);
            menu.runners[i] = model("runner" + i, "Idle", false);
            menu.runners[i].transform.position = new Vector3(i * 3, 0, 0);
        }
        model("monster", "Locomotion", false).tag = "monster";
        model("monster", "Locomotion", false).tag = "monster";

        menu.mainMenu = panel("mainMenu");
        menu.coinText = text(menu.mainMenu, "coins");
        buttons(menu.mainMenu, "Play", "Store", "Stats", "runner-select");
        menu.store = panel("store");
        menu.storeTotalCoinText = text(menu.store, "coins");
        menu.storeMagnetTimeText = text(menu.store, "magnet-time");
        menu.storeMagnetCoinText = text(menu.store, "magnet-price");
        menu.storeInvincibleTimeText = text(menu.store, "shield-time");
        menu.storeInvincibleCoinText = text(menu.store, "shield-price");
        menu.magnetLevels = new Image[4];
        menu.invincibleLevels = new Image[4];
        // Index i holds level i+1, so each upgrade's four level images are named 1 to 4.
        for (int i = 0; i < 4; i++) {
            menu.magnetLevels[i] = child(menu.store, "magnet-level-" + (i + 1)).AddComponent<Image>();
            menu.invincibleLevels[i] = child(menu.store, "shield-level-" + (i + 1)).AddComponent<Image>();
        }
        buttons(menu.store, "magnet-upgrade", "shield-upgrade", "exit-store");
        menu.moreCoin = panel("moreCoin");
        buttons(menu.moreCoin, "morecoin-ok");
        menu.statsMenu = panel("statsMenu");
        // The stats panel starts inactive, so its children fail Host's click check until something
        // activates it.
        menu.statsMenu.SetActive(false);
        menu.statsCoin = text(menu.statsMenu, "coins");
        menu.statsLongestRun = text(menu.statsMenu, "longest-run");
        menu.statsMostCoins = text(menu.statsMenu, "most-coins");
        menu.statsTotalDistance = text(menu.statsMenu, "total-distance");
        menu.statsTotalGames = text(menu.statsMenu, "total-games");
        menu.statsTotalCoins = text(menu.statsMenu, "total-coins");
        buttons(menu.statsMenu, "exit-stats");
        menu.runnerMenu = panel("runnerMenu");
        buttons(menu.runnerMenu, "runner-back");
        menu.runnerMenuSub = panel("runnerMenuSub");
        // These runner-menu controls are plain children too, so Host can click them by name while
        // their panel is active.
        menu.runnerLeft = child(menu.runnerMenuSub, "runner-left");
        menu.runnerRight = child(menu.runnerMenuSub, "runner-right");
        menu.runnerPrice = text(menu.runnerMenuSub, "price");
        menu.runnerOk = child(menu.runnerMenuSub, "runner-ok");
        menu.runnerBuy = child(menu.runnerMenuSub, "runner-buy");
    }

    public static void buildRun() {
        panels.Clear();
        GameObject camera = buildCamera(new Vector3(6, 3, -26));
        TempleMap map = camera.AddComponent<TempleMap>();
        // Every prefab is a distinct placeholder, since the map tells its pieces apart by reference.
        foreach (FieldInfo field in typeof(TempleMap).GetFields()) {
            if (field.FieldType == typeof(GameObject)) {
                field.SetValue(map, new GameObject(field.Name, true));
            }
        }
        camera.AddComponent<CameraController>();
        new GameObject("Light").AddComponent<LightController>();

        // The model is placed at z -26 under the runner, so the runner stands there; it reaches z
        // 7.5 well after the 1.5 s swing-in.
        GameObject runner = new GameObject("Runner") { tag = Constants.Runner_tag };
        runner.transform.position = new Vector3(0, 0, -26);
        // Components run Start and Update in the order they were added, so each frame
        // RunnerController updates before PowerupController and InputController.
        RunnerController runnerController = runner.AddComponent<RunnerController>();
        PowerupController powerupController = runner.AddComponent<PowerupController>();
        runner.AddComponent<InputController>();
        runner.AddComponent<ForceField3Y3>().effect = new Material();
        // Sixteen models in the Run state, one per index, like the menu's runners.
        runnerController.runners = new GameObject[16];
        for (int i = 0; i < 16; i++) {
            runnerController.runners[i] = model("runner" + i, "Run", true);
        }
        runnerController.monster = model("monster", "Locomotion", false);
        // The monster starts 4 units behind the runner's z of -26.
        runnerController.monster.transform.position = new Vector3(0, 0, -30);
        powerupController.magnet = new GameObject("magnet");
        powerupController.invincible = new GameObject("shield");
        // Bare objects carrying only a name and a tag, plus a particle system on the magnet one.
        new GameObject("Target") { tag = "target" };
        new GameObject("Magnet Particle") { tag = "particle" }.AddComponent<ParticleSystem>();
        new GameObject("Start Blocks") { tag = "start" };

        // Host.click finds this handler by the inGameUI tag when no MainMenu is on the camera.
        InGameUI ui = new GameObject("InGameUI") { tag = "inGameUI" }.AddComponent<InGameUI>();
        ui.inGame = panel("inGame");
        ui.coinText = text(ui.inGame, "coins");
        ui.meterText = text(ui.inGame, "meters");
        buttons(ui.inGame, "Pause");
        ui.pauseMenu = panel("pauseMenu");
        // Restart and Back appear in two panels, and click passes the name alone, so either
        // panel's copy leads to the same call.
        buttons(ui.pauseMenu, "Resume", "Restart", "Back");
        ui.overMenu = panel("overMenu");
        ui.overMeterText = text(ui.overMenu, "meters");
        ui.overCoinText = text(ui.overMenu, "coins");
        buttons(ui.overMenu, "Restart", "Back");
        ui.resumeCountdown = panel("resumeCountdown");
        ui.countdownText = text(ui.resumeCountdown, "countdown");
    }

    /// <summary>
    /// The camera tagged MainCamera; its SoundController comes first, since its Start makes the
    /// sources that the other scripts' Starts play. Each clip is named after its field.
    /// </summary>
    private static GameObject buildCamera(Vector3 position) {
        // Camera.main looks for an active object with this tag and a Camera, so both the tag and
        // the Camera component are required.
        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = position;
        camera.AddComponent<Camera>();
        SoundController sound = camera.AddComponent<SoundController>();
        foreach (FieldInfo field in typeof(SoundController).GetFields()) {
            if (field.FieldType == typeof(AudioClip)) {
                // These clip names are what show lists on its sound line.
                field.SetValue(sound, new AudioClip(field.Name));
            }
        }
        return camera;
    }

    private static GameObject model(string name, string state, bool prefab) {
        GameObject model = new GameObject(name, prefab);
        // The Animator reports this state name from GetCurrentAnimatorStateInfo.
        model.AddComponent<Animator>().state = state;
        return model;
    }

    private static GameObject panel(string name) {
        GameObject panel = new GameObject(name);
        panels.Add(panel);
        return panel;
    }

    private static GameObject child(GameObject panel, string name) {
        GameObject child = new GameObject(name);
        // Parenting makes the object one of the panel's transform children, which is how show and
        // click enumerate it and how destroy removes it with the panel.
        child.transform.parent = panel.transform;
        return child;
    }

    private static Text text(GameObject panel, string name) {
        return child(panel, name).AddComponent<Text>();
    }

    /// <summary>
    /// The panel's buttons, each a child named after the string that it sends to onButtonClick.
    /// </summary>
    private static void buttons(GameObject panel, params string[] names) {
        foreach (string name in names) {
            child(panel, name);
        }
    }
}
