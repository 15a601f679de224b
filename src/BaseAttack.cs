/// <summary>
/// One scheduled attack on the base: its window (seconds since 1970) and the attack hour it belongs
/// to.
/// </summary>
public class BaseAttack
{
	public long Start;
	public long End;
	public int HourIndex;
}
