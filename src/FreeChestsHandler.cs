/*
 * Keeps two free-chest entries in GameData filled and timed. InitFreeChests builds a spawn-delay
 * table from a remote comma list, creates two chests when fewer are stored, and binds the entries
 * to the FreeChest slots. Refresh runs on init, enable and disable: it swaps any opened chest for
 * a new one, saves, and reschedules the menu and local push notifications. InitFreeChests must run
 * before any Refresh that replaces a chest, because _spawnTimes is only built there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FreeChestsHandler : MonoBehaviour
{
    public MenuNavigationBar menuNavigationBar;

    public FreeChest[] FreeChests;

    public Material readyChestMaterial;
    public Material grayedChestMaterial;

    private List<int> _spawnTimes;

    private void Awake()
    {
        // The assigned material is copied before tinting so the shared asset stays unchanged.
        grayedChestMaterial = new Material(grayedChestMaterial);
        grayedChestMaterial.color = new Color(0.15f, 0.83f, 1f);
    }

    public void InitFreeChests()
    {
        string[] spawnSettings = SWRVE.GetResourceAttribute<string>("FreeChests", "SpawnTimes", "5,15,30,60,240").Split(',');
        // The leading 0 gives the first chest ever created no wait.
        _spawnTimes = new List<int> { 0 };
        _spawnTimes.AddRange(Array.ConvertAll(spawnSettings, int.Parse));

        List<FreeChestData> chestsData = GameData.Instance.GetFreeChests();
        // With fewer than two entries the list is reset to two new chests; lists longer than two
        // are left as they are.
        if (chestsData.Count < 2)
        {
            chestsData.Clear();
            for (int i = 0; i < 2; i++)
            {
                chestsData.Add(CreateNewChest());
            }
            GameData.Instance.savePlayerData();
        }

        // Refresh already schedules notifications when it replaces a chest, so this call covers
        // only the case where nothing was opened.
        if (!Refresh())
        {
            ScheduleNotifications();
        }

        FreeChests[0].FreeChestData = chestsData[0];
        FreeChests[1].FreeChestData = chestsData[1];
    }

    private void OnEnable()
    {
        Refresh();
        if (!ShopManager.Instance.IsInitialized())
        {
            ShopManager.Instance.ForceShopInitialize();
        }
    }

    private void OnDisable()
    {
        // Unity's bool check is false when GameData is missing or destroyed, so Refresh is skipped
        // then.
        if (GameData.Instance)
        {
            Refresh();
        }
    }

    private void ScheduleNotifications()
    {
        int timeToNextChest = GameData.Instance.GetClosestFreeChestInSeconds();
        // No notification is scheduled when no chest is pending or one is already due.
        if (timeToNextChest <= 0)
        {
            return;
        }
        // The menu update is set for one second after the chest unlocks.
        menuNavigationBar.ScheduleUpdateNotifications(timeToNextChest + 1);
        PushNotificationsManager.Instance.ScheduleLocalNotification(LocalPushNotificationIds.NOTIFY_CHEST, TimeSpan.FromSeconds(timeToNextChest), "Space Pioneer", Localizer.text("MESSAGE_24"));
    }

    public bool Refresh()
    {
        List<FreeChestData> chestsData = GameData.Instance.GetFreeChests();

        bool hasOpened = false;
        for (int i = 0; i < 2; i++)
        {
            if (!chestsData[i].isOpened)
            {
                continue;
            }

            FreeChest slot = FreeChests[i];

            FreeChestData data = CreateNewChest();
            chestsData[i] = data;
            slot.FreeChestData = data;
            hasOpened = true;
        }

        if (!hasOpened)
        {
            return false;
        }

        GameData.Instance.savePlayerData();
        ScheduleNotifications();
        return true;
    }

    private FreeChestData CreateNewChest()
    {
        // The unlock time is now plus a delay picked by the lifetime chest count, which is
        // incremented afterwards.
        FreeChestData data = new FreeChestData(Utils.getSystemTimestamp() + GetTimeInterval(GameData.Instance.GetTotalFreeChests()));
        GameData.Instance.IncreaseTotalFreeChests();
        return data;
    }

    /// <summary>
    /// Counts past the table use the last entry. With the default table {0,5,15,30,60,240}, count 3
    /// gives 30*60 = 1800 s, and count 9 is clamped to 5, giving 240*60 = 14400 s.
    /// </summary>
    private int GetTimeInterval(int counter)
    {
        if (counter >= _spawnTimes.Count)
        {
            counter = _spawnTimes.Count - 1;
        }
        return _spawnTimes[counter] * 60;
    }
}
