// Stand-in for Unity's UI, TextMeshPro and Universal Render Pipeline packages (not the packages):
// values and events only; nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) { calls += call; }
        public void Invoke() { calls?.Invoke(); }
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void Invoke(T0 arg0) { calls?.Invoke(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        /// <summary>
        /// onValueChanged fires only when the value changes.
        /// </summary>
        public float value
        {
            get { return current; }
            set
            {
                // Any value is kept exactly as given, unlike Unity's Slider, which clamps it
                // between minValue and maxValue (0 to 1 by default) and rounds it when
                // wholeNumbers is set.
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Toggle : MonoBehaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
        public void SetText(string sourceText) { text = sourceText; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>
        /// The screen rectangle, in pixels, that the host's menu covers.
        /// </summary>
        public Rect menuArea;

        void OnEnable() { current = this; }

        /// <summary>
        /// True when that finger's touch lies on the menu.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            foreach (var touch in Input.touches)
            {
                if (touch.fingerId == pointerId)
                {
                    return menuArea.Contains(touch.position);
                }
            }
            return false;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public bool renderPostProcessing;
        public bool renderShadows = true;
    }

    public static class CameraExtensions
    {
        /// <summary>
        /// The camera's one UniversalAdditionalCameraData, added when it has none.
        /// </summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            return camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public class UniversalRenderPipelineAsset : ScriptableObject
    {
        public int msaaSampleCount = 1;
    }

    public static class UniversalRenderPipeline
    {
        public static UniversalRenderPipelineAsset asset { get; } = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
    }
}
