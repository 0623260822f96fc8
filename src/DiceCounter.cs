using TMPro;
using UnityEngine;

/// <summary>
/// Mirrors a slider value as text.
/// </summary>
public class DiceCounter : MonoBehaviour
{
    public TextMeshProUGUI Count;

    /// <summary>
    /// Called by a UI Slider. <paramref name="value"/> is the Slider's value, shown as text.
    /// </summary>
    public void SetText(float value)
    {
        // Slider values arrive as floats, so a whole-number slider shows e.g. "3".
        Count.text = value.ToString();
    }
}
