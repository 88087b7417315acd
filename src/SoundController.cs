/*
 * Plays the game's audio: three looping or one-shot AudioSources built in Start for the menu
 * track, the running track and the howl, plus one-shot clips played at a point. Every play path
 * checks soundEnabled. That flag is loaded from PlayerPrefs, toggled by the on/off buttons, and
 * saved back by showAndSave, which also starts or stops the background tracks and swaps which
 * button is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundController : MonoBehaviour
{
	public AudioClip mainBg, runningBg, jump, jumpGirl, jumpEnd, fall, fallGirl, hit, hitGirl, eatCoin, turn, howel, stumble, stumbleGirl, success, fail, button, storeOpen;

	private AudioSource mainBgSource, runningBgSource, howelSource;
	public GameObject soundOn, soundOff;

	public bool soundEnabled;

	private void Start ()
	{
		// Sources are added at runtime, so the play methods need Start to have run first.
		mainBgSource = gameObject.AddComponent<AudioSource> ();
		mainBgSource.clip = mainBg;
		mainBgSource.volume = 0.4f;
		mainBgSource.loop = true;
	
		runningBgSource = gameObject.AddComponent<AudioSource> ();
		runningBgSource.clip = runningBg;
		runningBgSource.volume = 0.4f;
		runningBgSource.loop = true;

		howelSource = gameObject.AddComponent<AudioSource>();
		howelSource.clip = howel;
		howelSource.volume = 0.8f;
		howelSource.loop = false;

		// The flag is stored as a string; when no value is saved yet it defaults to
		// Constants.True, so sound starts enabled.
		soundEnabled = (PlayerPrefs.GetString (Constants.Key_soundEnabled, Constants.True) == Constants.True);

		if (soundOn != null)
		{
			showAndSave ();
		}
	}

	public void playMainBg ()
	{
		if (soundEnabled)
			mainBgSource.Play ();
	}

	public void playRunningBg ()
	{
		if (soundEnabled)
			runningBgSource.Play ();
	}

	public void stopRunningBg ()
	{
		// Stops regardless of soundEnabled, so the running track can be silenced after sound is
		// turned off.
		if (runningBgSource.isPlaying)
			runningBgSource.Stop ();
	}

	public void howl ()
	{
		// The isPlaying check keeps repeated calls from restarting the howl mid-clip.
		if (soundEnabled && !howelSource.isPlaying)
			howelSource.Play ();
	}
	
	public void play (AudioClip clip)
	{
		if (soundEnabled && clip != null)
			AudioSource.PlayClipAtPoint (clip, Camera.main.transform.position);
	}

	public void play (AudioClip clip, Vector3 pos)
	{
		if (soundEnabled && clip != null)
			AudioSource.PlayClipAtPoint (clip, pos);
	}

	public void playFall(Vector3 pos, int runnerIndex) {
		if (!soundEnabled) return;
		// Even runner indices get the default clip and odd ones the Girl variant; for example,
		// index 3 gives 3 % 2 = 1, so fallGirl plays.
		if (runnerIndex % 2 == 0) {
			AudioSource.PlayClipAtPoint(fall, pos);
		} else {
			AudioSource.PlayClipAtPoint(fallGirl, pos);
		}
	}

	public void playHit(Vector3 pos, int runnerIndex) {
		if (!soundEnabled) return;
		if (runnerIndex % 2 == 0) {
			AudioSource.PlayClipAtPoint(hit, pos);
		} else {
			AudioSource.PlayClipAtPoint(hitGirl, pos);
		}
	}

	public void playJump(Vector3 pos, int runnerIndex) {
		if (!soundEnabled) return;
		if (runnerIndex % 2 == 0) {
			AudioSource.PlayClipAtPoint(jump, pos);
		} else {
			AudioSource.PlayClipAtPoint(jumpGirl, pos);
		}
	}

	public void playStumble(Vector3 pos, int runnerIndex) {
		if (!soundEnabled) return;
		if (runnerIndex % 2 == 0) {
			AudioSource.PlayClipAtPoint(stumble, pos);
		} else {
			AudioSource.PlayClipAtPoint(stumbleGirl, pos);
		}
	}

	private void Update ()
	{

	}

	public void onButtonClick (string name)
	{
		// The name is the button currently shown: clicking "Sound-on" disables sound and
		// "Sound-off" enables it.
		switch (name) {
		case "Sound-on":
			this.soundEnabled = false;
			showAndSave ();
			break;
		
		case "Sound-off":
			this.soundEnabled = true;
			showAndSave ();
			break;
		}
	}

	private void showAndSave ()
	{
		if (soundEnabled) {
			
			if (!mainBgSource.isPlaying) {
				mainBgSource.Play ();
			}

			if (!runningBgSource.isPlaying && soundOn == null) {
				runningBgSource.Play ();
			}
	
			soundOn.SetActive (true);
			soundOff.SetActive (false);
		}
		else {
			if (mainBgSource.isPlaying)
				mainBgSource.Stop ();

			if (runningBgSource.isPlaying)
				runningBgSource.Stop ();
			
			soundOn.SetActive (false);
			soundOff.SetActive (true);
		}
		
		PlayerPrefs.SetString (Constants.Key_soundEnabled, !soundEnabled ? Constants.False : Constants.True);
		PlayerPrefs.Save ();
	}
}
