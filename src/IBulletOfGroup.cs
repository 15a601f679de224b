/// <summary>
/// Movement of a bullet fired as one of a group; it is told its number within the group.
/// </summary>
public interface IBulletOfGroup
{
    void SetNumber(int number);
}
