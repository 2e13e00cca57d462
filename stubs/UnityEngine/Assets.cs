// Stand-in for Unity's art, sound and animation: named blank placeholders that remember what the
// scripts set on them (AudioSource plays nothing, Animator only remembers its state).
namespace UnityEngine
{
    public class Sprite : Object { }

    public class Texture2D : Object { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        /// <summary>Stand-in only: the state last asked for.</summary>
        public string currentState { get; private set; }

        public void Play(string stateName) => currentState = stateName;
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
