/// <summary>
/// What defending the base once gives: coins (SC) and crystals (Resource).
/// </summary>
public class BaseAttackReward
{
	public int SC;
	public int Resource;
}
