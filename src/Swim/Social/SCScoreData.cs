using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>A score a player holds on a board (no caller reads its fields).</summary>
	public class SCAddScoreData : SCData
	{
	}

	/// <summary>The answer to one request of a GetScoresAskDataCollection: the boards it asked for.</summary>
	public class SCGetScoresResponse : SCData
	{
		public DataArray<SCBoardData> GetBoardsCopy()
		{
			var R = Native<NativeScoresResponse>();
			return new DataArray<SCBoardData>(NativeHeap.Alloc(R == null ? null : R.Boards));
		}
	}

	/// <summary>The rows of one board in a scores answer.</summary>
	public class SCBoardData : SCData
	{
		public uint BoardKey
		{
			get { var B = Native<NativeBoard>(); return B == null ? 0 : B.BoardKey; }
		}

		public DataArray<SCScoreData> GetPlayerDataCopy()
		{
			var B = Native<NativeBoard>();
			return new DataArray<SCScoreData>(NativeHeap.Alloc(B == null ? null : B.Scores));
		}
	}

	/// <summary>One row of a board: Position counts from 0 for the best score.</summary>
	public class SCScoreData : SCData
	{
		public uint AccountId
		{
			get { var S = Native<NativeScore>(); return S == null ? 0 : S.AccountId; }
		}

		public uint Position
		{
			get { var S = Native<NativeScore>(); return S == null ? 0 : S.Position; }
		}

		public uint ScoreValue
		{
			get { var S = Native<NativeScore>(); return S == null ? 0 : S.ScoreValue; }
		}
	}
}
