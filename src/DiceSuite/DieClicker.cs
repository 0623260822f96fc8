/*
 * Starts a roll when a new touch lands on a die. Each frame, the first touch in its Began phase is
 * used. If that touch is over UI it is skipped; otherwise FastGroup is set and a ray is cast
 * against dieMask up to the camera's far clip distance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DiceSuite
{
    public class DieClicker : MonoBehaviour
    {
        public Camera cam;
        public LayerMask dieMask;
        Ray ray;
        RaycastHit hit;
        float zDistance;
        EventSystem eventSystem;

        Vector3 fingerPos;

        private void Awake()
        {
            zDistance = cam.farClipPlane;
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
                            // Returning here means no later touches are checked in the same frame.
                            return;
                        }

                        fingerPos = Input.GetTouch(i).position;
                        // FastGroup is set before the raycast, so it is set even when the touch
                        // misses every die.
                        DieManager.Instance.FastGroup = true;
                        Roll();
                        return;
                    }
                }
            }
        }

        void Roll()
        {
            ray = cam.ScreenPointToRay(fingerPos);

            if (Physics.Raycast(ray, out hit, zDistance, dieMask))
            {
                DieManager.Instance.Roll();
            }
        }
    }
}
