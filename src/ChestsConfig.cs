/*
 * Scene-persistent singleton that loads TokenCurrencyChest assets from Resources by name. Awake
 * keeps the first instance and destroys later duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChestsConfig : MonoBehaviour
{
    public string pathToChestsFolder = "Config/TokenCurrencyChests/";
    public List<string> chests;

    private static ChestsConfig instance;

    public static ChestsConfig Instance
    {
        get
        {
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            // A second copy destroys its whole GameObject and returns, so only the first instance
            // is kept across loads.
            Destroy(gameObject);
            return;
        }
        else
        {
            instance = this;
        }
        DontDestroyOnLoad(gameObject);
    }

    public TokenCurrencyChest GetChest(string chestName)
    {
        // The name is appended to the folder path as given. Resources.Load returns null when no
        // asset of that type is at that path.
        return Resources.Load<TokenCurrencyChest>(pathToChestsFolder + chestName);
    }
}
