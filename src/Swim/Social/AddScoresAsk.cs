/*
 * Sends score additions or overwrites to the native score layer and completes an ask when the
 * native side calls back. Each subclass's OnExecutionStart passes its AskID, a non-null Label and
 * the shared static callback. The callback looks the ask up by that ID, removes it, and feeds the
 * label, returned score array and success flag into OnAddOrSetScoreComplete, which fills the
 * results and marks the ask finished. The set variants inherit their inputs from the add variants
 * and only change which native function is called.
 */
using System;

using UnityEngine;
using UnityEngine.Events;

using Swim.Social.Internal;
using System.Runtime.InteropServices;

namespace Swim.Social
{
	public abstract class AddScoresAskBase : Ask
	{
		protected AddScoresAskBase()
		{
		}

		public string Label { get; set; }

		/// <summary>
		/// Stores the callback's values before MarkAsFinished so that OnFinished handlers and
		/// waiting coroutines read filled results.
		/// </summary>
		internal void OnAddOrSetScoreComplete(string Label, DataArray<SCAddScoreData> ScoresAdded, bool Succeded)
		{
			Result_Label = Label;
			Result_Scores = ScoresAdded;
			Result_Succeded = Succeded;

			MarkAsFinished();
		}

		#region Results
		public bool Result_Succeded { get; private set; }
		public DataArray<SCAddScoreData> Result_Scores { get; set; }
		#endregion

		[MonoPInvokeCallbackAttribute(typeof(NativeScoreAndTournamentFunctions.AddOrSetScoreCompleteDelegate))]
		protected static void Callback_OnAddOrSetScoreComplete(uint AskID, [MarshalAs(UnmanagedType.LPStr)]string Label, IntPtr ScoreDataArrayPtr, bool Succeded)
		{
			var ScoresAdded = new DataArray<SCAddScoreData>(ScoreDataArrayPtr);

			// A null result means no pending ask of this type has the ID, for example one already
			// found and removed by an earlier callback; the score data is then logged and dropped.
			var Ask = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<AddScoresAskBase>(AskID);
			if (Ask == null)
			{
				Debug.LogError("Callback_OnAddScoreComplete: Ask not found with id: " + AskID);
				return;
			}

			Ask.OnAddOrSetScoreComplete(Label, ScoresAdded, Succeded);
		}
	}

	public class AddScoresAsk : AddScoresAskBase
	{
		public DataArray<SCAddScoreData> Scores { get; set; }

		#region Ask Functions

		protected override void OnExecutionStart()
		{
			if (Scores == null)
			{
				// A null Scores is replaced by an array wrapping IntPtr.Zero so the native call
				// always receives a DataArray object.
				Scores = new DataArray<SCAddScoreData>(IntPtr.Zero);
			}

			NativeScoreAndTournamentFunctions.AddScores(AskID, Utils.NotNullString(Label), Callback_OnAddOrSetScoreComplete, Scores);
		}

		#endregion
	}

	public class AddSingleScoreAsk : AddScoresAskBase
	{
		public uint BoardKey { get; set; }
		public uint Score { get; set; }

		#region Ask Functions

		protected override void OnExecutionStart()
		{
			NativeScoreAndTournamentFunctions.AddScore(AskID, Utils.NotNullString(Label), Callback_OnAddOrSetScoreComplete, BoardKey, Score);
		}

		#endregion
	}

	public class SetScoresAsk : AddScoresAsk
	{
		#region Ask Functions

		protected override void OnExecutionStart()
		{
			if (Scores == null)
			{
				Scores = new DataArray<SCAddScoreData>(IntPtr.Zero);
			}

			NativeScoreAndTournamentFunctions.SetScores(AskID, Utils.NotNullString(Label), Callback_OnAddOrSetScoreComplete, Scores);
		}

		#endregion
	}

	public class SetSingleScoreAsk : AddSingleScoreAsk
	{
		#region Ask Functions

		protected override void OnExecutionStart()
		{
			NativeScoreAndTournamentFunctions.SetScore(AskID, Utils.NotNullString(Label), Callback_OnAddOrSetScoreComplete, BoardKey, Score);
		}

		#endregion
	}
}
