/*
 * Keeps one persistent sound manager that plays music and sound effects and cycles a three-level
 * mute setting. Awake keeps a single instance, finds the three status icons by name and restores
 * the saved level from PlayerPrefs. soundToggle steps the level down and wraps it, and mute
 * applies the volumes and icons and saves the level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
	private void Awake()
	{
		if (SoundManager.instance == null)
		{
			SoundManager.instance = this;
		}
		else
		{
			// A duplicate manager, such as one in a reloaded scene, destroys itself and returns
			// before touching icons or settings.
			if (SoundManager.instance != this)
			{
				Destroy(this.gameObject);
				return;
			}
		}
		DontDestroyOnLoad(this.gameObject);
		this.soundOnIcon = GameObject.Find("soundOnIcon").GetComponent<Image>();
		this.musicOffIcon = GameObject.Find("musicOffIcon").GetComponent<Image>();
		this.soundOffIcon = GameObject.Find("soundOffIcon").GetComponent<Image>();
		this.musicOffIcon.enabled = false;
		this.soundOffIcon.enabled = false;
		// Captures the inspector volume before mute can zero it, so that level 2 can restore it.
		this.musicFullVolume = this.musicSource.volume;
		if (PlayerPrefs.HasKey("muteSound"))
		{
			this.muteStep = PlayerPrefs.GetInt("muteSound");
		}
		this.mute(this.muteStep);
	}

	public void soundToggle()
	{
		// The level cycles 2, 1, 0, then wraps back to 2.
		this.muteStep--;
		if (this.muteStep < 0)
		{
			this.muteStep = 2;
		}
		this.mute(this.muteStep);
	}

	/// <summary>
	/// Level 0 silences everything, 1 silences only music, and 2 plays everything; a value above 2
	/// plays everything but shows no icon.
	/// </summary>
	private void mute(int step)
	{
		if (step < 2)
		{
			this.musicSource.volume = 0f;
		}
		else
		{
			this.musicSource.volume = this.musicFullVolume;
		}
		this.efxSource.volume = (step < 1) ? 0 : 1;
		this.efxSingleSource.volume = (step < 1) ? 0 : 1;
		this.soundOffIcon.enabled = (step == 0);
		this.musicOffIcon.enabled = (step == 1);
		this.soundOnIcon.enabled = (step == 2);
		PlayerPrefs.SetInt("muteSound", step);
		PlayerPrefs.Save();
	}

	public void PlayMusic(AudioClip clip)
	{
		// Does not restart when the requested clip is already assigned, even if it was stopped.
		if (clip != this.musicSource.clip)
		{
			this.musicSource.clip = clip;
			this.musicSource.Play();
		}
	}

	public void StopMusic()
	{
		this.musicSource.Stop();
	}

	public void StopSfx()
	{
		this.efxSource.Stop();
		this.efxSingleSource.Stop();
	}

	public void PlaySingle(AudioClip clip)
	{
		this.efxSingleSource.clip = clip;
		this.efxSingleSource.Play();
	}

	public void RandomizeSfx(params AudioClip[] clips)
	{
		// The integer Range excludes its maximum, so the index stays inside clips; an empty array
		// makes the indexing throw.
		int clipIndex = UnityEngine.Random.Range(0, clips.Length);
		// The float Range includes both ends, so pitch falls between 0.95 and 1.05 by default.
		float pitch = UnityEngine.Random.Range(this.lowPitchRange, this.highPitchRange);
		this.efxSource.pitch = pitch;
		this.efxSource.clip = clips[clipIndex];
		this.efxSource.Play();
	}

	public AudioSource efxSource;

	public AudioSource efxSingleSource;

	public AudioSource musicSource;

	public static SoundManager instance;

	private float musicFullVolume;

	private Image soundOnIcon;

	private Image musicOffIcon;

	private Image soundOffIcon;

	public float lowPitchRange = 0.95f;

	public float highPitchRange = 1.05f;

	/// <summary>
	/// Defaults to 2, all sound on, when no saved preference exists.
	/// </summary>
	private int muteStep = 2;
}
