/*
 * Requests the tournament list from the native layer under the ask's Label. The static callback
 * wraps the returned pointer as a DataArray, finds and removes the matching ask, and hands the
 * result to the shared OnComplete in the base class.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Swim.Social
{
    public class ListTournamentsAsk : ListTournamentsBaseAsk
    {
        protected override void OnExecutionStart()
        {
            Internal.NativeScoreAndTournamentFunctions.ListTournaments(AskID,
                                                                        Internal.Utils.NotNullString(Label),
                                                                        Callback_OnListTournaments);
        }

        [MonoPInvokeCallback(typeof(Internal.NativeScoreAndTournamentFunctions.ListTournamentsDelegate))]
        private static void Callback_OnListTournaments(uint AskID, [MarshalAs(UnmanagedType.LPStr)] string Label, IntPtr TournamentsPtr, bool Succeded)
        {
            // Wrapped before the ask lookup, so this happens even when the ID is not found and the
            // callback returns early.
            DataArray<SCTournamentData> Tournaments = new DataArray<SCTournamentData>(TournamentsPtr);

            ListTournamentsAsk Instance = SocialSDK.Instance.Asks.FindAndRemoveAskWithID<ListTournamentsAsk>(AskID);
            if (Instance == null)
            {
                Debug.LogError("Callback_OnListTournaments: Ask not found with id: " + AskID);
                return;
            }

            // OnComplete stores the label, the flag and the array, then finishes the ask.
            Instance.OnComplete(Label, Tournaments, Succeded);
        }
    }
}
