/*
 * Fetches one tournament by TournamentID through the native score-and-tournament layer. The
 * callback wraps the returned pointer as SCTournamentData, finds and removes the ask by ID, and
 * OnGetTournamentComplete stores the label, tournament and success flag before marking the ask
 * finished.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public class GetTournamentAsk : Ask
	{
		public string Label { get; set; }
		/// <summary>
		/// Sent as is; if never set, 0 is requested.
		/// </summary>
		public int TournamentID { get; set; }

		#region Ask Functions
		protected override void OnExecutionStart()
		{
			NativeScoreAndTournamentFunctions.GetTournament(AskID, Utils.NotNullString(Label), Callback_OnGetTournament, TournamentID);
		}

		internal void OnGetTournamentComplete(string Label, SCTournamentData Tournament, bool Succeded)
		{
			Result_Label = Label;
			Result_Succeded = Succeded;
			Result_Tournament = Tournament;

			MarkAsFinished();
		}

		#endregion

		#region Results
		public SCTournamentData Result_Tournament { get; private set; }
		public bool Result_Succeded { get; private set; }
		#endregion

		#region Delegate Functions
		[MonoPInvokeCallbackAttribute(typeof(NativeScoreAndTournamentFunctions.GetTournamentDelegate))]
		private static void Callback_OnGetTournament(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr TournamentPtr, bool Succeded)
		{
			var Tournament = new SCTournamentData(TournamentPtr);
			// Null means no pending GetTournamentAsk has this ID; the wrapped tournament is then
			// discarded.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetTournamentAsk>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnGetTournament: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnGetTournamentComplete(Label, Tournament, Succeded);
		}
		#endregion
	}
}
