/*
 * Queues short messages for the player and shows them together in one label, dropping the oldest
 * every two seconds. Each Update registers Do and Clear as the UserMessages handlers, runs the
 * timer down and rebuilds the label text. When the queue empties, the label is removed and the
 * list is set to null, so the next Do starts fresh.
 */
using System.Collections.Generic;
using Priralin;
using UnityEngine;

public class UIGroup_UserMessages : UIGroup
{
    /// <summary>
    /// Seconds between removals of the oldest message.
    /// </summary>
    private const float messageTime = 2f;
    private float timer;
    private List<string> messages;
    private UIControl_DrawCall drawCall;

    public int countMessages {
        get {
            return messages != null ? messages.Count : 0;
        }
    }

    public UIGroup_UserMessages()
    {
    }

    public override void Shutdown()
    {
        messages = null;
        if (drawCall != null) {
            drawCall.RemoveFromTree();
        }
    }

    /// <summary>
    /// Rejects null or empty text with a warning. A message equal to the latest one is dropped
    /// unless repetitions are allowed. The timer restarts only if it had expired, so a new message
    /// does not extend the current countdown. At most five messages are kept, and the oldest are
    /// trimmed first.
    /// </summary>
    public void Do(string s, bool allowRepetitions)
    {
        if (s == null || s.Length == 0) {
            DEDebug.LogWarning("Empty message to user?");
            return;
        }
        if (messages == null) {
            messages = new List<string>();
        }
        if (!allowRepetitions && messages.Count > 0 && messages[messages.Count-1] == s) {
            return;
        }

        messages.Add(s);
        if (timer <= 0) {
            timer = messageTime;
        }
        while (messages.Count > 5) {
            messages.RemoveAt(0);
        }
    }

    void UpdateTextControl()
    {
        string text = null;
        // Consecutive equal entries, which allowRepetitions permits, are shown once; for example
        // "a","a","b" becomes "a\nb".
        for (int m=0; m<messages.Count; m++) {
            if (m > 0 && messages[m] == messages[m-1]) {
                continue;
            }
            if (text == null) {
                text = messages[m];
            }
            else {
                text = text + "\n" + messages[m];
            }
        }

        // The label control is created on first use and kept until the queue empties.
        if (drawCall == null) {
            drawCall = UISystem.CreateControl<UIControl_DrawCall>("userMessage");
            drawCall.info.zOffset = -1170f;
            Game.uiSafeArea.Add(drawCall, true, -1);
        }
        if (drawCall != null && drawCall.FindControl<UIControl_Label>(true).text != text) {
            drawCall.FindControl<UIControl_Label>(true).text = text;
        }
    }

    public override void Update()
    {
        base.Update();

        // The handlers are reassigned on every frame.
        UserMessages.messageHandler = Do;
        UserMessages.clearHandler = Clear;

        if (messages == null) {
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0 && messages.Count > 0) {
            messages.RemoveAt(0);
            timer = messageTime;
        }
        // Once empty, the control is removed and the list nulled; Clear relies on this, because it
        // only empties the list.
        if (messages.Count == 0 && drawCall != null) {
            drawCall.RemoveFromTree();
            drawCall = null;
            messages = null;
            return;
        }

        UpdateTextControl();
    }

    public void Clear()
    {
        if (messages != null) {
            messages.Clear();
        }
    }
}
