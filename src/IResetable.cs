/// <summary>
/// A component that can put itself back to its starting state, so a reused (pooled or dropped)
/// object starts fresh.
/// </summary>
public interface IResetable
{
    void reset();
}
