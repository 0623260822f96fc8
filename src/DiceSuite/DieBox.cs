/*
 * Waits 0.25 s after Start, then places the four screen-edge walls, the floor and the top box at
 * camera viewport positions, and only then activates the DieManager object.
 */
using UnityEngine;

namespace DiceSuite
{
    public class DieBox : MonoBehaviour
    {
        public GameObject LeftScreenBox;
        public GameObject RightScreenBox;
        public GameObject TopScreenBox;
        public GameObject BottomScreenBox;
        public GameObject TopBox;
        public GameObject DiceFloor;
        public Camera cam;
        public float farClip;
        public GameObject DieManager;

        public float zPosition = 5f;

        private void Awake()
        {
        }

        void Start()
        {
            StartCoroutine(TurnOnManager());
        }

        System.Collections.IEnumerator TurnOnManager()
        {
            yield return new WaitForSeconds(0.25f);


            // The edge boxes sit halfway to the far clip plane. For example, a farClipPlane of 100
            // puts them 50 units out, at the left, right, top and bottom viewport edges.
            zPosition = cam.farClipPlane / 2;
            farClip = cam.farClipPlane;

            LeftScreenBox.transform.position = cam.ViewportToWorldPoint(new Vector3(0, 0.5f, zPosition));
            RightScreenBox.transform.position = cam.ViewportToWorldPoint(new Vector3(1.0f, 0.5f, zPosition));
            TopScreenBox.transform.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 1.0f, zPosition));
            BottomScreenBox.transform.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.0f, zPosition));
            // The floor sits one unit short of the far plane and the top box one unit from the
            // camera, both at the centre of the screen.
            DiceFloor.transform.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, farClip - 1f));
            TopBox.transform.position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1f));

            DieManager.SetActive(true);
        }
    }
}
