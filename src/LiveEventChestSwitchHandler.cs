/*
 * Turns chest objects on or off by index or by id match, and for indexes in the second half of
 * Chests also poses the matching opened-chest model at a set animation time. All chests are hidden
 * on Start and whenever the component is disabled.
 */
using UnityEngine.UI;
using UnityEngine;

public class LiveEventChestSwitchHandler : MonoBehaviour
{

	public GameObject[] Chests;
	public GameObject[] ChestsOpened;

	public float[] ChestsOpenedTimePoints;

	public string[] Ids;
	public Texture[] RenderTextures;

	public void SetChest(int Index, bool State)
	{
		Chests[Index].SetActive(State);
		// Indexes in the upper half map onto ChestsOpened: with 6 chests, index 4 poses
		// ChestsOpened[1] at ChestsOpenedTimePoints[1].
		if (Index >= Chests.Length / 2)
		{
			int openedIndex = Index - Chests.Length / 2;
			Animation a1 = ChestsOpened[openedIndex].GetComponent<Animation>();
			a1.clip.SampleAnimation(ChestsOpened[openedIndex], ChestsOpenedTimePoints[openedIndex]);
		}
	}

	public int SetChestByName(string Name, bool State)
	{
		// This is a case-insensitive substring match. The first matching Id wins and its index is
		// returned, or -1 if none matches.
		for (int i = 0; i < Ids.Length; i++)
		{
			if (Ids[i].ToLower().Contains(Name.ToLower()))
			{
				SetChest(i, State);
				return i;
			}
		}
		return -1;
	}

	public void HideAllChests()
	{
		for (int i = 0; i < Chests.Length; i++)
		{
			Chests[i].SetActive(false);
		}
	}

	public void OnDisable()
	{
		HideAllChests();
	}

	public void Start()
	{
		HideAllChests();
	}

}
