/*
 * Displays one rank flag on the rank panel: its icon, the reward for reaching it, progress toward
 * it and whether it is selected. SetRankInformation fills it from a rank config. OnEnable redraws
 * the reward, flag state and fill from GameData's current player rank and points. Selection goes
 * through the owning RankPanelHandler.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankFlagHandler : MonoBehaviour
{
    public Image flag;
    public Image reward;
    public Image fillBar;
    public GameObject fillParent;
    public Material deactivated;
    public SelectionCircle selectedFlagBg;
    public GameObject currentRankFlagBg;
    public int rankLevel;

    RankPanelHandler rankPanel;

    void OnEnable()
    {
        setRewardSprite();
        refreshRank();
        refreshFill();
    }

    public void SetRankInformation(GameData.PlayerRankConfig rank, int rankLevel, RankPanelHandler rankPanel)
    {
        name = rank.rankName;
        flag.sprite = Resources.Load(rank.rankIconPath, typeof(Sprite)) as Sprite;
        this.rankLevel = rankLevel;
        this.rankPanel = rankPanel;
        setRewardSprite();
        // Rank 0 hides its progress bar and turns off the first Button found on the flag or its
        // children.
        if(rankLevel == 0){
            fillParent.SetActive(false);
            GetComponentInChildren<Button>().enabled = false;
        }
        refreshRank();
        refreshFill();
    }
    
    void refreshRank()
    {
        var playerLevel = GameData.Instance.getPlayerRankLevel();
        // Reached flags are drawn white with the default material. Locked flags get the deactivated
        // material.
        if(rankLevel == playerLevel){
            // Only the flag matching the player's level shows the current-rank background.
            currentRankFlagBg.SetActive(true);
            flag.material = null;
            flag.color = Color.white;
        }else if(rankLevel > playerLevel){
            currentRankFlagBg.SetActive(false);
            flag.material = deactivated;
        }else{
            currentRankFlagBg.SetActive(false);
            flag.material = null;
            flag.color = Color.white;
        }
        
    }

    void refreshFill()
    {
        var playerLevel = GameData.Instance.getPlayerRankLevel();
        // Reached ranks are full and ranks two or more above are empty. The next rank fills by
        // points earned over points needed, e.g. 150 of 600 gives 0.25, and the float casts stop
        // the division from truncating to 0.
        if(rankLevel <= playerLevel){
            fillBar.fillAmount = 1;
        }else if(rankLevel == playerLevel + 1){
            float fillAmount = (float)GameData.Instance.getPlayerRankPoints() / (float)GameData.Instance.getRankPointsToLevel((playerLevel+1));
            fillBar.fillAmount = fillAmount;
        }else{
            fillBar.fillAmount = 0;
        }
    }

    void setRewardSprite()
    {
        var rankReward = GameData.Instance.getPlayerRankReward(rankLevel, true);
        switch (rankReward.rewardType)
        {
            case RewardType.REWARD_SKILL:
                var skillSpecs = ListConfig<SkillSpecs, SkillIds>.getSpecs(ListConfig<SkillSpecs, SkillIds>.getIdByName(rankReward.rewardName));
                reward.sprite = skillSpecs.skill.Icon;
                break;
            case RewardType.REWARD_COINS:
                // Coin and gem icons come from the rank panel; reward types not listed here keep
                // the current sprite.
                reward.sprite = rankPanel.coin;
                break;
            case RewardType.REWARD_GEMS:
                reward.sprite = rankPanel.hc;
                break;
            case RewardType.REWARD_CHEST:
                TokenCurrencyChest chest = ChestsConfig.Instance.GetChest(rankReward.rewardName);
                reward.sprite = chest.ChestIcon;
                break;
        }
        // The reward image is hidden when the rank gives nothing.
        reward.gameObject.SetActive(rankReward.rewardType != RewardType.REWARD_NONE);
    }

    public void Select()
    {
        // The panel is told first, then this flag's background is highlighted; Deselect only
        // clears the highlight.
        rankPanel.SelectRank(this);
        selectedFlagBg.Select();
    }

    public void Deselect()
    {
        selectedFlagBg.Deselect();
    }
}
