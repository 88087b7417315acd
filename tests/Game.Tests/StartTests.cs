/*
 * Walks a fresh Main scene through the intro, the menu and the Play click into the opening of a
 * run, timing each stage in frames. Prefs passed to Session.start seed saved values such as coins
 * and the runner choice. Results are read from the screen text, static counters, tags and camera
 * position.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests {
    [Fact]
    public void introFliesInThenOpensTheMenuWithTheSavedCoinsAndMusic() {
        Session.start("coinCount=5000");
        Host.frames(60);
        Assert.DoesNotContain("[mainMenu]", Host.show());
        // The camera must be within 0.05 of the menu pose when the menu appears and more than 0.5
        // from it 60 frames later, so it keeps moving after the menu opens.
        Session.until(() => Session.menu.mainMenu.activeSelf, 120);
        Assert.True(Vector3.Distance(Camera.main.transform.position, new Vector3(0, 4, -2)) < 0.05f);

        Host.frames(60);
        string screen = Host.show();
        Assert.Contains("[mainMenu]\n  coins: 5000\n", screen);
        Assert.Contains("sound: mainBg, howel\n", screen);
        Assert.True(Vector3.Distance(Camera.main.transform.position, new Vector3(0, 4, -2)) > 0.5f);
        foreach (GameObject monster in GameObject.FindGameObjectsWithTag("monster")) {
            Assert.Equal(5, monster.GetComponent<Animator>().GetInteger("Action"));
        }
    }

    [Fact]
    public void playResetsTheCountersAndLoadsTheRunScene() {
        Session.start();
        Host.frames(150);
        // Nonzero values are planted in the static counters so the asserts below show that Play
        // resets them, with lastTurnBlockIndex going to -1 rather than 0.
        Block.currentIndex = 40;
        CoinController.coinTotal = 12;
        RunnerController.lastTurnBlockIndex = 7;
        Host.click("Play");
        Assert.Equal("Run", SceneManager.current);
        Assert.Equal(0, Block.currentIndex);
        Assert.Equal(0, CoinController.coinTotal);
        Assert.Equal(-1, RunnerController.lastTurnBlockIndex);
    }

    [Fact]
    public void theRunBeginsOnBlock0WithTheSelectedRunnerAndTheHud() {
        Session.start("runnerIndex=3");
        Host.frames(150);
        Host.click("Play");
        Host.frames(60);
        // Sixty frames after Play the game still waits in ready with the start marker present, and
        // runnerIndex 3 appears as the child runner3 under the runner object.
        Assert.Contains(Engine.sceneObjects, o => o.name == "runner3" && o.transform.parent == Session.runnerObject.transform);
        Assert.Equal(GameStatus.ready, Session.runner.gameStatus);
        Assert.NotNull(GameObject.FindGameObjectWithTag("start"));

        Session.until(() => Session.runner.gameStatus == GameStatus.running, 200);
        Assert.Equal(0, Session.runner.runnerBlock.index);
        Assert.Null(GameObject.FindGameObjectWithTag("start"));
        Assert.False(Session.runner.monster.activeSelf);
        Assert.Contains("[inGame]", Host.show());
        Assert.True(Session.runnerObject.transform.position.z >= 7.5f);
        Assert.True(Camera.main.transform.position.z < Session.runnerObject.transform.position.z - 3f, "" + Camera.main.transform.position);
        Assert.True(Vector3.Distance(Camera.main.transform.position, Engine.sceneObjects.First(o => o.name == "Light").transform.position) < 0.5f);
    }
}
