/*
 * A singleton that pools copies of each sound prefab and plays them for die collisions. Awake
 * creates poolMax instances of every SoundLibrary prefab, parents them to this object and keys
 * each set by the prefab's name. PlaySound drops the request unless AlwaysPlayDieAudio is set or
 * the DieManager reports a running roll. It then enforces a minimum real-time gap between sounds
 * and starts the first idle source in that name's pool at a random pitch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DiceSuite
{
    public class DieAudio : MonoBehaviour
    {
        public static DieAudio Instance;

        [Header("Prefab")]
        public AudioSource[] SoundLibrary;

        [Tooltip("Amount of audio effects to pool.\nRecommended: 2")]
        [SerializeField] private int poolMax = 20;
        [Tooltip("true - Will always play audio when colliding.\nfalse - audio only plays during a roll.\nDieGather is not considered during a roll.")]
        public bool AlwaysPlayDieAudio;

        Dictionary<string, AudioSource[]> audioPool;

        [Header("Audio")]
        /// <summary>
        /// Time required to pass before allowing another sound to play.
        /// </summary>
        [Tooltip("Time required to pass before allowing another sound to play.")]
        public float delayBetweenMin = .04f;
        float previousTime;
        float currentTime;
            
        void Awake()
        {
            // Only the first instance is stored in Instance. Any later one has its GameObject
            // destroyed.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this.gameObject);
            }

            Transform t = transform;
            audioPool = new Dictionary<string, AudioSource[]>();
            for (int i = 0; i < SoundLibrary.Length; i++)
            {                
                AudioSource[] sources = new AudioSource[poolMax];
                for(int j = 0; j < poolMax; j++)
                {
                    sources[j] = Instantiate(SoundLibrary[i], t);
                }
                // Prefab names must be unique, because Dictionary.Add throws on a duplicate key.
                audioPool.Add(SoundLibrary[i].name, sources);
            }
        }

        public void PlaySound(string play)
        {
            if (!AlwaysPlayDieAudio)
            {
                // When there is no DieManager at all, the sound is allowed.
                if (DieManager.Instance && !DieManager.Instance.StateRunning)
                {
                    return;
                }
            }
            
            currentTime = Time.realtimeSinceStartup;
            // For example, with delayBetweenMin at 0.04, a hit 0.03 s after the last played sound
            // is dropped, not queued.
            if (currentTime > (previousTime + delayBetweenMin))
            {
                AudioSource[] sources;
                
                if (audioPool.TryGetValue(play, out sources))
                {
                    for (int i = 0; i < sources.Length; i++)
                    {
                        if (!sources[i].isPlaying)
                        {
                            sources[i].pitch = Random.Range(0.85f, 1.0f);
                            sources[i].Play();
                            // previousTime advances only when a source actually plays, so an
                            // unknown name or a fully busy pool doesn't start the cooldown.
                            previousTime = currentTime;
                            return;
                        }
                    }
                }
            }
        }
    }
}
