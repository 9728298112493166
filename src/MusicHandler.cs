/*
 * Keeps one audio manager alive across scene loads and plays music and sound effects on child
 * GameObjects that each carry their own AudioSource. Static entry points reach the instance
 * through the singleton set in Awake. A track change fades the current music source out with
 * LeanTween while a new source starts, either an intro clip followed by a looping clip or a single
 * looping clip. Sound effects can be throttled per name through lastPlayed timestamps, and each
 * effect object is destroyed once its clip ends.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class MusicHandler : MonoBehaviour
{
    #region Variables
    // Current and fading music sources
    private AudioSource audio;
    private AudioSource audioAux;

    // Available clips
    public List<AudioClip> soundtracks;
    public List<AudioClip> soundEffects;

    // Controll volume on the settings
    public float maxVolumeMusic = 0.5f;
    public float maxVolumeSound = 0.8f;

    // Prevent the same sounds from playing over and over again
    public Dictionary<string, float> lastPlayed = new Dictionary<string, float>();
    /// <summary>
    /// Static, so ChangeMusicTrack can skip a request for the track already set; "none" stops the
    /// music without starting another.
    /// </summary>
    private static string currentSong = "";

    // MusicHandlerSingleton
    private static MusicHandler singuelton;
    #endregion

    #region Singleton
    private void Awake()
    {
        // The first instance to wake survives scene loads, and later copies, such as those in a
        // reloaded scene, destroy their own GameObject.
        if (singuelton == null)
        {
            // If no singleton is found
            DontDestroyOnLoad(gameObject);
            singuelton = this;
            SetVolume(1f);
        }
        else if (singuelton != this)
        {
            // If a singleton exists and it's not this, destroy
            Destroy(gameObject);
        }
    }
    #endregion

    #region Audio Control
    /// <summary>
    /// Requests made before any instance wakes, or for the current track, are ignored; a
    /// non-positive volume means the default volume.
    /// </summary>
    public static void ChangeMusicTrack(string track, float volume = -1f)
    {
        if (singuelton != null && currentSong != track)
        {
            singuelton.ChangeTrack(track, volume);
        }
    }
    #endregion

    #region Music Functions
    /// <summary>
    /// Called without being awaited: the old source fades for 1 s, the new one starts after 0.5 s,
    /// and audioAux clears after another 0.5 s.
    /// </summary>
    public async void ChangeTrack(string track, float volume = -1f)
    {
        currentSong = track;

        // If previous track, do tween
        if (audio != null)
        {
            // Moving the playing source to audioAux lets SetVolumeAux fade it while the audio
            // field is replaced.
            audioAux = audio;
            LeanTween.value(gameObject, SetVolumeAux, audioAux.volume, 0, 1f).setEase(LeanTweenType.easeOutCirc);
            // Starting the new track halfway through the fade overlaps the two tracks.
            await Task.Delay(500);
        }

        // Create new track
        if (track != "none")
        {
            // Not awaited, so with an intro the audio field changes only once the intro has ended.
            CreateAudioMusicSource(track, volume);
        }

        // Destroy previous track; the fade targets audioAux until it ends, 1 s after it began
        if (audioAux != null) { Destroy(audioAux.gameObject, 1f); }
        await Task.Delay(500);
        // After this, SetVolumeAux does nothing until the next track change.
        audioAux = null;
    }

    public static void PlaySoundEffect(string track, bool alterFrecuency = false, float basePitchVolume = 1f, float minDelayTime = -1f)
    {
        if (singuelton == null) { return; }

        // If there's an extipulation of delay time, check if that sound has been played in less time than that
        if (minDelayTime > 0)
        {
            // Example with minDelayTime 0.1: plays at 5.00 s and 5.05 s give a gap of 0.05, so the
            // second is skipped.
            float currentTime = Time.realtimeSinceStartup;

            if (singuelton.lastPlayed.ContainsKey(track) && (currentTime - singuelton.lastPlayed[track]) < minDelayTime)
            { return; }

            // Only accepted plays update the timestamp, so rejected calls don't extend the wait.
            singuelton.lastPlayed[track] = Time.realtimeSinceStartup;
        }

        // Start sound effect
        CreateAudioEffectSource(track, alterFrecuency, basePitchVolume);
    }

    public static AudioSource CreateAudioEffectSource(string track, bool alterFrecuency = false, float basePitchVolume = 1f)
    {
        AudioClip targetSfx = singuelton.soundEffects.Find((AudioClip s) => { return s.name == track; });
        // Parenting under the persistent manager keeps the effect playing across a scene load.
        GameObject audioObject = new GameObject { transform = { parent = singuelton.gameObject.transform } };

        AudioSource audio = audioObject.AddComponent<AudioSource>();
        // With alterFrecuency and base 1, the pitch falls anywhere from 1.0 to 1.15.
        if (alterFrecuency) { audio.pitch = basePitchVolume + Random.Range(0f, 0.15f); } else { audio.pitch = basePitchVolume; }
        audio.volume = singuelton.maxVolumeSound;

        audio.PlayOneShot(targetSfx);
        // A higher pitch plays the clip faster, so lifetime is length over pitch: a 2 s clip at
        // pitch 1.25 lives 1.6 s.
        Destroy(audioObject, targetSfx.length / audio.pitch);

        return audio;
    }

    public static async void CreateAudioMusicSource(string track, float volume = -1f)
    {
        // When clips named track + "Intro" and track + "Bucle" both exist, the intro plays once
        // and then the loop repeats; otherwise the clip named exactly track loops.
        AudioClip musicIntro = singuelton.soundtracks.Find((AudioClip s) => { return s.name == track + "Intro"; });
        AudioClip musicBucle = singuelton.soundtracks.Find((AudioClip s) => { return s.name == track + "Bucle"; });
        if (musicIntro != null && musicBucle != null)
        {
            GameObject audioObject = new GameObject();
            audioObject.transform.parent = singuelton.gameObject.transform;
            AudioSource audio = audioObject.AddComponent<AudioSource>();
            audio.volume = volume > 0 ? volume : singuelton.maxVolumeSound;

            audio.PlayOneShot(musicIntro);
            // Example: a 4 s intro at pitch 1 waits 3900 ms, so the loop starts 0.1 s before the
            // intro ends.
            await Task.Delay((int)(musicIntro.length * 1000f / audio.pitch) - 100);

            audio.loop = true;
            audio.clip = musicBucle;
            audio.Play();
            // Set only after the intro, so until then fades and SetVolume don't reach this source.
            singuelton.audio = audio;
        }
        else
        {
            AudioClip music = singuelton.soundtracks.Find((AudioClip s) => { return s.name == track; });

            GameObject audioObject = new GameObject { transform = { parent = singuelton.gameObject.transform } };
            AudioSource audio = audioObject.AddComponent<AudioSource>();
            audio.loop = true;
            audio.volume = volume > 0 ? volume : singuelton.maxVolumeSound;
            audio.clip = music;
            audio.Play();

            singuelton.audio = audio;
        }
    }
    #endregion

    #region Volume Changes
    /// <summary>
    /// Scales a factor by maxVolumeMusic: 0.5 with the default 0.5 gives 0.25.
    /// </summary>
    public void SetVolume(float volume)
    {
        if (audio != null) { audio.volume = volume * singuelton.maxVolumeMusic; }
    }
    /// <summary>
    /// LeanTween calls this each frame, passing values from the source's starting volume down to 0.
    /// </summary>
    public void SetVolumeAux(float volume)
    {
        if (audioAux != null) { audioAux.volume = volume * singuelton.maxVolumeMusic; }
    }
    #endregion
}
