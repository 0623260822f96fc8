/*
 * Lets a touch gather the dice and throw them on release. A new touch that is off UI and whose ray
 * hits a die starts Gather, provided the manager allows tossing and no pull is running. Pull makes
 * every rigidbody non-kinematic and, each frame, steers its velocity toward the finger's world
 * point at a fixed height. Moving touches update that point. Any ended or cancelled touch stops
 * the pull and calls DieManager.Roll.
 */
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine;

namespace DiceSuite
{
    public class DieGather : MonoBehaviour
    {
        /// <summary>
        /// This field isn't serialized, so it must be assigned from code before the first gather,
        /// or Pull fails on it.
        /// </summary>
        [System.NonSerialized] public Rigidbody[] rigidbodies;
        EventSystem eventSystem;

        public Camera cam;
        public LayerMask dieMask;
        Vector3 fingerPos;

        public float DistanceMultiSpeedMax = 7;
        public System.Action GatherStarted = delegate { };
        public System.Action GatherFinished = delegate { };

        public bool pulling { get; private set; }
        public float ignoreBelowDistance = 3f;
        public float GatherDistance = 4f;
        public float multiThrowSpeed = 2f;

        bool inPullRoutine;
        Coroutine PullRoutine;

        #region Raypoint

        Ray ray;
        RaycastHit hit;

        #endregion

        private void Awake()
        {
            eventSystem = EventSystem.current;
        }

        void Update()
        {
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touches.Length; i++)
                {
                    if (Input.GetTouch(i).phase == TouchPhase.Began)
                    {
                        if (eventSystem.IsPointerOverGameObject(Input.GetTouch(i).fingerId))
                        {
                            return;
                        }

                        // FastGroup is set for every new touch that is off UI, even when CanGather
                        // then refuses.
                        DieManager.Instance.FastGroup = true;
                        fingerPos = Input.GetTouch(i).position;

                        if (CanGather())
                        {
                            Gather();
                        }
                    }

                    if (Input.GetTouch(i).phase == TouchPhase.Moved)
                    {
                        if (pulling)
                        {
                            // Any moving touch moves the target, not only the touch that started
                            // the gather.
                            fingerPos = Input.GetTouch(i).position;
                        }
                    }

                    if (Input.GetTouch(i).phase == TouchPhase.Ended || Input.GetTouch(i).phase == TouchPhase.Canceled)
                    {
                        // Any touch ending or cancelled while pulling releases, not only the one
                        // that started the gather.
                        if (pulling)
                        {
                            CallRoll();
                        }
                    }
                }
            }
        }

        void CallRoll()
        {
            // Clearing pulling first lets the Pull loop exit on its next frame and raise
            // GatherFinished.
            pulling = false;
            DieManager.Instance.Roll();
        }

        void Gather()
        {
            pulling = true;
            GatherStarted?.Invoke();

            if (inPullRoutine)
            {
                StopCoroutine(PullRoutine);
            }
            PullRoutine = StartCoroutine(Pull());
        }

        IEnumerator Pull()
        {
            inPullRoutine = true;

            for (int i = 0; i < rigidbodies.Length; i++)
            {
                rigidbodies[i].isKinematic = false;
            }

            while (pulling)
            {
                // The touch position carries a z of 0, so the point is converted at zero depth.
                // Its y is then overwritten with GatherDistance.
                Vector3 worldPos = cam.ScreenToWorldPoint(fingerPos);
                worldPos.y = GatherDistance;

                for (int i = 0; i < rigidbodies.Length; i++)
                {
                    // Speed is distance times multiThrowSpeed, capped at DistanceMultiSpeedMax and
                    // zeroed below ignoreBelowDistance. With the defaults, 10 units gives 7 * 2 =
                    // 14, 5 units gives 10, and 2 units gives 0.
                    float distance = Vector3.Distance(worldPos, rigidbodies[i].position);

                    if (distance > DistanceMultiSpeedMax)
                    {
                        distance = DistanceMultiSpeedMax;
                    }

                    if (distance < ignoreBelowDistance)
                    {
                        distance = 0f;
                    }

                    // Dice closer than ignoreBelowDistance keep whatever velocity they already
                    // have, because the assignment is skipped.
                    if (distance > 0.25f)
                    {
                        rigidbodies[i].velocity = (worldPos - rigidbodies[i].position).normalized * (distance * multiThrowSpeed);
                    }
                }
                yield return null;
            }

            GatherFinished?.Invoke();
            inPullRoutine = false;
        }

        bool CanGather()
        {
            // If no DieManager exists, gathering isn't blocked here.
            if (DieManager.Instance && !DieManager.Instance.CanToss)
            {
                return false;
            }

            if (pulling)
            {                
                return false;
            }

            ray = cam.ScreenPointToRay(fingerPos);

            if (Physics.Raycast(ray, out hit, cam.farClipPlane, dieMask))
            {
                return true;
            }
            return false;
        }
    }
}
