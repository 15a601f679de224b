namespace Swim.Social
{
	/// <summary>
	/// Network type numbers as the server knows them. They are plain int constants, since the callers
	/// store them in ints and compare them with the byte the network data holds.
	/// </summary>
	public static class ENetworkType
	{
		public const int Facebook = 1;
		public const int eNT_Guest = 4;
	}
}
