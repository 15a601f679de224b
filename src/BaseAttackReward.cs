// What defending the base once gives: coins (SC) and crystals (Resource).
public class BaseAttackReward
{
	public int SC;
	public int Resource;
}
