// Stand-in for the MNPopup native dialog plugin: Show prints the popup and keeps it in MNPopup.Shown,
// where the start chooses one of its actions (the harness part: Shown, Title, Message, Actions, Choose).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MNPopup
{
    public static MNPopup Shown;

    public string Title, Message;
    private readonly List<KeyValuePair<string, Action>> actions = new List<KeyValuePair<string, Action>>();
    private readonly List<Action> dismissListeners = new List<Action>();

    public MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    public IEnumerable<string> Actions { get { return actions.Select(a => a.Key); } }

    public void AddAction(string title, Action action) { actions.Add(new KeyValuePair<string, Action>(title, action)); }

    public void AddDismissListener(Action listener) { dismissListeners.Add(listener); }

    public void Show()
    {
        Debug.Log("[popup] " + Title + ": " + Message + string.Concat(Actions.Select(a => " [" + a + "]")));
        Shown = this;
    }

    // An action name the popup does not have dismisses it without an action.
    public void Choose(string action)
    {
        if (Shown == this) Shown = null;
        foreach (var a in actions.Where(a => a.Key == action)) a.Value?.Invoke();
        foreach (var listener in dismissListeners) listener?.Invoke();
    }
}
