/*
 * Three public handlers each mark the player as cheating in GameData. Each then sends a
 * cheater.action event through SWRVE, with a type parameter that names the detection:
 * speedChanger, timeChanger or illegalCurrency. The three handlers differ only in that parameter
 * value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class HackAlert : MonoBehaviour
{
    //Speed/ Time Changed
	public void SpeedHackDetected()
	{
        GameData.Instance.SetInfoAboutIsCheatingPlayer(true);

        SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
        eb.AddParam("type", "speedChanger");
        SWRVE.SendEvent("cheater.action", eb);
    }

    public void TimeHackDetected()
    {
        GameData.Instance.SetInfoAboutIsCheatingPlayer(true);
        SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
        eb.AddParam("type", "timeChanger");
        SWRVE.SendEvent("cheater.action", eb);
    }

    public void ObscuredHackDetected()
    {
        GameData.Instance.SetInfoAboutIsCheatingPlayer(true);
        SWRVE.EventBuilder eb = new SWRVE.EventBuilder();
        eb.AddParam("type", "illegalCurrency");
        SWRVE.SendEvent("cheater.action", eb);
    }
}
