using System;
using ProtoBuf;

[Serializable]
[ProtoContract]
public class DESinglePlayerLevelInfo
{
    public DESinglePlayerLevelInfo()
    {
    }
    
    [ProtoMember(1)]
    public float bestDestruction = 0.0f;
    
    [ProtoMember(2)]
    public int currency0Available = 0;
    
    [ProtoMember(3)]
    public int currency1Available = 0;
    
    [ProtoMember(4)]
    public int currency0Taken = 0;
	
	[ProtoMember(5)]
	public int currency1Taken = 0;
    
    // Single-player levels by name (level ids; the tutorial looks at the first one).
    public enum Level { CrimeCoastPier = 0 }

    public const int firstLevelId = 21;
    
    public const int maxSinglePlayerLevels = 56;
    
    public int currency0Left
    {
        get
        {
            return DEMath.Max(0, currency0Available - currency0Taken);
        }
    }
    
    public int currency1Left
    {
        get
        {
            return DEMath.Max(0, currency1Available - currency1Taken);
        }
    }
    
    public static int LevelIdToGameStateId(int levelId)
    {
        if (!IsValidLevelId(levelId))
        {
            DEDebug.LogErrorWithStackTrace("Invalid level id: " + levelId);
            return -1;
        }
        
        return levelId + firstLevelId;
    }
    
    public static bool IsSinglePlayerLevel(int gameStateId)
    {
        return gameStateId >= firstLevelId && gameStateId <= firstLevelId + maxSinglePlayerLevels;
    }
    
    public static bool IsValidLevelId(int levelId)
    {
        return levelId >= 0 && levelId < maxSinglePlayerLevels;
    }

    public DESinglePlayerLevelInfo GetCopy()
    {
        return new DESinglePlayerLevelInfo()
        {
            bestDestruction = bestDestruction,
            currency0Available = currency0Available,
            currency1Available = currency1Available,
            currency0Taken = currency0Taken,
            currency1Taken = currency1Taken
        };
    }
    
    public override string ToString ()
    {
        return "bestDestruction=" + bestDestruction + 
            " currency0Available=" + currency0Available + 
            " currency1Available=" + currency1Available +
            " currency0Taken=" + currency0Taken + 
            " currency1Taken=" + currency1Taken +
            " currency0Left=" + currency0Left + 
            " currency1Left=" + currency1Left;
    }
    
    public static bool IsLevelUnlocked(DEGameState gameState, int levelIndex)
    {
        if (levelIndex == 0)
            return true;
        
        if (levelIndex > 0 && 
            null != gameState &&
            null != gameState.gameStats &&
            null != gameState.gameStats.singlePlayerLevelInfo &&
            gameState.gameStats.singlePlayerLevelInfo.Length > levelIndex-1 && 
            null != gameState.gameStats.singlePlayerLevelInfo[levelIndex-1] &&
            gameState.gameStats.singlePlayerLevelInfo[levelIndex-1].bestDestruction >= 0.5f)
        {
            return true;
        }
        
        return false;
    }
}
