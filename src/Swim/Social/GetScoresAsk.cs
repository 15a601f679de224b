/*
 * Requests scores described by a GetScoresAskDataCollection that the constructor creates for
 * callers to fill before starting. The native callback delivers two pointers, a map of player data
 * and an array of score responses. Both are wrapped, the ask is found and removed by ID, and
 * OnGetScoresComplete stores them with the label and status before marking the ask finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetScoresAsk : Ask
	{
		public GetScoresAsk()
		{
			// Built here so RequestCollection is never null; its setter is private, so callers
			// fill this instance rather than replacing it.
			RequestCollection = GetScoresAskDataCollection.Construct();
		}

		public string Label { get; set; }
		public GetScoresAskDataCollection RequestCollection { get; private set; }


		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeScoreAndTournamentFunctions.GetScores(AskID, Utils.NotNullString(Label), Callback_OnGetScoresComplete, RequestCollection);
		}

		internal void OnGetScoresComplete(string Label, SCPlayerDataMap Players, DataArray<SCGetScoresResponse> ScoreResponses, bool Succeded)
		{
			Result_Label = Label;
			Result_PlayersMap = Players;
			Result_ScoreResponses = ScoreResponses;
			Result_Status = Succeded;

			MarkAsFinished();
		}

		#endregion

		#region Results
		public SCPlayerDataMap Result_PlayersMap { get; private set; }
		public DataArray<SCGetScoresResponse> Result_ScoreResponses { get; private set; }
		public bool Result_Status { get; private set; }

		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativeScoreAndTournamentFunctions.GetScoreCompleteDelegate))]
		private static void Callback_OnGetScoresComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr PlayersMapPtr, IntPtr GetScoresResponseArrayPtr, bool Succeded)
		{
			var Players = new SCPlayerDataMap(PlayersMapPtr);
			var ScoreResponses = new DataArray<SCGetScoresResponse>(GetScoresResponseArrayPtr);

			// Null means no pending GetScoresAsk has this ID; both wrapped results are logged and
			// dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetScoresAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetScoresComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetScoresComplete(Label, Players, ScoreResponses, Succeded);
		}
		#endregion
	}
}
