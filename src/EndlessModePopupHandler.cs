/*
 * Hosts a popup prefab loaded from Resources: enabling the host creates it, the popup hiding
 * itself closes the host, and closing the host destroys it and can open the chest panel with the
 * reward chest. The Android back button also closes the host while it is open.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndlessModePopupHandler : MonoBehaviour
{
    public string endlessModePopupPrefabPath;
    public ChestOpeningPanelHandler chestOpeningPanel;
    public TokenCurrencyChest rewardChest;

    private GameObject _endlessModePopupPrefabInstance;

    private void Awake()
    {
        _endlessModePopupPrefabInstance = null;
    }

    private void OnEnable()
    {
        GameData.Instance.setAndroidBackButtonAction(() => { this.gameObject.SetActive(false); });

        if (_endlessModePopupPrefabInstance == null)
        {
            // Only one instance is created; the reference is not cleared on destroy, so recreation
            // relies on Unity treating a destroyed object as null.
            _endlessModePopupPrefabInstance = Instantiate(Resources.Load(endlessModePopupPrefabPath), this.transform) as GameObject;
        }
    }

    private void OnDisable()
    {
        GameData.Instance.setAndroidBackButtonAction(null);

        if (_endlessModePopupPrefabInstance != null)
        {
            Destroy(_endlessModePopupPrefabInstance);
            
            if (rewardChest != null)
            {
                chestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>() { rewardChest };
                chestOpeningPanel.SendPurchaseAnalytics = false;
                chestOpeningPanel.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        if (_endlessModePopupPrefabInstance != null && !_endlessModePopupPrefabInstance.activeSelf)
        {
            this.gameObject.SetActive(false);
        }
    }
}
