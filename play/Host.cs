/*
 * Turns text command lines into simulated input and frame steps for the game, and reports what is
 * on screen. execute splits a line into words and dispatches on the first word. Input commands set
 * the engine's Input state and then advance Engine frames; click forwards a button name to the
 * scene's handler once that button is visible; show reads panels, sounds and runner state. start
 * registers the scene builders and loads Main before any command runs.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Takes the typed commands: frames, key, swipe, tilt, click and show.
/// </summary>
public static class Host {
    public static void start() {
        Scenes.register();
        SceneManager.LoadScene(Constants.Scene_Main);
    }

    /// <summary>
    /// Each frame adds 1/60 s to Time.time, and a count of zero or less runs no frame.
    /// </summary>
    public static void frames(int count) {
        for (int i = 0; i < count; i++) {
            Engine.frame();
        }
    }

    /// <summary>
    /// Runs one command line and returns what it prints.
    /// </summary>
    public static string execute(string line) {
        // A null separator splits on any whitespace, and empty entries are dropped, so a blank
        // line yields no words.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) {
            return "";
        }
        switch (words[0]) {
            case "frames" when words.Length == 2 && int.TryParse(words[1], out int frameCount):
                frames(frameCount);
                return "";
            // Enum.TryParse also accepts numeric text such as 9, which IsDefined then rejects; the
            // count defaults to 1.
            case "key" when words.Length <= 3 && Enum.TryParse(words[1], out KeyCode key) && Enum.IsDefined(key)
                    && int.TryParse(words.Length > 2 ? words[2] : "1", out int count):
                Input.hold(key, count);
                // hold sets the key's counter to count and the end of each frame lowers it. For
                // key Z 3, GetKey is true in three frames and GetKeyDown only in the first.
                frames(count);
                return "";
            case "swipe" when words.Length == 3 && number(words[1], out float dx) && number(words[2], out float dy):
                Input.swipe(new Vector2(dx, dy));
                // swipe queues Began, Moved and Ended touches, and the end of each frame drops
                // one, so three frames play the whole gesture.
                frames(3);
                return "";
            case "tilt" when words.Length == 2 && number(words[1], out float x):
                // No frame runs here, and the value stays until the next tilt.
                Input.acceleration = new Vector3(x, 0, 0);
                return "";
            case "click" when words.Length == 2:
                return click(words[1]);
            case "show":
                return show();
        }
        return "commands: frames N | key NAME [N] | swipe DX DY | tilt X | click NAME | show\n";
    }

    /// <summary>
    /// Presses the UI button that sends name to its onButtonClick, only while it shows: an active
    /// child of an open panel, or the sound toggle of that name while it is active.
    /// </summary>
    public static string click(string name) {
        SoundController sound = Camera.main.GetComponent<SoundController>();
        // activeInHierarchy rules out children of inactive panels, and the null test skips toggles
        // that were never assigned.
        bool shows = Scenes.panels.SelectMany(p => p.transform.Cast<Transform>()).Select(c => c.gameObject)
            .Concat(new[] { sound.soundOn, sound.soundOff }).Any(b => b != null && b.name == name && b.activeInHierarchy);
        if (!shows) {
            return "no button " + name + " shows\n";
        }
        if (name == "Sound-on" || name == "Sound-off") {
            sound.onButtonClick(name);
        } else if (Camera.main.GetComponent<MainMenu>() != null) {
            Camera.main.GetComponent<MainMenu>().onButtonClick(name);
        } else {
            GameObject.FindGameObjectWithTag("inGameUI").GetComponent<InGameUI>().onButtonClick(name);
        }
        return "";
    }

    public static string show() {
        StringBuilder screen = new StringBuilder("scene " + SceneManager.current + "\n");
        foreach (GameObject panel in Scenes.panels.Where(p => p.activeInHierarchy)) {
            screen.Append("[" + panel.name + "]\n");
            foreach (Transform child in panel.transform) {
                Text text = child.GetComponent<Text>();
                if (child.gameObject.activeSelf) {
                    screen.Append("  " + child.gameObject.name + (text != null ? ": " + text.text : "") + "\n");
                }
            }
        }
        SoundController sound = Camera.main.GetComponent<SoundController>();
        if (sound.soundOn != null) {
            screen.Append("toggle: " + (sound.soundOn.activeSelf ? sound.soundOn.name : sound.soundOff.name) + "\n");
        }
        string[] playing = Camera.main.gameObject.GetComponents<AudioSource>().Where(s => s.isPlaying).Select(s => s.clip.name).ToArray();
        screen.Append("sound: " + (playing.Length > 0 ? string.Join(", ", playing) : "none") + "\n");
        GameObject runner = GameObject.FindGameObjectWithTag(Constants.Runner_tag);
        if (runner != null) {
            RunnerController r = runner.GetComponent<RunnerController>();
            PowerupController p = runner.GetComponent<PowerupController>();
            Block block = r.runnerBlock;
            // Invariant culture keeps a decimal point, and {4:0.0} rounds the run length to one
            // place, so 12.36 prints as 12.4.
            screen.Append(string.Format(CultureInfo.InvariantCulture,
                "runner: game {0}, runner {1}, heading {2}, position {3}, run {4:0.0} m, block {5}, coins {6}, magnet {7}, shield {8}\n",
                r.gameStatus, r.runnerStatus, r.runnerDirection, runner.transform.position, r.runnerMapLength,
                block == null ? "none" : block.index + " " + block.type + " " + block.material, r.coinCount,
                p.isMagnetOn ? "on" : "off", p.isInvincibleOn ? "on" : "off"));
        }
        return screen.ToString();
    }

    private static bool number(string word, out float value) {
        // Invariant culture reads 0.5 with a point in any locale, and Float allows a sign and an
        // exponent.
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }
}
