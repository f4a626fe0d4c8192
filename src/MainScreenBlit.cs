/*
 * Draws a separate render texture to the screen through a material in place of the camera's own
 * image, and falls back to copying the camera image unchanged when either is unset. Each frame it
 * passes the material a half-width derived from the image aspect over the screen aspect, and a
 * widescreen border fade taken from the current scene data and game settings.
 */
using UnityEngine;
using static ModData;
using UnityEngine.Rendering;

public class MainScreenBlit : MonoBehaviour
{

    public RenderTexture sourceRenderTexture;
    public Material blitMaterial;
    public MasterExecutor executor;
    private Camera cam;
    private void Awake()
    {
        cam = GetComponent<Camera>();
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        float widescreenfade = 1f;
        SceneData sd = executor.uiInterface.GetCurSceneData();
        if (sd != null && sd.wideScreenLengths != null && sd.wideScreenLengths.Count > 0)
        {
            for (int a = 0; a < sd.wideScreenLengths.Count; a++)
            {
                if (sd.wideScreenLengths[a] > 0 && sd.wideScreenFadeOut > float.Epsilon && !MainMenuManager.Instance.GetGameSettings().disEnhanceBorder)
                {
                    // Stays 1 unless a positive widescreen length, a nonzero fade-out and enabled
                    // border enhancement coincide; for example, a fade-out of 0.25 gives 0.75.
                    widescreenfade = 1f - sd.wideScreenFadeOut;
                }
            }
        }
        if(sourceRenderTexture!=null && blitMaterial != null)
        {
            float imageAspect = MainMenuManager.Instance.mainMenuSettings.use87aspect ? (8.0f / 7.0f) : (4.0f / 3.0f);
            float ar = (float) Screen.width / (float) Screen.height;
            // For example, a 4:3 image on a 16:9 screen gives 1.3333 / 1.7778 * 0.5 * 1.0195 ≈
            // 0.382.
            blitMaterial.SetFloat("_WidePoint", imageAspect / ar * 0.5f * 1.0195f);
            blitMaterial.SetFloat("_WideScreenFade", widescreenfade);
            Graphics.Blit(sourceRenderTexture, destination, blitMaterial);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
