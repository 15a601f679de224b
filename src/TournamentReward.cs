/// <summary>
/// A tournament's reward tier: the players placed up to lastPosition get the reward and the rank
/// points.
/// </summary>
public class TournamentReward
{
    public int lastPosition;
    public CustomReward reward;
    public int rankPoints;
}
