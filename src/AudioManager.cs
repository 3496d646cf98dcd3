/*
 * Plays music, one looping ambience layer and pooled positional sound effects, and keeps four user
 * volume levels. Awake must run first: it loads the saved levels, takes the first two AudioSource
 * components as the music and ambience channels, builds the effect pool and indexes each clip list
 * by clip name. PlaySound moves a pooled source from freeChannels to channels, and Update moves it
 * back once it stops, unless PauseSoundsAndAmbience holds it. Music and ambience changes run as
 * coroutines that fade the current clip out and the next one in, with at most one running per
 * channel.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Appended to SystemManager.GetApplicationRootPath(), so the leading slash is needed; saving
    /// and loading both use it.
    /// </summary>
    const string SAVE_FILE = "/Audio.conf";
    public AudioMixer audioMixer;
    public AudioMixerGroup audioMixerSFX;
    public AudioMixerGroup audioMixerSteps;

    public GameObject audioPlayer;

    public List<AudioClip> music;
    public List<AudioClip> fx;
    public List<AudioClip> ambience;

    AudioSource musicChannel;
    AudioSource ambienceChannel;
    /// <summary>
    /// Built in Awake from the public lists and keyed by clip name; two clips with the same name in
    /// one list make Add throw there.
    /// </summary>
    Dictionary<string, AudioClip> dicMusic;
    Dictionary<string, AudioClip> dicFx;
    Dictionary<string, AudioClip> dicAmbience;

    /// <summary>
    /// Each pooled source is in exactly one of these: channels while in use, freeChannels while
    /// idle.
    /// </summary>
    List<AudioSource> channels;
    List<AudioSource> freeChannels;
    /// <summary>
    /// Snapshot of channels taken on pause; Update skips these so paused sources are not reclaimed.
    /// </summary>
    List<AudioSource> pausedChannels = new List<AudioSource>();

    public static AudioManager Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Sources owned elsewhere that are paused and resumed with the ambience; Awake recreates the
    /// list empty.
    /// </summary>
    public static List<AudioSource> externalAmbience;

    /// <summary>
    /// Read only in Awake; when every source is busy, PlaySound drops the request without logging.
    /// </summary>
    public int totalChannels = 50;
    /// <summary>
    /// Linear levels, turned into mixer decibels by SetVolumes and written by SaveConfiguration in
    /// this field order.
    /// </summary>
    public float masterVolume = 1;
    public float musicVolume = 1;
    public float fxVolume = 1;
    public float ambienceVolume = 1;

    System.Random rand;

    void Awake()
    {
        Instance = this;

        externalAmbience = new List<AudioSource>();
        rand = new System.Random();

        // Load previous configuration if exists
        LoadConfiguration();

        // Create the channels for sound playing
        AudioSource[] sources = GetComponents<AudioSource>();
        // The object needs at least two AudioSource components: the first becomes the music
        // channel, the second the ambience channel.
        musicChannel = sources[0];
        musicChannel.enabled = true;
        musicChannel.clip = null;

        ambienceChannel = sources[1];

        // Applies the loaded levels before any sound starts.
        SetVolumes();

        channels = new List<AudioSource>();
        freeChannels = new List<AudioSource>();
        for (int i = 0; i < totalChannels; ++i)
        {
            // Each pooled player must carry an AudioSource; it is parented here and left inactive
            // until PlaySound takes it.
            GameObject go = Instantiate(audioPlayer);
            go.transform.SetParent(this.transform);
            freeChannels.Add(go.GetComponent<AudioSource>());
            go.SetActive(false);
        }

        dicMusic = new Dictionary<string, AudioClip>();
        dicFx = new Dictionary<string, AudioClip>();
        dicAmbience = new Dictionary<string, AudioClip>();
        foreach (AudioClip c in music)
        {
            dicMusic.Add(c.name, c);
        }
        foreach (AudioClip c in fx)
        {
            dicFx.Add(c.name, c);
        }
        foreach (AudioClip c in ambience)
        {
            dicAmbience.Add(c.name, c);
        }
    }

    private void Start()
    {
        SetVolumes();
    }

    // Update is called once per frame
    void Update()
    {
        // make the channels available as they are finished
        for (int i = 0; i < channels.Count; ++i)
        {
            AudioSource ac = channels[i];
            // if the audio-channel is not playing...
            if (!ac.isPlaying && !pausedChannels.Contains(ac))
            {
                // A paused source also reports not playing, so the ones PauseSoundsAndAmbience
                // paused stay out of the pool until it resumes them.
                ac.gameObject.SetActive(false);
                freeChannels.Add(ac);
                // RemoveAt shifts the next source into index i, so --i keeps it from being
                // skipped.
                channels.RemoveAt(i);
                --i;
            }
        }
    }

    public void PauseSoundsAndAmbience(bool isPaused)
    {
        // Resuming replaces the snapshot with an empty list so Update can reclaim sources again;
        // sounds started while paused are not in the snapshot.
        pausedChannels = isPaused ? new List<AudioSource>(channels) : new List<AudioSource>();
        if (isPaused)
        {
            // The music channel is left playing; only ambience, pooled effects and external
            // sources pause.
            ambienceChannel.Pause();
            foreach (AudioSource ac in channels)
                ac.Pause();

            foreach (AudioSource ac in externalAmbience)
                ac.Pause();
        }

        else
        {
            ambienceChannel.UnPause();
            foreach (AudioSource ac in channels)
                ac.UnPause();

            foreach (AudioSource ac in externalAmbience)
                ac.UnPause();
        }
    }

    public void PlaySound(string clipName, Vector3 position, float volume = 1, float pitch = 1)
    {
        // With an empty pool the call does nothing.
        if (freeChannels.Count > 0)
        {
            // check we have this clip
            if (dicFx.ContainsKey(clipName))
            {
                AudioClip clip = dicFx[clipName];
                AudioSource source = freeChannels[0];
                source.gameObject.SetActive(true);

                // add here different audio mixer for sfx, steps...
                if (clipName.Contains("Step"))
                {
                    // Chosen when the clip name contains "Step", case-sensitively: "FootStep01"
                    // goes here, "footstep" goes to the SFX group.
                    source.outputAudioMixerGroup = audioMixerSteps;
                }
                else
                {
                    source.outputAudioMixerGroup = audioMixerSFX;
                }

                source.transform.position = position;
                source.clip = clip;
                source.volume = volume;
                source.pitch = pitch;
                source.Play();
                // change audio channel...
                freeChannels.RemoveAt(0);
                // add the source to the list of playing sources
                channels.Add(source);
            }
            else
            {
                Debug.LogError("No FX found with the name: " + clipName);
            }
        }
    }

    public void PlayRandomizedSound(string clipName, Vector3 position, float volume = 1, float pitch = 1, float volumeVar = 0.2f, float pitchVar = 0.2f)
    {
        // rand.Next(-1000, 1000) yields -1000 to 999, so each offset lies in [-var, var): with
        // volume 1 and volumeVar 0.2 the result is between 0.8 and just under 1.2.
        PlaySound(clipName, position, volume + (rand.Next(-1000, 1000) * 0.001f * volumeVar), pitch + (rand.Next(-1000, 1000) * 0.001f * pitchVar));
    }

    public void PlayMusic(string musicClipName)
    {
        if (dicMusic.ContainsKey(musicClipName))
        {
            AudioClip clip = dicMusic[musicClipName];
            // Stops any running fade so it cannot overwrite this clip or volume; this overload
            // starts the music at once, at full channel volume, without fading.
            if (musicPlay != null)
                StopCoroutine(musicPlay);
            musicChannel.clip = clip;
            musicChannel.volume = 1;
            musicChannel.Play();
        }
        else
        {
            Debug.LogError("No music found with the name: " + musicClipName);
        }
    }

    Coroutine musicPlay = null;
    public void PlayMusicByName(string musicClipName, float volume = 1, float fadeIn = 1, float fadeOut = 0.25f)
    {
        // An empty name fades the current music out and stops the channel.
        if (string.IsNullOrEmpty(musicClipName))
        {
            PlayMusic(null, volume, fadeIn, fadeOut);
            return;
        }
        if (dicMusic.ContainsKey(musicClipName))
            PlayMusic(dicMusic[musicClipName], volume, fadeIn, fadeOut);
        else
        {
            Debug.LogError("No music found with the name: " + musicClipName);
        }
    }
    public void PlayMusic(AudioClip musicClip, float volume = 1, float fadeIn = 1, float fadeOut = 0.25f)
    {
        // A new call cuts the previous fade wherever it is, so only one drives the music channel.
        if (musicPlay != null)
            StopCoroutine(musicPlay);
        musicPlay = StartCoroutine(PlayMusicWithFade(musicClip, volume, fadeIn, fadeOut));
    }

    IEnumerator PlayMusicWithFade(AudioClip musicClip, float volume, float fadeIn, float fadeOut)
    {
        // The fade-out starts at the channel's current volume.
        float fade = fadeOut;
        float fadeFrom = musicChannel.volume;
        // Remove current song
        if (musicChannel.clip != musicClip)
            if (musicChannel.clip != null)
            {
                // Fade-Out the current song
                while (fadeOut > 0)
                {
                    // Unscaled time keeps fades moving while Time.timeScale is 0. Example: with
                    // fadeFrom 0.8 and fadeOut 0.25, after 0.1 s the volume is 0.8 × 0.15 / 0.25 =
                    // 0.48.
                    fadeOut -= Time.unscaledDeltaTime;
                    musicChannel.volume = (fadeFrom * fadeOut / fade);
                    yield return null;
                }
            }

        // Put next song
        if (musicClip != null)
        {
            // Passing the clip that is already playing skips the fade-out but still restarts it
            // from the beginning here.
            musicChannel.volume = 0;
            musicChannel.clip = musicClip;
            musicChannel.Play();
        }
        else
        {
            // A null clip leaves the channel stopped with its volume back at 1, so a later
            // PlayMusic(string) is audible.
            musicChannel.volume = 1;
            musicChannel.Stop();
            musicPlay = null;
            yield break;
        }

        // Fade-In the next song
        fade = fadeIn;
        // Shortens the fade-in by the share of volume already reached; the volume was just set to
        // 0, so the full fadeIn time remains.
        fadeIn -= (fadeIn * musicChannel.volume);
        while (fadeIn > 0)
        {
            fadeIn -= Time.unscaledDeltaTime;
            // Linear ramp: with fadeIn 1 and volume 0.7, after 0.5 s the channel is at 0.35.
            musicChannel.volume = volume * (1 - (fadeIn / fade));
            yield return null;
        }
        // Sets the exact target, since the last step can push fadeIn below zero.
        musicChannel.volume = volume;
        musicPlay = null;
    }

    public void PlayAmbience(string clipName)
    {
        // A fade or temporal ambience still running would go on changing or stop the new one.
        if (ambiencePlay != null)
            StopCoroutine(ambiencePlay);
        // An empty name stops the ambience at once, with no fade.
        if (string.IsNullOrEmpty(clipName))
        {
            ambienceChannel.Stop();
            return;
        }
        if (dicAmbience.ContainsKey(clipName))
        {
            AudioClip clip = dicAmbience[clipName];
            ambienceChannel.clip = clip;
            // Plays at whatever volume the channel was left with.
            ambienceChannel.Play();
        }
        else
        {
            Debug.LogError("No ambience found with the name: " + clipName);
        }
    }

    Coroutine ambiencePlay = null;

    public void PlayAmbienceByName(string clipName, float volume = 1, float fadeIn = 1, float fadeOut = 0.25f)
    {
        if (string.IsNullOrEmpty(clipName))
        {
            PlayAmbience(null, volume, fadeIn, fadeOut);
            return;
        }
        if (dicAmbience.ContainsKey(clipName))
            PlayAmbience(dicAmbience[clipName], volume, fadeIn, fadeOut);
        else
        {
            Debug.LogError("No ambience found with the name: " + clipName);
        }
    }

    public void PlayAmbience(AudioClip musicClip, float volume = 1, float fadeIn = 1, float fadeOut = 0.25f)
    {
        if (ambiencePlay != null)
            StopCoroutine(ambiencePlay);
        ambiencePlay = StartCoroutine(PlayAmbienceWithFade(musicClip, volume, fadeIn, fadeOut));
    }

    /// <summary>
    /// Same path as the music fade, except that a clip equal to the current one keeps playing and
    /// is only faded in from its present volume.
    /// </summary>
    IEnumerator PlayAmbienceWithFade(AudioClip ambienceClip, float volume, float fadeIn, float fadeOut)
    {
        float fade = fadeOut;
        float fadeFrom = ambienceChannel.volume;
        // Remove current song
        if (ambienceChannel.clip != ambienceClip)
        {
            if (ambienceChannel.clip != null)
            {
                // Fade-Out the current song
                while (fadeOut > 0)
                {
                    fadeOut -= Time.unscaledDeltaTime;
                    ambienceChannel.volume = (fadeFrom * fadeOut / fade);
                    yield return null;
                }
            }

            // Put next song
            if (ambienceClip != null)
            {
                ambienceChannel.volume = 0;
                ambienceChannel.clip = ambienceClip;
                ambienceChannel.Play();
            }
            else
            {
                ambienceChannel.volume = 1;
                ambienceChannel.Stop();
                ambiencePlay = null;
                yield break;
            }
        }

        // Fade-In the next song
        fade = fadeIn;
        // Example: the same clip already at volume 0.6 with fadeIn 1 leaves 0.4 s, and the ramp
        // resumes at 1 × (1 − 0.4 / 1) = 0.6 toward a target of 1, so there is no jump.
        fadeIn -= (fadeIn * ambienceChannel.volume);
        while (fadeIn > 0)
        {
            fadeIn -= Time.unscaledDeltaTime;
            ambienceChannel.volume = volume * (1 - (fadeIn / fade));
            yield return null;
        }
        ambienceChannel.volume = volume;
        ambiencePlay = null;
    }

    public void PlayTemporalAmbience(string clipName, float duration, float fadeTime = 0.5f)
    {
        // The clip starts here at the channel's current volume; the coroutine below then drives
        // its volume up from 0.
        PlayAmbience(clipName);
        // Held as the running ambience fade, so the next ambience started stops it.
        ambiencePlay = StartCoroutine(TemporalAmbience(duration, fadeTime));
    }

    /// <summary>
    /// Fades from 0 to 1 over fadeTime, holds for duration, then fades to 0 and stops, taking about
    /// duration + 2 × fadeTime seconds. It uses scaled Time.deltaTime, so unlike the other fades it
    /// halts while Time.timeScale is 0.
    /// </summary>
    IEnumerator TemporalAmbience(float duration, float fadeTime = 0.5f)
    {
        float orgFadeTime = fadeTime;

        // Fade-in for the temporal ambience
        while (fadeTime > 0)
        {
            fadeTime -= Time.deltaTime;
            ambienceChannel.volume = 1 - (fadeTime / orgFadeTime);
            yield return null;
        }

        // Stop the playing time
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            yield return null;
        }
        fadeTime = orgFadeTime;

        // Fade-out the temporal ambience
        while (fadeTime > 0)
        {
            fadeTime -= Time.deltaTime;
            ambienceChannel.volume = fadeTime / orgFadeTime;
            yield return null;
        }
        ambienceChannel.Stop();
    }

    /// <summary>
    /// Restores all four levels to 1, applies them and overwrites the saved file.
    /// </summary>
    public void ResetConfiguration()
    {
        masterVolume = 1;
        musicVolume = 1;
        fxVolume = 1;
        ambienceVolume = 1;
        SetVolumes();
        // save to store
        SaveConfiguration();
    }

    public void SaveConfiguration()
    {
        string filePath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        // FileMode.Create truncates any existing file, so it ends up holding only the four floats
        // written below.
        using (Stream stream = new FileStream(filePath, FileMode.Create))
        {
            try
            {
                // Serialize the scene and save to a file
                using (BinaryWriter bw = new BinaryWriter(stream))
                {
                    // Order must match LoadConfiguration: master, music, fx, ambience, four bytes
                    // each.
                    bw.Write(masterVolume);
                    bw.Write(musicVolume);
                    bw.Write(fxVolume);
                    bw.Write(ambienceVolume);
                }
                stream.Close();
            }
            catch (System.Exception e)
            {
                // Failures are only logged; the caller is not told.
                Debug.Log(e.Message);
                stream.Close();
            }
        }
    }

    public void LoadConfiguration()
    {
        string filePath = SystemManager.GetApplicationRootPath() + SAVE_FILE;
        // Without a saved file the inspector values stay in place.
        if (File.Exists(filePath))
        {
            using (Stream stream = new FileStream(filePath, FileMode.Open))
            {
                try
                {
                    using (BinaryReader br = new BinaryReader(stream))
                    {
                        // A short file throws partway through; fields read before the error keep
                        // their new values and the rest keep their old ones.
                        masterVolume = br.ReadSingle();
                        musicVolume = br.ReadSingle();
                        fxVolume = br.ReadSingle();
                        ambienceVolume = br.ReadSingle();
                    }
                    stream.Close();
                }
                catch (System.Exception e)
                {
                    Debug.Log(e.Message);
                    stream.Close();
                }
            }
        }
    }

    public void SetVolumes()
    {
        // Converts a linear 0–1 slider to decibels for the mixer; 0.5 gives about -6, and the
        // 0.001 floor caps silence at -60 instead of negative infinity.
        audioMixer.SetFloat("MasterVol", Mathf.Log(Mathf.Max(masterVolume, 0.001f), 10) * 20);
        // The mixer must expose parameters with these four names for the levels to take effect.
        audioMixer.SetFloat("MusicVol", Mathf.Log(Mathf.Max(musicVolume, 0.001f), 10) * 20);
        audioMixer.SetFloat("AmbienceVol", Mathf.Log(Mathf.Max(ambienceVolume, 0.001f), 10) * 20);
        audioMixer.SetFloat("SfxVol", Mathf.Log(Mathf.Max(fxVolume, 0.001f), 10) * 20);
    }
}
