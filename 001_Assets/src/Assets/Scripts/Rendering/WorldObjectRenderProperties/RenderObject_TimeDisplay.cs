/*
 * Text display of remaining time for map objects. SimplifiedTimeDisplay picks the largest whole
 * unit and pairs it with a localized label. TimeSpanToUserFriendlyString builds compact "d/h/m/s"
 * strings. SetTimeLeft writes the latter into the label, and subclasses decide when the label
 * exists.
 */
using System;
using UnityEngine;
using Priralin;

public class RenderObject_TimeDisplay : RenderObject_Text {

	public RenderObject_TimeDisplay( DEObject obj ) : base( obj ) {
	}

	/// <summary>
	/// Uses the plural label from 2 units up and "1" with the singular label from 1 up, and casts
	/// truncate. So 50 hours (2.08 days) gives "2" with time_days, and 90 minutes gives "1" with
	/// time_hour. Anything under a minute becomes whole seconds.
	/// </summary>
	public static void SimplifiedTimeDisplay( TimeSpan timeSpan, out string partA, out string partB ) {
		if ( timeSpan.TotalDays >= 2 ) {
			partB	= UIText.Get( "time_days" );
			partA	= ( (int) timeSpan.TotalDays ).ToString();
		} else if ( timeSpan.TotalDays >= 1 ) {
			partB	= UIText.Get( "time_day" );
			partA	= "1";
		} else if ( timeSpan.TotalHours >= 2 ) {
			partB	= UIText.Get( "time_hours" );
			partA	= ( (int) timeSpan.TotalHours ).ToString();
		} else if ( timeSpan.TotalHours >= 1 ) {
			partB	= UIText.Get( "time_hour" );
			partA	= "1";
		} else if ( timeSpan.TotalMinutes >= 2 ) {
			partB	= UIText.Get( "time_minutes" );
			partA	= ( (int) timeSpan.TotalMinutes ).ToString();
		} else if ( timeSpan.TotalMinutes >= 1 ) {
			partB	= UIText.Get( "time_minute" );
			partA	= "1";
		} else {
			partB	= UIText.Get( "time_seconds" );
			partA	= ( (int) timeSpan.TotalSeconds ).ToString();
		}
	}

	public static string SimplifiedTimeDisplay( TimeSpan timeSpan ) {
		string	partA, partB;
		SimplifiedTimeDisplay( timeSpan, out partA, out partB );
		return partA + " " + partB;
	}

	/// <summary>
	/// Examples: 9 days gives "9d", 3 days 5 hours gives "3d 5h", 21.5 hours gives "21h", 2 hours
	/// 15 minutes gives "2h 15m", and 45 minutes gives "45m". For 12 minutes 30 seconds it gives
	/// "12m 30s", or "12m " with includeSeconds false. Under a minute always shows seconds.
	/// </summary>
	public static string TimeSpanToUserFriendlyString( TimeSpan timeSpan, bool includeSeconds=true ) {
		if ( timeSpan.TotalDays >= 7 ) {
			return Mathf.FloorToInt( (float) timeSpan.TotalDays ) + "d";
		} else if ( timeSpan.TotalDays >= 1 ) {
			return Mathf.FloorToInt( (float) timeSpan.TotalDays ) + "d " + Mathf.FloorToInt( (float) timeSpan.TotalHours % 24 ) + "h";
		} else if ( timeSpan.TotalHours >= 20 ) {
			return Mathf.FloorToInt( (float) timeSpan.TotalHours ) + "h";
		} else if ( timeSpan.TotalHours >= 1 ) {
			return Mathf.FloorToInt( (float) timeSpan.TotalHours ) + "h " + Mathf.FloorToInt( (float) timeSpan.TotalMinutes % 60 ) + "m";
		} else if ( timeSpan.TotalMinutes >= 30 ) {
			return Mathf.FloorToInt( (float) timeSpan.TotalMinutes ) + "m";
		} else if ( timeSpan.TotalMinutes >= 10 ) {
			return 
				Mathf.FloorToInt( (float) timeSpan.TotalMinutes ) + "m " +
				( includeSeconds ? Mathf.FloorToInt( (float) timeSpan.TotalSeconds % 60 ) + "s" : string.Empty );
		} else if ( timeSpan.TotalMinutes >= 1 ) {
			return 
				Mathf.FloorToInt( (float) timeSpan.TotalMinutes ) + "m " +
				( includeSeconds ? Mathf.FloorToInt( (float) timeSpan.TotalSeconds % 60 ) + "s" : string.Empty );
		} else {
			return Mathf.FloorToInt( (float) timeSpan.TotalSeconds ) + "s";
		}
	}

	/// <summary>
	/// Does nothing until the subclass has created the draw call. A prefix, if given, goes before
	/// the time.
	/// </summary>
	protected void SetTimeLeft( TimeSpan timeSpan, string prefix=null ) {
		if ( drawCall != null ) {
			if ( prefix == null ) {
				SetText( TimeSpanToUserFriendlyString( timeSpan ) );
			} else {
				SetText( prefix + TimeSpanToUserFriendlyString( timeSpan ) );
			}
		}
	}
}
