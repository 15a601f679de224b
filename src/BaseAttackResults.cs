using System.Collections.Generic;

/// <summary>
/// The outcome of attacks resolved automatically (from the menu): how many were won and lost, the
/// slots damaged and the rewards won.
/// </summary>
public class BaseAttackResults
{
	public int Won;
	public int Lost;
	public List<int> DamagedSlots = new List<int>();
	public int TotalSC;
	public int TotalResource;
}
