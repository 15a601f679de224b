/*
 * Keeps one instance that survives scene loads and holds a stack of back-button actions, with the
 * newest one mirrored into GameData. Callers push an action with SetAndroidBackButton and pop with
 * a null argument. Every scene load empties the stack and clears the GameData action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AndroidBackButtonManager : MonoBehaviour
{

	private static AndroidBackButtonManager instance;
	//	You need an instance for creating a singleton which is accessable through the hole game for further use.
	private List<Action> AndroidBackButtonQue = new List<Action>();
	//set up event queue to call Android back key event 
	public static AndroidBackButtonManager Instance
	{
		get { return instance; }
	}

	private void Awake()
	{
		// A second copy, for example from reloading the scene that created the first, destroys its
		// whole GameObject so the first instance stays.
		if (instance != null && instance != this)
		{
			Destroy(this.gameObject);
			return;
		}
		else
		{
			instance = this;
		}
		DontDestroyOnLoad(this.gameObject);
	}

	private void OnEnable()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;
	}


	private void OnApplicationQuit()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}


	void OnSceneLoaded(Scene CurrentScene, LoadSceneMode mode)
	{
		ClearAndroidBackButton();
	}

	public void ClearAndroidBackButton()
	{
		AndroidBackButtonQue = new List<Action>();
		GameData.Instance.setAndroidBackButtonAction(null);
	}
	public void SetAndroidBackButton(Action ActionToBind)
	{
		if (ActionToBind != null)
		{
			AndroidBackButtonQue.Add(ActionToBind);
			GameData.Instance.setAndroidBackButtonAction(ActionToBind);

		}
		else
		{
			// A null argument pops the newest action. The one below it becomes current again, or
			// GameData gets null once the stack is empty.
			int count = AndroidBackButtonQue.Count - 1;
			if (count >= 0)
			{
				AndroidBackButtonQue.RemoveAt(count);
			}

			if (AndroidBackButtonQue.Count == 0)
			{
				GameData.Instance.setAndroidBackButtonAction(null);
			}
			else
			{
				GameData.Instance.setAndroidBackButtonAction(AndroidBackButtonQue[AndroidBackButtonQue.Count - 1]);
			}
		}
	}
}
