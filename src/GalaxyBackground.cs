/*
 * Cross-fades the galaxy backdrop between chapters using two stacked renderers: the back one holds
 * the settled background and the front one fades a new chapter's material in over it. The first
 * SetChapter call only fills the back renderer. Later calls tween the front's _Alpha from 0 to 1
 * and then hand its material to the back renderer.
 */
using UnityEngine;

public class GalaxyBackground : MonoBehaviour
{
    public MeshRenderer MeshRendererBack;
    public MeshRenderer MeshRendererFront;

    /// <summary>
    /// -1 until the first SetChapter call, which marks that call as the one without a fade.
    /// </summary>
    private int currentChapterNumber = -1;

    public void SetChapter(int chapterNumber)
    {
        GalaxyCampaign campaign = GameData.Instance.getCampaign();
        MeshRenderer targetRenderer = currentChapterNumber != -1 ? MeshRendererFront : MeshRendererBack;
        targetRenderer.enabled = true;
        targetRenderer.material = campaign.GetChapterBackgroundMaterial(chapterNumber);
        targetRenderer.material.SetTexture("_Palette1",campaign.GetChapterGradientTexture(chapterNumber));
        targetRenderer.material.SetFloat("_Alpha", currentChapterNumber != -1 ? 0.0f : 1.0f);
        // Queue 2000 for the front against 1000 for the back makes the fading layer draw after the
        // settled one.
        MeshRendererFront.material.renderQueue = 2000;
        MeshRendererBack.material.renderQueue = 1000;

        if (currentChapterNumber != -1)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f,
                                                   "to", 1.0f,
                                                   "time", 0.25f,
                                                   "easetype", iTween.EaseType.linear,
                                                   "onupdate", "animateBackgroundAlpha",
                                                   "oncomplete", "backgroundAlphaAnimationComplete"));
        }
        else 
        {
            MeshRendererFront.enabled = false;
        }

        currentChapterNumber = chapterNumber;
    }

    private void animateBackgroundAlpha(float value)
    {
        MeshRendererFront.material.SetFloat("_Alpha", value);
    }

    /// <summary>
    /// The back renderer takes over the finished material, which frees the front one for the next
    /// fade.
    /// </summary>
    private void backgroundAlphaAnimationComplete()
    {
        MeshRendererFront.enabled = false;
        MeshRendererBack.material = MeshRendererFront.material;
        MeshRendererBack.enabled = true;
    }
}
