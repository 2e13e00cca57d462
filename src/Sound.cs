/*
 * Inspector-editable settings for one named clip: base volume and pitch with variance ranges,
 * looping and mixer group. The AudioSource is hidden in the Inspector and left for other code to
 * set.
 */
using UnityEngine.Audio;
using UnityEngine;

[System.Serializable]
public class Sound
{
    public string name;
    public AudioClip clip;

    [UnityEngine.Range(0f, 1f)]
    public float volume = 0.75f;
    [UnityEngine.Range(0f, 1f)]
    public float volumeVariance = 0.1f;

    [UnityEngine.Range(0.1f, 3f)]
    public float pitch = 1f;
    [UnityEngine.Range(0f, 1f)]
    public float pitchVariance = 0.1f;

    public bool loop;

    public AudioMixerGroup mixerGroup;

    [HideInInspector]
    public AudioSource source;
}
