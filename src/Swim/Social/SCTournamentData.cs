using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>
	/// A tournament as the server sends it to this player: BoardId and RoomId are those of the player's room,
	/// -1 before the player joins. Times are in seconds.
	/// </summary>
	public class SCTournamentData : SCData
	{
		public SCTournamentData()
		{
		}

		public SCTournamentData(IntPtr Pointer) : base(Pointer)
		{
		}

		private NativeTournament Data
		{
			get { return Native<NativeTournament>() ?? new NativeTournament { BoardId = -1, RoomId = -1, LeagueIds = new int[0] }; }
		}

		public int Id { get { return Data.Id; } }
		public int BoardId { get { return Data.BoardId; } }
		public int RoomId { get { return Data.RoomId; } }
		public long StartTime { get { return Data.StartTime; } }
		public long RoomTimeSpan { get { return Data.RoomTimeSpan; } }
		public int LeaguesCount { get { return Data.LeagueIds.Length; } }

		public SCLeagueData GetLeagueAtIndex(int Index)
		{
			return new SCLeagueData { Id = Data.LeagueIds[Index] };
		}

		/// <summary>The tournament's config value under the key, or null.</summary>
		public string GetConfigValue(string Key)
		{
			string Value = null;
			var Config = Data.Config;
			if (Config != null && Key != null)
				Config.TryGetValue(Key, out Value);
			return Value;
		}
	}

	public struct SCLeagueData
	{
		public int Id;
	}
}
