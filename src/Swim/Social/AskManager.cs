using System.Collections.Generic;

namespace Swim.Social.Internal
{
	/// <summary>
	/// Keeps the asks that wait for a native answer, by AskID, so the static callbacks find their ask.
	/// </summary>
	public class AskManager
	{
		private readonly Dictionary<uint, Ask> PendingAsks = new Dictionary<uint, Ask>();

		public T CreateAsk<T>() where T : Ask, new()
		{
			var NewAsk = new T();
			AddAsk(NewAsk);
			return NewAsk;
		}

		public void AddAsk(Ask NewAsk)
		{
			PendingAsks[NewAsk.AskID] = NewAsk;
		}

		/// <summary>Null when no ask of that type waits under the id; a found ask is no longer kept.</summary>
		public T FindAndRemoveAskWithID<T>(uint AskID) where T : Ask
		{
			Ask Found;
			if (!PendingAsks.TryGetValue(AskID, out Found) || !(Found is T))
				return null;
			PendingAsks.Remove(AskID);
			return (T)Found;
		}
	}
}
