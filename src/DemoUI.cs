/*
 * Runs a demo settings screen. Awake reads the saved post-processing, shadow and MSAA choices from
 * PlayerPrefs, applies them to the main camera's URP data and the pipeline asset, and copies them
 * onto the UI controls. Setting a Toggle or Slider from code can fire its change callback, so the
 * toggle and AA handlers ignore calls until Start sets UILoaded. After that, each change updates
 * the render setting and saves it back to PlayerPrefs. The four die-color sliders are sent to the
 * DieManager singleton as one array.
 */
using DiceSuite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

public class DemoUI : MonoBehaviour
{
    public Slider whiteSilder;
    public Slider redSlider;
    public Slider blueSlider;
    public Slider blackSlider;
    public DieManager dieManager;
    public TextMeshProUGUI AAValue;

    public GameObject SettingsMenu;

    bool SettingsShown;
    /// <summary>
    /// World position the menu returns to when it is hidden. It is captured in Start, before any
    /// toggle has moved the menu.
    /// </summary>
    Vector3 SettingsDefaultPosition;

    public Toggle PostProcessingToggle;
    public Toggle ShadowsToggle;
    public Slider AASlider;
    public Camera mainCamera;

    UniversalAdditionalCameraData cameraData;

    bool UILoaded;

    private void Awake()
    {
        cameraData = mainCamera.GetUniversalAdditionalCameraData();
        // When a key is missing, the default of 1 turns post-processing and shadows on. ToBool
        // treats only exactly 1 as true.
        bool renderPostProcessing = ToBool(PlayerPrefs.GetInt("DiceSuitePostProcessing", 1));
        bool renderShadows = ToBool(PlayerPrefs.GetInt("DiceSuiteShadows", 1));
        // The stored AA value is the slider position (0 to 3), not the sample count.
        int msaa = PlayerPrefs.GetInt("DiceSuiteAA", 0);

        cameraData.renderPostProcessing = renderPostProcessing;
        PostProcessingToggle.isOn = renderPostProcessing;

        cameraData.renderShadows = renderShadows;
        ShadowsToggle.isOn = renderShadows;

        AASlider.value = msaa;
        // SetAA is called directly because AdjustAA would return early: UILoaded is still false
        // here.
        SetAA(msaa);
    }

    void Start()
    {
        SettingsDefaultPosition = SettingsMenu.transform.position;
        UILoaded = true;
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Shows the menu by moving it to the world origin and hides it by restoring the position
    /// captured in Start. SettingsShown records which of the two states it is in.
    /// </summary>
    public void SetSettingsMenu()
    {
        if (SettingsShown)
        {
            SettingsMenu.transform.position = SettingsDefaultPosition;
            SettingsShown = false;
        }
        else
        {
            SettingsMenu.transform.position = Vector3.zero;
            SettingsShown = true;
        }
    }

    public void AssignDiceSlider()
    {
        // The index order is white, red, blue, black. Slider values are truncated to ints.
        int[] diceArray = new int[4];
        diceArray[0] = (int)whiteSilder.value;
        diceArray[1] = (int)redSlider.value;
        diceArray[2] = (int)blueSlider.value;
        diceArray[3] = (int)blackSlider.value;
        DieManager.Instance.AssignDice(diceArray);
    }

    public void SetForceUseTriggersForLanding(bool value)
    {
        DieManager.Instance.ForceUseTriggersForLanding = value;
    }

    public void TogglePostProcessing()
    {
        if (!UILoaded)
        {
            return;
        }

        // Flips the camera's current state instead of reading the toggle. The two stay in step
        // only while each toggle change produces exactly one call.
        cameraData.renderPostProcessing = !cameraData.renderPostProcessing;
        PlayerPrefs.SetInt("DiceSuitePostProcessing", ToInt(cameraData.renderPostProcessing));
    }

    public void ToggleShadows()
    {
        if (!UILoaded)
        {
            return;
        }

        cameraData.renderShadows = !cameraData.renderShadows;
        PlayerPrefs.SetInt("DiceSuiteShadows", ToInt(cameraData.renderShadows));
    }

    public void AdjustAA(float value)
    {
        if (!UILoaded)
        {
            return;
        }

        SetAA(value);
    }

    void SetAA(float value)
    {
        int msaa = SliderValueToAAMulti(value);
        UniversalRenderPipeline.asset.msaaSampleCount = msaa;
        AAValue.SetText(string.Format("{0}x", msaa));
        // Saves the slider position rather than the sample count. For example, a value of 2 stores
        // 2 while the pipeline gets 4 samples.
        PlayerPrefs.SetInt("DiceSuiteAA", (int)value);
    }

    bool ToBool(int i)
    {
        if (i == 1)
        {
            return true;
        }
        return false;
    }

    int ToInt(bool b)
    {
        if (b)
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Maps slider positions 1, 2 and 3 to 2x, 4x and 8x. Any other value, including 0, gives 0.
    /// </summary>
    int SliderValueToAAMulti(float value)
    {
        int amt = 0;
        if (value == 1f)
        {
            amt = 2;
        }
        else if (value == 2f)
        {
            amt = 4;
        }
        else if (value == 3f)
        {
            amt = 8;
        }
        return amt;
    }    
}
