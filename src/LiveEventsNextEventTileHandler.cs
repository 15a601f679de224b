/*
 * Shows a tile announcing the next live event. SetEvent chooses a future event from the
 * controller's list, stores its start time and fills in the visuals and texts. Update then
 * refreshes the countdown every frame and destroys the tile once that start time is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LiveEventsNextEventTileHandler : LiveEventsTileHandler
{
    [Header("NextEventTile Elements")]
    public Text StartsInText;
    public Text InfoText;

    private long _nextEventStartTimestamp;
    private string _startsInLocText;
 
    void Update()
    {
        // The countdown shows the time left in the event that is currently running, not a value
        // computed from the stored next-event start timestamp.
        long remainingTime = LiveEventsController.Instance.getRemainingTimeOfCurrentEvent();

        StartsInText.text = String.Format("{0} {1}", _startsInLocText, Utils.timeInSecondsToDHMS(remainingTime, 4, true));

        if(Utils.getSystemTimestamp() >= _nextEventStartTimestamp)
        {
            DestroyTile();
        }
    }

    protected override void SetUpTileComponents(bool DoNotCheckLiveEventsCompletionStatus = false)
    {
        // Horde events use the horde backgrounds and render texture index 0; every other event
        // type falls back to the boss-fight backgrounds and index 1.
        if (_liveEvent.eventType == "HORDE")
        {
            LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.HordeBackgroundsHandler;
            AdditionalRenderTextureIndexToUse = 0;
        }
        else
        {
            LiveEventsAllBackgroundsHandlerRef = LiveEventsPanelHandlerReference.BossFightsBackgroundsHandler;
            AdditionalRenderTextureIndexToUse = 1;
        }
        
        // Always passes true as the base flag, whatever value this override was given.
        base.SetUpTileComponents(true);

        TypeTitleText.text = Localizer.text("TOMMOROW_IN_EVENTS");
        InfoText.text = Localizer.text(_liveEvent.eventType + "_TOMMOROW_DESCRIPTION");
        _startsInLocText = "<color=orange>" + Localizer.text(_liveEvent.eventType + "_TOMMOROW_STARTS_IN") + "</color>";
    }

    public override void SetEvent(LiveEvent liveEvent, LiveEventsPanelHandler LiveEventsPanelHandlerReferenceToSet)
    {
        LiveEventsPanelHandlerReference = LiveEventsPanelHandlerReferenceToSet;

        LiveEvent upcomingEvent = null;

        List<LiveEvent> availableEvents = LiveEventsController.Instance.getEvents(false);

        long currentTimestamp = Utils.getSystemTimestamp();

        // Each future event overwrites the candidate, and the scan stops at the first future event
        // whose weapon requirements are not met; for future events A (met) then B (met) the result
        // is B, for A (not met) then B it is A.
        for (int i = 0; i < availableEvents.Count; i++)
        {
            if (availableEvents[i].startTimestamp > currentTimestamp)
            {
                upcomingEvent = availableEvents[i];
                if (!LiveEventsController.Instance.isWeaponRequirementsMet(upcomingEvent))
                {
                    break;
                }
            }
        }

        _liveEvent = upcomingEvent;

        // If no event in the list starts in the future, upcomingEvent stays null and the tile removes itself.
        if (upcomingEvent == null)
        {
            DestroyTile();
            return;
        }

        _nextEventStartTimestamp = upcomingEvent.startTimestamp;

        SetUpTileComponents(false);
    }
}
