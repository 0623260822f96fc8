/*
 * While a roll is running, this tracks which face mesh is highest and shows only that one.
 * RollStarted starts TrackSide, which calls setMeshes about 60 times per second of real time until
 * RollFinished clears the rolling flag. The highest mesh's 1-based index is exposed as
 * GoingToLandOn, which Die reads as its landed face.
 */
using System.Collections;
using UnityEngine;

namespace DiceSuite
{
    public class DieGlow : MonoBehaviour
    {
        public MeshRenderer[] meshes;
        Transform[] transforms;

        Coroutine TrackSideRoutine;
        bool inTrackSideRoutine;
        bool rolling;

        [Header("Debug")]
        public int LandedOn;
        public int GoingToLandOn { get; private set; }

        private void Awake()
        {
            transforms = new Transform[meshes.Length];
            // transforms[i] pairs with meshes[i], and each face number is its array index plus
            // one.
            for(int i = 0; i < meshes.Length; i++)
            {
                transforms[i] = meshes[i].transform;
            }
        }

        public void RollFinished()
        {
            rolling = false;
        }
        
        public void RollStarted()
        {
            rolling = true;
            if (inTrackSideRoutine)
            {
                StopCoroutine(TrackSideRoutine);
            }
            TrackSideRoutine = StartCoroutine(TrackSide());
        }

        IEnumerator TrackSide()
        {
            inTrackSideRoutine = true;
            float timeStamp = 0f;

            float refreshRate = 60f;
            float maximumTimePerFrame = 1f / refreshRate;

            timeStamp = Time.realtimeSinceStartup;
            
            
            while (rolling)
            {
                if (Time.realtimeSinceStartup > timeStamp + maximumTimePerFrame)
                {
                    setMeshes();
                    timeStamp = Time.realtimeSinceStartup;
                }
                yield return null;
            }
            inTrackSideRoutine = false;
        }

        void setMeshes()
        {
            // Starts below every height, so a die below y 0 still has a highest face.
            float y = float.NegativeInfinity;
            for (int i = 0; i < meshes.Length; i++)
            {
                meshes[i].enabled = false;

                // Using a strict greater-than means the earlier mesh wins when two are at the same
                // height.
                if (transforms[i].position.y > y)
                {
                    LandedOn = GoingToLandOn = i + 1;
                    y = transforms[i].position.y;
                }
            }
            // This assumes meshes is non-empty. Every mesh was disabled above, so exactly this one
            // is shown.
            meshes[GoingToLandOn - 1].enabled = true;
        }
    }
}
