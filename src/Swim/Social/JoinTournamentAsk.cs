/*
 * Asks the native layer to join the tournament and league given by ID, then records the joined
 * tournament. The static callback wraps the returned native pointer, finds and removes the ask by
 * its ID, and passes the result to OnJoinTournamentComplete, which finishes the ask.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class JoinTournamentAsk : Ask
    {
        public string Label { get; set; }
        public int TournamentID { get; set; }
        public int LeagueID { get; set; }

        protected override void OnExecutionStart()
        {
            // Label is sent with the request and comes back in the callback, where it becomes
            // Result_Label.
            Internal.NativeScoreAndTournamentFunctions.JoinTournament(AskID,
                                                                       Internal.Utils.NotNullString(Label),
                                                                       Callback_OnJoinTournament,
                                                                       TournamentID,
                                                                       LeagueID);
        }

        internal void OnJoinTournamentComplete(string Label, SCTournamentData Tournament, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            Result_Tournament = Tournament;
            MarkAsFinished();
        }

        public SCTournamentData Result_Tournament { get; private set; }
        public bool Result_Succeded { get; private set; }

        [MonoPInvokeCallback(typeof(Internal.NativeScoreAndTournamentFunctions.JoinTournamentDelegate))]
        private static void Callback_OnJoinTournament(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr TournamentPtr, bool Succeded)
        {
            // The wrapper is built before the lookup, so it is created even when no ask matches
            // the ID.
            SCTournamentData Tournament = new SCTournamentData(TournamentPtr);

            JoinTournamentAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<JoinTournamentAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnJoinTournament: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnJoinTournamentComplete(Label, Tournament, Succeded);
        }
    }
}
