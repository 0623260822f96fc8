// Stand-in for the Unity engine (not the engine): sound sources whose speaker is the console, and
// renderers that draw nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A blank clip: it has a name and a length, no samples.
    /// </summary>
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;
        float endTime = -1f;

        /// <summary>
        /// True while the clip lasts.
        /// </summary>
        public bool isPlaying { get { return clip != null && Time.time < endTime; } }

        /// <summary>
        /// Prints one line naming the clip.
        /// </summary>
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            endTime = Time.time + clip.length;
            Console.WriteLine("sound " + clip.name);
        }
    }

    public class MeshRenderer : Behaviour { }
}
