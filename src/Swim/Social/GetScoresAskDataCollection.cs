using System;
using Swim.Social.Internal;

namespace Swim.Social
{
	/// <summary>
	/// The requests of a GetScoresAsk. Each request has an id and a set of boards, and asks either for the
	/// player's own row or for a range of positions (from 0) given as text.
	/// </summary>
	public class GetScoresAskDataCollection : SCData
	{
		public GetScoresAskDataCollection()
		{
		}

		public static GetScoresAskDataCollection Construct()
		{
			var Collection = new GetScoresAskDataCollection();
			Collection.Attach(NativeHeap.Alloc(new NativeScoreRequests()));
			return Collection;
		}

		/// <summary>Rows From..From+Count-1 of each board; text that is no number counts as 0.</summary>
		public void RequestRange(byte RequestId, string From, string Count, int[] BoardKeys)
		{
			int FromValue, CountValue;
			int.TryParse(From, out FromValue);
			int.TryParse(Count, out CountValue);
			Add(new NativeScoreRequest { RequestId = RequestId, From = FromValue, Count = CountValue, BoardKeys = Copy(BoardKeys) });
		}

		public void RequestPlayer(byte RequestId, params int[] BoardKeys)
		{
			Add(new NativeScoreRequest { RequestId = RequestId, PlayerOnly = true, BoardKeys = Copy(BoardKeys) });
		}

		private static int[] Copy(int[] BoardKeys)
		{
			return BoardKeys == null ? new int[0] : (int[])BoardKeys.Clone();
		}

		private void Add(NativeScoreRequest Request)
		{
			var Requests = Native<NativeScoreRequests>();
			if (Requests == null)
				throw new ObjectDisposedException("GetScoresAskDataCollection");
			Requests.Requests.Add(Request);
		}
	}
}
