/*
 * Shows a sliding tile for each trophy in the saved notification queue, one at a time. Awake keeps
 * the object alive across scene loads, starts the tile hidden, and hooks trophy completion and
 * entry into the "MainMenu" scene to showNotificationsIfNecessary. That method starts the
 * coroutine only when the queue has entries and no animation is running. The coroutine fills the
 * tile from the trophy at the head of the queue, slides it in and out, removes that head and
 * chains to the next entry. The coroutine field is the single busy flag shared by every path that
 * starts an animation.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

public class TrophyNotificationsManager : MonoBehaviour
{
    public Text TrophyDescriptionText;
    public Image TrophyIconBackground;
    public Image TrophyIcon;
    public Image Header;
    public Text HeaderText;
    public RectTransform TileBackground;

    /// <summary>
    /// Null means no tile is animating; each start path checks it so two coroutines never move the
    /// same tile at once.
    /// </summary>
    private Coroutine noficationsAnimationCoroutine;
    private float targetNotificationPosition = 510; // the position the tile should be during the animation
    private float hiddenNotificationPosition = 800; // the position that means the tile should be hidden

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
        TrophiesManager.TrophyCompleted += (trophy) =>
        {
            showNotificationsIfNecessary();
        };
        SceneManager.activeSceneChanged += delegate (Scene prevScene, Scene nextScene)
        {
            if (nextScene.name.Equals("MainMenu"))
            {
                showNotificationsIfNecessary();
            }
        };
        // Starting at the hidden y means the first slide-in comes from off the visible area.
        TileBackground.localPosition = new Vector3(0, hiddenNotificationPosition, 0);
    }

    private void showNotificationsIfNecessary() // starts animations about new trophies
    {
        List<string> trophiesNotificationsQueue = GameData.Instance.GetTrophiesNotificationsQueue();
        // The queue is read fresh on each call, so entries added while a tile is showing are
        // picked up by the chain at the end of the coroutine.
        if (trophiesNotificationsQueue.Count > 0 && noficationsAnimationCoroutine == null)
        {
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(trophiesNotificationsQueue[0]));
        }
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.O) && noficationsAnimationCoroutine == null) 
        {
            // The O key shows the ChangePlayerName trophy directly by id instead of taking it from
            // the queue.
            Trophy trophy = GameData.Instance.getTrophies().ChangePlayerName;
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(trophy.Id));
        }
    }

    private IEnumerator showNotificationAnimation(string trophyId)
    {
        Trophy trophy = GameData.Instance.getTrophies().TrophiesDictionary[trophyId];

        TrophyDescriptionText.text = string.Format(Localizer.text(trophy.DescriptionId), trophy.TargetValueProgress);
        TrophyIconBackground.sprite = trophy.Tier.ClaimedEmblemSprite;
        TrophyIcon.sprite = trophy.Icon;

        Header.color = trophy.Tier.HeaderColor;
        HeaderText.text = Localizer.text("TROPHY_EARNED");

        AudioManager.Instance.playSound(SoundIds.SOUND_TROPHY_SHOW_NOTIFICATION);

        TileBackground.gameObject.SetActive(true);
        iTween.MoveTo(TileBackground.gameObject, iTween.Hash("easeType", iTween.EaseType.easeOutBack, "y", targetNotificationPosition, "islocal", true, "time", 0.5f));
        // Realtime waits keep the sequence running even when Time.timeScale is 0; the 4 seconds
        // include the 0.5 second slide-in.
        yield return new WaitForSecondsRealtime(4);
        iTween.MoveTo(TileBackground.gameObject, iTween.Hash("easeType", iTween.EaseType.easeInSine, "y", hiddenNotificationPosition, "islocal", true, "time", 0.5f));
        // One second covers the 0.5 second slide-out before the tile is deactivated.
        yield return new WaitForSecondsRealtime(1);
        TileBackground.gameObject.SetActive(false);
        List<string> trophiesNotificationsQueue = GameData.Instance.GetTrophiesNotificationsQueue();
        // Cleared before the next step so that, with an empty queue, later triggers can start a
        // new animation.
        noficationsAnimationCoroutine = null;
        if (trophiesNotificationsQueue.Count > 0)
        {
            // Drops the entry just shown from the list returned by GameData.
            trophiesNotificationsQueue.RemoveAt(0);
        } 
        if (trophiesNotificationsQueue.Count > 0)
        {
            noficationsAnimationCoroutine = StartCoroutine(showNotificationAnimation(trophiesNotificationsQueue[0]));
        }
    }
}
