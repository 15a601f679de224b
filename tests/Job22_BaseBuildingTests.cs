/*
 * Builds a base scene by hand and drives the base-building controller through two flows: paying
 * crystals to start a building and spending a gem to finish it, and resolving automatic attacks
 * against an undefended base. Each test calls OpenBase first. It starts a fresh profile, registers
 * the slot prefab and config data the controller loads, and runs frames until the controller
 * reports that its start has finished. Both tests then act on controller.SlotList and read the
 * saved base data back.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Job22_BaseBuildingTests
{
    static GameObject Child(GameObject parent, string name, params System.Type[] components)
    {
        // Passing the component types adds them at creation; SetParent with false keeps the
        // child's local position rather than its world one.
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// The base scene as the engine would load it: the config singleton with its data
    /// (Config/BaseBuilding/BaseBuildingConfig), the slot prefab with its activity handler, the back-button and
    /// notification managers, and the controller named "BaseController".
    /// </summary>
    internal static BaseController OpenBase(bool tutorialSeen)
    {
        GameRun.Start(GameRun.NewProfileFolder());
        GameData.Instance.GetBaseBuilderData().TutorialSeen = tutorialSeen;

        var slot = EngineLoop.CreatePrefab("StandardSlot");
        slot.AddComponent<MeshRenderer>();
        var handler = slot.AddComponent<BaseSlotActivityHandler>();
        handler.TimeLeftGroup = Child(slot, "TimeLeft");
        handler.TimeText = Child(handler.TimeLeftGroup, "Text", typeof(Text)).GetComponent<Text>();
        handler.TimeFillImage = Child(handler.TimeLeftGroup, "Fill", typeof(Image)).GetComponent<Image>();
        // Registering under this resources path makes loading that path return this prefab, so it
        // must happen before the controller below starts.
        Resources.Register("Prefabs/BaseBuilding/StandardSlot", slot);

        var configObject = new GameObject("BaseBuildingConfig");
        // The object is inactive while the component is added, so the component's Awake and
        // OnEnable run only on reactivation, after FromJsonOverwrite has filled its fields from
        // the config text.
        configObject.SetActive(false);
        JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Config/BaseBuilding/BaseBuildingConfig").text, configObject.AddComponent<BaseBuildingConfig>());
        configObject.SetActive(true);

        new GameObject("AndroidBackButtonManager", typeof(AndroidBackButtonManager));
        new GameObject("PushNotificationsManager", typeof(PushNotificationsManager));
        var controller = new GameObject("BaseController").AddComponent<BaseController>();
        controller.BuildingCompletedLightEffectPrefab = EngineLoop.CreatePrefab("BuildingCompletedLight");
        // The controller's start spans frames; three are run, and the assertion stops the test
        // here if the start has not finished.
        EngineLoop.RunFrames(3);
        Assert.True(controller.ControllerFinishedStart);
        return controller;
    }

    static BaseBuildingPanel Panel(BaseBuildingType type, int crystals)
    {
        var panel = new GameObject("UpgradePanel").AddComponent<BaseBuildingPanel>();
        panel.SetBuildingType(type);
        panel.SetCrystalsAmount(crystals);
        return panel;
    }

    [Fact]
    public void BuildingOnASlotCostsCrystalsAndGemsFinishItAtOnce()
    {
        var controller = OpenBase(true);
        // The loaded config gives this base two slots, and index 1 is the second.
        Assert.Equal(2, controller.SlotList.Count);
        GameData.Instance.addCrystals(80, "test");
        GameData.Instance.addGems(10, "test", false);
        int gems = GameData.Instance.getGems();

        controller.SetSlotIndexSelectedByPlayer(1);
        // The panel charges the crystal amount it was given. The 80 added less 50 leaves the 30
        // asserted below, so the new profile starts with no crystals.
        Panel(BaseBuildingType.BUILDING_STANDARD_B, 50).BuildPressed();
        EngineLoop.RunFrames(2);

        var slot = controller.SlotList[1];
        Assert.Equal(BaseSlotState.STATE_BUILDING, slot.State);
        Assert.Equal(BaseBuildingType.BUILDING_STANDARD_B, slot.BuildingType);
        // The build length for this type comes out as 600 between the start and end timestamps.
        Assert.Equal(600, slot.BuildTimeEnd - slot.BuildTimeStart);
        Assert.Equal(30, GameData.Instance.getCrystals());

        // Finishing at once costs one gem, raises the slot to level 1, resets the being-built
        // index to -1 and writes the slot into the saved base data, which is read back below.
        controller.InstantUpgradeBuilding();
        Assert.Equal(BaseSlotState.STATE_COMPLETE, slot.State);
        Assert.Equal(1, slot.Level);
        Assert.Equal(gems - 1, GameData.Instance.getGems());
        Assert.Equal(-1, controller.SlotBeingBuiltIndex);
        var saved = GameData.Instance.GetBaseBuilderData().GetSlot(1);
        Assert.Equal(1, saved.Level);
        Assert.Equal(BaseSlotState.STATE_COMPLETE, saved.State);
    }

    [Fact]
    public void UndefendedBaseLosesAutoResolvedAttacksAndItsBuildingIsDamaged()
    {
        var controller = OpenBase(true);
        controller.SetSlotIndexSelectedByPlayer(0);
        controller.StartBuilding(BaseBuildingType.BUILDING_STANDARD_B);
        // Starting and completing directly gives slot 0 a finished building with 100 maximum
        // health before any attack.
        controller.CompleteBuilding(true);
        var slot = controller.SlotList[0];
        Assert.Equal(100f, slot.MaxHealth);
        int coins = GameData.Instance.getCoins();

        // With no defences, all three generated attacks are lost, and only slot 0, the one with a
        // building, is listed as damaged.
        var results = controller.GenerateAutoAttackResults(3);
        Assert.Equal(0, results.Won);
        Assert.Equal(3, results.Lost);
        Assert.Equal(new[] { 0 }, results.DamagedSlots);

        // Applying the results halves the building's health from 100 to 50 and pays no coins for
        // losses. It also stamps the resolve time within the last five seconds and leaves no
        // outstanding results.
        controller.FinishAttackFromMenu();
        Assert.Equal(50f, slot.CurrentHealth);
        Assert.Equal(coins, GameData.Instance.getCoins());
        Assert.InRange(GameData.Instance.GetBaseBuilderData().LastAttackResolvedTime, Utils.getSystemTimestamp() - 5, Utils.getSystemTimestamp());
        Assert.Equal(0, controller.GetOutstandingAttackResultsCount());
    }
}
