/*
 * Times named, nestable code sections and the interval between report calls, and formats the
 * results as text for an on-screen debug label. StartSection pushes a name onto a stack and starts
 * a timer keyed by the full slash-joined path. EndSection stops that timer and pops the name, so
 * the two calls must pair up like brackets. Each section keeps its latest duration and a peak that
 * GetReport rolls over about every two seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// The ProfilerSectionData class stores the current performance data for a section (like a single iteration)
	/// and the greatest-seen data for a section, for each 2 seconds.
	/// </summary>
	class ProfilerSectionData 
	{
		private float start;
		private float current;
		/// <summary>
		/// Peak duration in the window still being measured; greatest holds the peak of the last
		/// finished window, which AsFormattedString shows in brackets.
		/// </summary>
		private float tmpGreatest;
		private float greatest;

		public void Start(float realtimeSinceStartup) 
		{
			start = realtimeSinceStartup;
		}
		
		public void End(float realtimeSinceStartup) 
		{
			current = realtimeSinceStartup - start;
			if (current > tmpGreatest) {
				tmpGreatest = current;
			}
		}
		
		public void Refresh() 
		{
			greatest = tmpGreatest;
			tmpGreatest = 0;
		}
		
		public float GetCurrent() 
		{
			return current;
		}
		
		public float GetGreatest() 
		{
			return greatest;
		}

		public string AsFormattedString()
		{
			return GetCurrent().ToString("N3") + "(" + GetGreatest().ToString("N3") + ")";
		}
	}

	public class Profiler
	{
		private static Dictionary<string, ProfilerSectionData> sectionTimes = new Dictionary<string,ProfilerSectionData>();
		private static List<string> sectionNameStack = new List<string>();
		public static DateTime lastRefresh = DateTime.MinValue;
		private static ProfilerSectionData frameTime = new ProfilerSectionData ();
		
		public static bool enabled {
			get
			{
				return PlayerPrefs.GetInt("Priralin.Profiler.Enabled", 0) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("Priralin.Profiler.Enabled", value ? 1 : 0);

			}
		}

		public static void StartSection(string sectionName) 
		{
			if (enabled) 
			{
				sectionNameStack.Add(sectionName);
				string fullSectionName = CurrentSectionFullName();
				if (!sectionTimes.ContainsKey (fullSectionName)) 
				{
					sectionTimes [fullSectionName] = new ProfilerSectionData ();
				}
				sectionTimes [fullSectionName].Start (Time.realtimeSinceStartup);
			}
		}
		
		/// <summary>
		/// Gives each open name a leading slash and joins them, e.g. stack ["Update", "AI"] gives
		/// "/Update/AI"; an empty stack gives an empty string.
		/// </summary>
		private static string CurrentSectionFullName() 
		{
			string fullSectionName = string.Empty;
			for (int i = 0; i < sectionNameStack.Count; i++) 
			{
				fullSectionName = fullSectionName + "/" + sectionNameStack[i];
			}
			return fullSectionName; 
		}
		
		/// <summary>
		/// Must follow a matching StartSection: with no open section the path is empty and the
		/// dictionary lookup throws.
		/// </summary>
		public static void EndSection() 
		{
			if (enabled) 
			{
				float endTime = Time.realtimeSinceStartup;
				string fullSectionname = CurrentSectionFullName ();
				sectionTimes [fullSectionname].End (endTime);
				sectionNameStack.RemoveAt (sectionNameStack.Count - 1);
			}
		}

		public static string GetReport()
		{
			bool updateVisibility = false;
			string info;
			// Rolls the peaks over once more than two seconds have passed; the first call always
			// does, since lastRefresh starts at DateTime.MinValue.
			if ((DateTime.Now - lastRefresh).TotalSeconds > 2) 
			{
				updateVisibility = true;
				lastRefresh = DateTime.Now;
				frameTime.Refresh ();
			}

			info = "== ZALLAFENProfiler information ==\n";

			// Frame time is the span since the previous GetReport, so it covers one frame only
			// when the report is drawn every frame.
			frameTime.End (Time.realtimeSinceStartup);
			info = info + "Frame time=" + frameTime.AsFormattedString() + "\n";
			frameTime.Start (Time.realtimeSinceStartup);

			foreach (KeyValuePair<string, ProfilerSectionData> kvp in sectionTimes) 
			{
				info = info + kvp.Key + " " + kvp.Value.AsFormattedString() + "\n";
				
				// Refreshing after the line is printed means this report still shows the previous
				// window's peak.
				if (updateVisibility) 
				{
					kvp.Value.Refresh ();
				}
			}
			return info;
			
		}

		public static void DebugMenuOption(out string buttonText, bool pressed, ref string text) 
		{
			if (pressed) 
			{
				enabled = !enabled;
			}
			
			if (enabled) {
				buttonText = "Profiler ON";
			} else {
				buttonText = "Profiler OFF";
			}
		}

		/// <summary>
		/// display debug info at bottom right corner of screen
		/// </summary>
		public static void DrawInfo() 
		{
			string info = GetReport();

			int width = 600;
			int height = 400;
			DebugGUI.Label(new Rect(Screen.width - width, Screen.height - height, width, height), info);
		}
	}
}
