/*
 * Describes one showdown's timing against DE.serverNow. The showdown ends at startDate + duration,
 * and players may join during the first timeToJoin after the start. The derived properties are
 * marked DEObjectData_DontSerialize, so only the stored fields are saved.
 */
using System;

public class DEShowdown
{
    public DEShowdown()
    {
    }
    
    public DateTime startDate;
    public TimeSpan duration;
	
    [DEObjectData_DontSerialize]
    public DateTime endDate {
        get {
            return startDate.Add(duration);
        }
    }
    
    [DEObjectData_DontSerialize]
    public TimeSpan timeLeftToJoin
    {
        get {
            TimeSpan timeSinceStart = DE.serverNow.Subtract(startDate);
                
            // For example, with timeToJoin of 2h and a start 30 minutes ago, 1h30 is left. The
            // value goes negative once the window has passed.
            return timeToJoin.Subtract(timeSinceStart);
        }
    }
	
    public int powerStepAtEnd = 0;
    public int loopCount = 0;
    
    public int currentLoop = 0;
    public int seasonNumber = 0;
    
    public int startingSkulls;
    
    public TimeSpan timeToJoin;
    
    public bool HasEnded()
    {
        return DE.serverNow >= endDate;
    }
    
    public bool PlayersCanJoin()
    {
        return timeLeftToJoin > TimeSpan.Zero;
    }
    
    public TimeSpan timeToEnd
    {
        get {
            TimeSpan timeToEnd = endDate.Subtract(DE.serverNow);
		
            // Clamped to zero once the end time has passed, unlike timeLeftToJoin.
            if (timeToEnd.TotalMinutes < 0)
            {
                return TimeSpan.Zero;	
            }
				
            return timeToEnd;
        }
    }
}
