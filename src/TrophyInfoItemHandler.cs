/*
 * Fills one trophy reward row from Reward in Start, so Reward must be set before the row is first
 * activated. A locked skill shows no checkmark and a half-transparent icon drawn with the
 * grayscale material.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrophyInfoItemHandler : MonoBehaviour
{
    [HideInInspector]
    public CollectionsReward Reward;

    public GameObject CheckMark;
    public Text TierLevelText;
    public Image TierLevelIcon;
    public Image RewardImage;
    public Text RewardTitle;

    public Material GrayScaleUIMaterial;

    private void Start()
    {
        var unlocked = !Reward.skill.IsLocked();
        CheckMark.SetActive(unlocked);
        RewardImage.color = unlocked ? Color.white : new Color(1, 1, 1, 0.5f);
        RewardImage.material = unlocked ? null : GrayScaleUIMaterial;
        TierLevelText.text = Reward.amount.ToString();
        TierLevelIcon.sprite = Reward.tier.ClaimedEmblemSprite;
        RewardImage.sprite = Reward.skill.Icon;
        // This runs after the sprite is assigned, so the image takes that icon's own pixel size.
        RewardImage.SetNativeSize();
        RewardTitle.text = Reward.skill.GetName();
    }
}
