using System;

using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// Used for showing debug information and troubleshooting information on a device without the aid of a computer.
	/// </summary>
	public class Log 
	{
		/// <summary>
		/// position on screen
		/// </summary>
		public enum LogAlignment
		{
			TopLeft, TopMiddle, TopRight, Left, Middle, Right, BottomLeft, BottomMiddle, BottomRight
		}
		
		/// <summary>
		/// determines width and height of log box
		/// </summary>
		public enum LogSize
		{
			/// <summary>
			/// see relativeHeight and relativeWidth
			/// </summary>
			Relative, 
			
			/// <summary>
			/// full screen width, use relativeHeight
			/// </summary>
			Wide, 
			
			/// <summary>
			///  full screen height, use relativeWidth
			/// </summary>
			Tall, 
			
			/// <summary>
			/// covers full screen
			/// </summary>
			Full
		}

		// these values determine the size of the log if using LogSize.Relative
		private static float relativeWidth = 0.5f; // percent of screen width
		private static float relativeHeight = 0.33f; // percent of screen height

		// spacing for lines from edges of log box
		private static float border = 5;
		private static float borderTimesTwo = border * 2;

		// defaults
		private static LogAlignment alignment = LogAlignment.TopMiddle;
		private static LogSize size = LogSize.Relative;
		
		private static int MAX_MESSAGES = 100; // maximum number of messages to keep in log

		/// <summary>
		/// title displayed on log box when displayed
		/// </summary>
		private static string title = "LOG";

		private static Rect boxRect; // rect for log box
		private static Rect previousRect; // used to determine when to refresh log lines
		private static float lineHeight = 0; // height of lines in log, set in DrawLog()
		
		private static bool needsToRecompute = false; // when set to true the lines are recomputed on the next draw
		
		//pre-computed array of wrapped lines for quick rendering
		private static Queue<Message> messages = new Queue<Message>(); // message queue
		private static Queue<Message> lines = new Queue<Message>(); // computed lines of text
		
		public static bool enabled = false; // is the log showing?

		private struct Message
		{
		    public string str;
		    public Color color;
		}
		
		static Log()
		{
			// read previous settings from disk
			int i = PersistentData.GetInt("Priralin.Log_alignment", (int) LogAlignment.TopLeft);
			alignment = (LogAlignment) i;
			
			i = PersistentData.GetInt("Priralin.Log_size", (int) LogSize.Relative);
			size = (LogSize) i;
		}
		
		public static void PrintStackTrace()
		{
			Print(Environment.StackTrace);
		}
		
		/// <summary>
		/// Prints a line to the debug log, will be split into multiple lines based on newlines.
		/// </summary>
		/// <param name='message'>
		/// Message printed if log is displayed
		/// </param>
		public static void Print(string message)
		{
			Print(message, Color.white);
		}
		
		/// <summary>
		/// Prints a line to the debug log, will be split into multiple lines based on newlines but not
		/// line length. 
		/// </summary>
		/// <param name='message'>
		/// Message printed if log is displayed.
		/// </param>
		/// <param name='color'>
		/// Color used when displaying message.
		/// </param>
		public static void Print(string message, Color color)
		{
			TimeSpan uptime = TimeSpan.FromSeconds(Time.realtimeSinceStartup);
			int milliseconds = uptime.Milliseconds;
			if (milliseconds > 100)
			{
				milliseconds = milliseconds / 10;
			}
			string timeString = string.Format("[{0:00}:{1:00}:{2:00}]", uptime.Minutes, uptime.Seconds, milliseconds);
			using (StringReader reader = new StringReader(message))
			{
			    string line = string.Empty;
			    do {
			    	line = reader.ReadLine();
			        if(line != null) {
						Message m;
						m.str = timeString + " " + line;
						m.color = color;
						messages.Enqueue(m);
						if (messages.Count > MAX_MESSAGES)
						{
							messages.Dequeue();
						}
						timeString = string.Empty;
			        }
			    } while (line != null);
			}

			needsToRecompute = true;
		}
		
		/// <summary>
		/// shows or hides log
		/// </summary>
		public static void DebugMenuOption(out string buttonText, bool pressed) 
		{
			int i = PersistentData.GetInt("Priralin.Log_enabled", 0);
			enabled = i == 1 ? true : false;
			if (pressed) 
			{
				enabled = !enabled;
				
				i = enabled ? 1 : 0;
				PersistentData.SetInt("Priralin.Log_enabled", i);
			}		
			
			if (enabled) {
				buttonText = "Log ON";
			} else {
				buttonText = "Log OFF";
			}
			
			needsToRecompute = true;
		}
		
		/// <summary>
		/// cycles through LogAlignment values as options are tapped
		/// </summary>
		public static void DebugMenuAlignmentOption(out string buttonText, bool pressed)
		{
			if (pressed) 
			{
				alignment = (LogAlignment)( ((int)alignment) + 1 );
				if ((int) alignment > (int) LogAlignment.BottomRight) 
				{
					alignment = LogAlignment.TopLeft;
				}
			}
			PersistentData.SetInt("Priralin.Log_alignment", (int) alignment);

			buttonText = "Log " + alignment;
			
			needsToRecompute = true;
		}
		
		/// <summary>
		/// cycles through LogSize values as options are tapped
		/// </summary>
		public static void DebugMenuSizeOption(out string buttonText, bool pressed)
		{
			if (pressed) {
				size = (LogSize)(((int)size) + 1);
				if ((int) size > (int) LogSize.Full) 
				{
					size = LogSize.Relative;
				}
			}
			PersistentData.SetInt("Priralin.Log_size", (int) size);
			
			buttonText = "Log " + size;
			needsToRecompute = true;
		}
		
		public static void DrawLog()
		{
			boxRect = new Rect();

			lineHeight = UnityEngine.GUI.skin.label.CalcSize(new GUIContent("A")).y;

			// Width and height of screen
			float screenWidth = Screen.width;
			float screenHeight = Screen.height;
			
			// computed Widths and Heights of log box if it is to be in one of the 9 locations on screen
			float computedWidth = screenWidth * relativeWidth; 
			float computedHeight = screenHeight * relativeHeight;
			float middleLeft = (screenWidth - computedWidth) / 2;
			float middleTop = (screenHeight - computedHeight) / 2;		
			float rightSide = screenWidth - computedWidth;
			float bottomTop = screenHeight - computedHeight;
			
			// based on size and position parameters, boxRect is set
			switch (size) 
			{
			case LogSize.Relative :
				switch (alignment) 
				{
				case LogAlignment.TopLeft :
					boxRect.Set(0, 0, computedWidth, computedHeight);
					break;
				case LogAlignment.TopMiddle :
					boxRect.Set(middleLeft, 0, computedWidth, computedHeight);
					break;
				case LogAlignment.TopRight :
					boxRect.Set(rightSide, 0, computedWidth, computedHeight);
					break;
				case LogAlignment.Left :
					boxRect.Set(0, middleTop, computedWidth, computedHeight);
					break;
				case LogAlignment.Middle :
					boxRect.Set(middleLeft, middleTop, computedWidth, computedHeight);
					break;
				case LogAlignment.Right :
					boxRect.Set(rightSide, middleTop, computedWidth, computedHeight);
					break;
				case LogAlignment.BottomLeft :
					boxRect.Set(0, bottomTop, computedWidth, computedHeight);
					break;
				case LogAlignment.BottomMiddle :
					boxRect.Set(middleLeft, bottomTop, computedWidth, computedHeight);
					break;
				case LogAlignment.BottomRight :
					boxRect.Set(rightSide, bottomTop, computedWidth, computedHeight);
					break;
				default :
					boxRect.Set(0, 0, computedWidth, computedHeight);
					break;
				}
				break;
			case LogSize.Full :
				boxRect.Set(0, 0, screenWidth, screenHeight);
				break;
			case LogSize.Wide :
				if (alignment == LogAlignment.TopLeft || alignment == LogAlignment.TopMiddle || alignment == LogAlignment.TopRight) 
				{
					boxRect.Set(0, 0, screenWidth, computedHeight);
				} 
				else if (alignment == LogAlignment.Left || alignment == LogAlignment.Middle || alignment == LogAlignment.Right) 
				{
					boxRect.Set(0, middleTop, screenWidth, computedHeight);
				} 
				else if (alignment == LogAlignment.BottomLeft || alignment == LogAlignment.BottomMiddle || alignment == LogAlignment.BottomRight) 
				{
					boxRect.Set(0, bottomTop, screenWidth, computedHeight);
				}
				break;
			case LogSize.Tall :
				if (alignment == LogAlignment.TopLeft || alignment == LogAlignment.Left || alignment == LogAlignment.BottomLeft) 
				{
					boxRect.Set(0, 0, computedWidth, screenHeight);
				} 
				else if (alignment == LogAlignment.TopMiddle || alignment == LogAlignment.Middle || alignment == LogAlignment.BottomMiddle) 
				{
					boxRect.Set(middleLeft, 0, computedWidth, screenHeight);
				} 
				else if (alignment == LogAlignment.TopRight || alignment == LogAlignment.Right || alignment == LogAlignment.BottomRight) 
				{
					boxRect.Set(rightSide, 0, computedWidth, screenHeight);
				}
				break;
			}

			// draw the box, based on the size and location parameters above
			DebugGUI.Box(boxRect, title);
			
			if (previousRect != boxRect || needsToRecompute) 
			{
				// after a change in rect, the lines are looped over again
				Recompute();
				needsToRecompute = false;
			}
			
			Message[] messagesArray = new Message[lines.Count];
			lines.CopyTo(messagesArray, 0);
			
			int i = 0;
			for (int j = 0; j < messagesArray.Length; j++) {
				Message m = messagesArray[j];
				DebugGUI.Label(new Rect(boxRect.xMin + border, (boxRect.yMax - lineHeight) - (lineHeight * i), boxRect.width, lineHeight), m.str, m.color, Color.black);
				i++;
			}
			
			previousRect = boxRect;
		}

		/// <summary>
		/// goes back through the messages from the newest message to the 
		/// oldest, splitting into lines as long as there is room on screen.
		/// </summary>
		private static void Recompute() 
		{
			float height = 0;
			lines.Clear();

			Message[] ms = messages.ToArray();
			for (int i = ms.Length - 1; i >= 0; i--) {
				Message[] messageLines = MessageToLines(ms[i], (boxRect.width - 1) - borderTimesTwo);
				for (int j = 0; j < messageLines.Length; j++) {
					lines.Enqueue(messageLines[j]);
					height += lineHeight;
				}
				
				if (height > (boxRect.height - border)) 
				{
					break;
				}
			}
		}
		
		/// <summary>
		/// split message into multiple lines based on width of message
		/// </summary>
		/// <returns>
		/// An array of messages, each message parameter the same, but str parameter is now a line from the message.
		/// </returns>
		/// <param name='message'>
		/// full message to be sliced into pieces.
		/// </param>
		/// <param name='width'>
		/// Width at which message pieces should not exceed (maximum size of message pieces).
		/// </param>
		private static Message[] MessageToLines(Message message, float width) 
		{
			List<Message> ms = new List<Message>();
			
			int i = 0;
			string line = string.Empty;
			
			while (i < message.str.Length) 
			{
				string tmp = line += message.str[i];
				Vector2 v = UnityEngine.GUI.skin.label.CalcSize(new UnityEngine.GUIContent(tmp));
				if (v.x > width) {
					Message m;
					m.str = tmp;
					m.color = message.color;
					ms.Add(m);
					line = string.Empty;
				} else {
					line = tmp;
				}
				i++;
				
				if (i >= message.str.Length && line.Length > 0) {
					Message m;
					m.str = line;
					m.color = message.color;
					ms.Add(m);
				}
			}

			ms.Reverse();

			return ms.ToArray();
		}
	}
}
