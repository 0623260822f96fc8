// Stand-in for the Unity engine (not the engine): a camera that converts between screen, viewport
// and world points; it renders nothing.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;

        /// <summary>
        /// The screen size in pixels, set by the host.
        /// </summary>
        public int pixelWidth { get; set; }
        public int pixelHeight { get; set; }

        float Aspect { get { return (float)pixelWidth / pixelHeight; } }

        /// <summary>
        /// Half the view's height at the given distance in front of the camera.
        /// </summary>
        float HalfHeight(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360);
        }

        /// <summary>
        /// x and y from 0 to 1 across the view, z the distance in front of the camera.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float half = HalfHeight(position.z);
            var local = new Vector3((position.x * 2 - 1) * half * Aspect, (position.y * 2 - 1) * half, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        /// <summary>
        /// Starts on the near plane and goes through the pixel.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * new Vector3(0, 0, 1) : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = HalfHeight(local.z);
            return new Vector3((local.x / (half * Aspect) + 1) / 2 * pixelWidth, (local.y / half + 1) / 2 * pixelHeight, local.z);
        }
    }
}
