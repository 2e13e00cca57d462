/*
 * Plays named sounds through one AudioSource per Sound entry, each added to this object in Awake
 * and routed to the shared mixer group. Play and the fade both find an entry by name, first match
 * winning. The stored level starts at the saved sfxVolume, or 0.7 when that is unset.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixerGroup mixerGroup;
    public Sound[] sounds;
    string currentBGM;
    float cVolume;

    private void Awake()
    {
        foreach (Sound s in sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clip;
            s.source.loop = s.loop;
            s.source.outputAudioMixerGroup = mixerGroup;
        }

        if (!PlayerPrefs.HasKey("sfxVolume")) // By default, 70%
            PlayerPrefs.SetFloat("sfxVolume", 0.7f);

        cVolume = PlayerPrefs.GetFloat("sfxVolume");
    }

    public void UpdateVolume (float volume)
    {
        cVolume = volume;
    }

    public void Play(string sound, float adjustVolume = 1f)
    {
        Sound s = Array.Find(sounds, item => item.name == sound);
        if (s == null)
        {
            Debug.LogWarning("Sound: " + sound + " not found!");
            return;
        }
        // Volume is set on every play, so a source that was faded to zero is audible again; e.g. a
        // level of 0.7 times 0.7 gives 0.49.
        s.source.volume = cVolume * adjustVolume;
        s.source.Play();
    }

    public void StopPlayingSound(string _sound, float fadeStep = 0.07f)
    {
        StartCoroutine (FadeVolume (_sound, fadeStep));
    }

    private IEnumerator FadeVolume(string _sound, float fadeStep)
    {
        Sound s = Array.Find(sounds, item => item.name == _sound);
        if (s != null)
        {
            while (s.source.volume > 0f)
            {
                // E.g. a step of 0.07 from a volume of 0.7 takes about ten waits of 0.1 seconds.
                s.source.volume -= fadeStep;
                yield return new WaitForSeconds(0.1f);
            }
            s.source.Stop();
        }
    }
}
