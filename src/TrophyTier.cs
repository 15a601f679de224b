/*
 * Config asset for one trophy tier, holding emblem sprites, a name key, colours and token rewards.
 * On every active scene change it replaces both token rewards with values from the remote
 * "TrophyRoomRewards" resource, using keys built from the asset name and the current values as
 * defaults.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "NewTrophyTier", menuName = "Config/TrophyTier")]
public class TrophyTier : ScriptableObject
{
    public Sprite ClaimedEmblemSprite;
    public Sprite UnclaimedEmblemSprite;
    public string NameId;
    public Color TextColor;
    public Color HeaderColor;
    public int TokensRewarded;
    public int TokensRewardedSecret;

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += updateVariables;
    }

    private void updateVariables()
    {
        string swrveFilename = "TrophyRoomRewards";
        TokensRewarded = SWRVE.GetResourceAttribute<int>(swrveFilename, name + "TokensRewarded", TokensRewarded);
        TokensRewardedSecret = SWRVE.GetResourceAttribute<int>(swrveFilename, name + "TokensRewardedSecret", TokensRewardedSecret);
    }

    private void updateVariables(Scene a, Scene b)
    {
        updateVariables();
    }
}
