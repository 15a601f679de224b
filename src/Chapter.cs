/*
 * Chapter config asset holding its missions, boss fights, background and unlock star count. Every
 * active-scene change refreshes the star count from a SWRVE resource attribute.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "Chapter", menuName = "Config/Galaxy/Chapter")]
public class Chapter : ScriptableObject
{
	public int StarsNeededToUnlock;
	public List<Mission> Missions;
	public List<BossFightConfig> BossFights;

	public Material BackgroundMaterial;
	public Texture BackgroundGradientPalette;

    private void OnEnable()
    {
        SceneManager.activeSceneChanged += ActiveSceneChanged;
    }

    private void ActiveSceneChanged(Scene arg0, Scene arg1)
    {
		UpdateVariables();
    }

    public void UpdateVariables()
	{
		// The asset's name is the lookup key, and the serialized value is passed as the default.
		StarsNeededToUnlock = SWRVE.GetResourceAttribute<int>("Chapter", name, StarsNeededToUnlock);
	}
}
