/*
 * Edits the depth settings of the scene the mod manager is editing: a neutral layer index chosen
 * by toggle, a neutral-z-scale flag, depth offsets clamped to 0..100 and scales clamped to 0..10,
 * with each change marking the manager dirty. On enable the fields are filled from the scene,
 * showing 0 and 1 for missing values, and the toggles are set in the next Update.
 * AutoCalculateScales derives every scale from accumulated depth through CalcScale, with the
 * neutral layer at depth zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
public class UIZPositionOverlay : MonoBehaviour
{
    public ModUIManager modManager;
    public RawImage gamePreviewImage;
    public ToggleGroup zToggleGroup;
    public TMP_InputField[] inputs;
    public TMP_InputField[] scales;
    public Toggle[] toggles;
    public Toggle neutralZ;
	void Awake()
	{
        // The preview shows the main menu manager's main screen render texture.
        gamePreviewImage.texture = modManager.mainMenuManager.GetMainScreenRenderTexture();
    }
    public void UpdatedToggle(Toggle toggle)
    {
        ModData.SceneData sc = modManager.GetEditScene();
        // The neutral index is the toggle's position in the toggles array, and a toggle not in the
        // array changes nothing.
        for(int i = 0; i < toggles.Length; i++)
        {
            if(toggles[i] == toggle)
            {
                sc.sceneInfo.zNeutralPos = i;
                modManager.SetDirty();
            }
        }
    }
    public void UpdateNeutralZToggle()
    {
        modManager.GetEditScene().sceneInfo.neutralZScale = neutralZ.isOn;
        modManager.SetDirty();
    }
    public void UpdatedInput(TMP_InputField input)
    {
        ModData.SceneData sc = modManager.GetEditScene();
        if(sc.sceneInfo.zPositions == null)
        {
            sc.sceneInfo.zPositions = new List<float>();
        }
        for(int i = 0; i < inputs.Length; i++)
        {
            if (inputs[i] == input)
            {
                // The list is padded with zeros up to this field, so editing field 4 on an empty
                // list adds five entries before setting the last. Text that fails to parse keeps
                // the padding but stores no new value.
                while (sc.sceneInfo.zPositions.Count < i + 1)
                    sc.sceneInfo.zPositions.Add(0);
                if (float.TryParse(input.text, out var res))
                {
                    // Out-of-range input is clamped, not rejected: 150 stores 100 and -5 stores 0,
                    // and the field text is left as typed.
                    res = Mathf.Clamp(res, 0, 100);
                    sc.sceneInfo.zPositions[i] = res;
                    modManager.SetDirty();
                }
            }
        }
    }
    public void UpdatedInputScale(TMP_InputField input)
    {
        ModData.SceneData sc = modManager.GetEditScene();
        if(sc.sceneInfo.zScales == null)
        {
            sc.sceneInfo.zScales = new List<float>();
        }
        for(int i = 0; i < scales.Length; i++)
        {
            if(scales[i] == input)
            {
                // Scales pad with 1 rather than 0, matching the 1 that OnEnable shows for missing
                // scales.
                while (sc.sceneInfo.zScales.Count < i + 1)
                    sc.sceneInfo.zScales.Add(1f);
                if (float.TryParse(input.text, out var res))
                {
                    res = Mathf.Clamp(res, 0, 10);
                    sc.sceneInfo.zScales[i] = res;
                    modManager.SetDirty();
                }
            }
        }
    }
    bool setNextFrame = false;
	void OnEnable()
	{
		if(modManager != null)
        {
            if (modManager.GetEditScene() != null)
            {
                // Toggle states are applied in Update rather than here.
                setNextFrame = true;
                ModData.SceneData sc = modManager.GetEditScene();
                for (int i = 0; i < inputs.Length; i++)
                {
                    var inp = inputs[i];
                    if(sc.sceneInfo.zPositions != null && i < sc.sceneInfo.zPositions.Count)
                    {
                        inp.text = sc.sceneInfo.zPositions[i].ToString();
                    }
                    else
                    {
                        inp.text = "0";
                    }
                }
                for(int i = 0; i < scales.Length; i++)
                {
                    var inp = scales[i];
                    if (sc.sceneInfo.zScales != null && i < sc.sceneInfo.zScales.Count)
                    {
                        inp.text = sc.sceneInfo.zScales[i].ToString();
                    }
                    else
                    {
                        inp.text = "1";
                    }
                }
            }
        }
    }
    void Update()
    {
        if (setNextFrame)
        {
            var sc = modManager.GetEditScene();
            if (sc != null)
                toggles[sc.sceneInfo.zNeutralPos].isOn = true;
            neutralZ.isOn = sc.sceneInfo.neutralZScale;
            setNextFrame = false;
        }
    }
    /// <summary>
    /// Logarithmic fit from depth to scale; for example zPos 0 gives 1.34373 minus 0.3333 times ln
    /// 2.58805, about 1.027. Results are kept within the fields' 0..10; depths in front of about
    /// -6.02, where the logarithm's argument is no longer positive, give 10.
    /// </summary>
    float CalcScale(float zPos)
    {
        return Mathf.Clamp(1.34373f - .333300f * Mathf.Log(Mathf.Max(.429944f * zPos + 2.58805f, 0)), 0, 10);
    }
    public void AutoCalculateScales()
    {
        var sc = modManager.GetEditScene();
        
        if(sc.sceneInfo.zPositions == null)
        {
            sc.sceneInfo.zPositions = new List<float>();
        }
        if(sc.sceneInfo.zScales == null)
        {
            sc.sceneInfo.zScales = new List<float>();
        }
        // Padding gives 13 depth offsets and 14 scales: one scale before the first offset and one
        // after each offset.
        while (sc.sceneInfo.zPositions.Count < 13)
        {
            sc.sceneInfo.zPositions.Add(0);
        }
        while (sc.sceneInfo.zScales.Count < 14)
        {
            sc.sceneInfo.zScales.Add(0);
        }
        float totalZBefore = 0;
        for(int i = 0; i < sc.sceneInfo.zPositions.Count; i++)
        {
            if(i < sc.sceneInfo.zNeutralPos)
                totalZBefore += sc.sceneInfo.zPositions[i];
        }
        // Depth starts at minus the sum of offsets before the neutral index, so the running sum
        // reaches 0 at scale index zNeutralPos. With zNeutralPos 2 and first offsets 1 and 2,
        // scale 0 uses -3, scale 1 uses -2 and scale 2 uses 0, giving about 1.027.
        float zPos = -totalZBefore;
        sc.sceneInfo.zScales[0] = CalcScale(zPos);
        for(int i = 0; i < sc.sceneInfo.zPositions.Count; i++)
        {
            zPos += sc.sceneInfo.zPositions[i];
            sc.sceneInfo.zScales[i + 1] = CalcScale(zPos);
        }
        if (modManager != null)
        {
            modManager.SetDirty();
            if (modManager.GetEditScene() != null)
            {
                setNextFrame = true;
                // The fields are refilled from the new scales, and the toggles are applied again
                // next frame, as in OnEnable.
                for (int i = 0; i < scales.Length; i++)
                {
                    var inp = scales[i];
                    if (sc.sceneInfo.zScales != null && i < sc.sceneInfo.zScales.Count)
                    {
                        inp.text = sc.sceneInfo.zScales[i].ToString();
                    }
                    else
                    {
                        inp.text = "1";
                    }
                }
            }
        }
    }
}
