// Stand-in for the mobile native plugin's MNPopup (a native OS dialog): no native dialog here; a shown popup keeps its buttons and
// listeners, and with no one to press them it stays open.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MNPopup
{
    public MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public string Title { get; }
    public string Message { get; }
    public List<KeyValuePair<string, Action>> Actions { get; } = new List<KeyValuePair<string, Action>>();
    public List<Action> DismissListeners { get; } = new List<Action>();

    public void AddAction(string title, Action action) { Actions.Add(new KeyValuePair<string, Action>(title, action)); }

    public void AddDismissListener(Action listener) { DismissListeners.Add(listener); }

    public void Show()
    {
        Debug.Log("MNPopup: " + Title + ": " + Message);
    }
}
