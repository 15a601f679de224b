/// <summary>
/// A world object that reacts to a tap; touched returns true when the tap was consumed.
/// </summary>
public interface ITouchableItem
{
    bool touched();
}
