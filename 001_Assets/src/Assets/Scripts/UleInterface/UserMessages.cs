using System.Collections.Generic;

/// <summary>
/// Short messages for the player ("not enough gold", "upgrade complete", ...). The on-screen group
/// (UIGroup_UserMessages) installs itself as the handler; messages reported while no handler is installed
/// wait in a queue and are shown as soon as one is.
/// </summary>
public static class UserMessages
{
	public delegate void MessageHandler(string message, bool allowRepetitions);
	public delegate void ClearHandler();

	private struct Pending
	{
		public string message;
		public bool allowRepetitions;
	}

	private static readonly Queue<Pending> pending = new Queue<Pending>();
	private static MessageHandler _messageHandler;

	/// <summary>
	/// While false, reports are dropped (loading, replays, background work).
	/// </summary>
	public static bool enabled = true;

	public static ClearHandler clearHandler;

	public static MessageHandler messageHandler
	{
		get { return _messageHandler; }
		set
		{
			_messageHandler = value;
			while (_messageHandler != null && pending.Count > 0)
			{
				Pending p = pending.Dequeue();
				_messageHandler(p.message, p.allowRepetitions);
			}
		}
	}

	public static void Report(string message, bool allowRepetitions = true)
	{
		if (!enabled || message == null || message.Length == 0)
		{
			return;
		}
		if (_messageHandler != null)
		{
			_messageHandler(message, allowRepetitions);
		}
		else
		{
			pending.Enqueue(new Pending() { message = message, allowRepetitions = allowRepetitions });
		}
	}

	/// <summary>
	/// Reports the text with this id (UIText).
	/// </summary>
	public static void ReportId(string textId, bool allowRepetitions = true)
	{
		Report(Priralin.UIText.Get(textId), allowRepetitions);
	}

	public static void Clear()
	{
		pending.Clear();
		if (clearHandler != null)
		{
			clearHandler();
		}
	}
}
