/*
 * Holds the result handling shared by three tournament-list asks that differ only in which native
 * call they make. Each subclass sends its own request in OnExecutionStart and has its own static
 * callback. That callback wraps the native tournament pointer in a DataArray, removes the ask from
 * the registry by ID, and calls OnComplete. Results are exposed only after MarkAsFinished has run.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public abstract class ListTournamentsBaseAsk : Ask
    {
        public string Label { get; set; }

        /// <summary>
        /// All three subclass callbacks funnel into this method, so a change here affects every
        /// tournament-list ask.
        /// </summary>
        internal void OnComplete(string Label, DataArray<SCTournamentData> Tournaments, bool Succeded)
        {
            Result_Label = Label;
            Result_Succeded = Succeded;
            Result_Tournaments = Tournaments;
 
            MarkAsFinished();
        }

        public DataArray<SCTournamentData> Result_Tournaments { get; private set; }
        public bool Result_Succeded { get; private set; }
    }

    /// <summary>
    /// Fetches the tournaments tied to the current player; the request carries only the label.
    /// </summary>
    public class GetPlayerTournamentsAsk : ListTournamentsBaseAsk
    {
        protected override void OnExecutionStart()
        {
            Internal.NativeScoreAndTournamentFunctions.GetPlayerTournaments(AskID,
                                                                             Internal.Utils.NotNullString(Label),
                                                                             Callback_OnGetPlayerTournaments);
        }

        [MonoPInvokeCallback(typeof(Internal.NativeScoreAndTournamentFunctions.GetPlayerTournamentsDelegate))]
        private static void Callback_OnGetPlayerTournaments(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr TournamentsPtr, bool Succeded)
        {
            // Wrapped before the lookup, so it is created even when no ask matches.
            DataArray<SCTournamentData> Tournaments = new DataArray<SCTournamentData>(TournamentsPtr);

            GetPlayerTournamentsAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<GetPlayerTournamentsAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnGetPlayerTournaments: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnComplete(Label, Tournaments, Succeded);
        }
    }

    /// <summary>
    /// Requests upcoming tournaments, with Amount sent to the native side unchanged.
    /// </summary>
    public class ListFutureTournamentsAsk : ListTournamentsBaseAsk
    {
        /// <summary>
        /// Not checked here; zero or negative values reach the native call as they are.
        /// </summary>
        public int Amount { get; set; }

        protected override void OnExecutionStart()
        {
            Internal.NativeScoreAndTournamentFunctions.ListFutureTournaments(AskID,
                                                                              Internal.Utils.NotNullString(Label),
                                                                              Callback_OnListFutureTournaments,
                                                                              Amount);
        }

        [MonoPInvokeCallback(typeof(Internal.NativeScoreAndTournamentFunctions.ListFutureTournamentsDelegate))]
        private static void Callback_OnListFutureTournaments(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr TournamentsPtr, bool Succeded)
        {
            // Same flow as the other callbacks: wrap, look up and remove, then complete.
            DataArray<SCTournamentData> Tournaments = new DataArray<SCTournamentData>(TournamentsPtr);

            ListFutureTournamentsAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<ListFutureTournamentsAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnListFutureTournaments: Ask not found with id: " + AskID);
                return;
            }

            Instance.OnComplete(Label, Tournaments, Succeded);
        }
    }
}
