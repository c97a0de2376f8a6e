using System.Reflection;

public static class RenderZOffsets
{
// UI
    public const float UI_CONNECTION_ICON = -1181;          // Icon that displays when connection to server is being established.
    public const float UI_CONFIRM_POPUPS = -1180;           // If a popup confirmation window shows up it is on top of everything else.
    public const float UI_TRANSITIONSCREEN = -1171;         // Any object behind the loading screen should be here, we want to hide this when the loading screen appears.
    public const float UI_MESSAGES = -1170;                 // Any object in front of the loading screen should be here.
    public const float UI_LOADING_SCREEN_FRONT = -1166;
    public const float UI_LOADING_SCREEN = -1165;           // objects pinned to the screen become visible after the movementHCamera (not level0Camera) are disabled.
    public const float UI_LOADING_SCREEN_BG = -1164;        // a solid screen to hide UI elements that are loading in.
    public const float UI_SINGLE_PLAYER_MISSIONS_MENU = -1161;  // UI elements for the menu on the missions screen.
    public const float UI_SINGLE_PLAYER_MISSIONS = -1160;   // Enables fog when it is anywhere but here.
    
    public const float GOLD_ONLY_SHOP = -1079;              // buy n go only shop screen
    
    public const float POP_UP_MENUS = -1059;                // Menu items in a pop-up window below objects in FULL_SCREEN_WINDOW.
    public const float POP_ITEM_INFO = -1058;               // So information images and text render in front of icons.
    public const float POP_USE_ITEM_WINDOW = -1053;         
    public const float POP_UPS = -1048;                     // Full Screen Pop Up Windows, such as ScreenUtility() are here. Usually these should close any open pop-up menus.
    
    public const float FULL_SCREEN_WINDOW_ELEMENTS = -1044; // Any object below this floor jumps the menu system.
    public const float FULL_SCREEN_WINDOW = -1040;          // All full surface window UI items.
    
    public const float REWARDS_SCREEN = -1032;              // needs to be below UI_LEVEL_1 but above FULL_SCREEN_WINDOW

// needs to be below UI but above backgrounds
    public const float UI_LEVEL_1 = -1021;
    public const float UI_LEVEL_0 = -1020;
    public const float HUD = -1009;

    public const float HUD_BACKGROUND = -1004;
    public const float POST_PROCESS_EFFECTS = -1003;        // Lighting layer.
    public const float EXTRACTOR_POPUPS = -1002;            // Extractor popups are above darksensitive lighting, but part of the game view.
    public const float UI_MOVEMENT_ARROWS = -1001;
    public const float DEBUG_RENDER = -1000;

    public const float PROGRESS_BARS = -995;                

    public const float PARTICLE_EFFECTS_GAME = -990;        // Should be rendered on top of most things in game (excludes HUD and such).

// Visiting screen
    public const float VISIT_SCREEN_HUD = -800;             // A fancy pants HUD

// Normal layers
    public const float SPOT_SHADOWS = -974.0f;              // Shadow layer.
    public const float STRUCTURES_FRONT = -973.02f;
    public const float STRUCTURES_BACK = 173.018f;

// This renders above background map and below everything else.
    public const float FLOOR_INDICATORS = 191;              // Zone boundaries, breach arrows, etc.
    public const float CARPET_DRAWCALLS_NEAR = 197;         // Renders stuff under the ground.
    public const float CARPET_DRAWCALLS_FAR = 198;          // Renders stuff under the ground.
    public const float MAP_TILES = 199;                     // New map tiles.
    
    
    public static float ZOffsetFunc( string s )
    {
        System.Type thisType = typeof(RenderZOffsets);
        
        // Go through all the fields on this class
        foreach( var fieldInfo in thisType.GetFields() )
        {
            // If the searched string matches the field name...
            if( fieldInfo.Name == s )
            {
                // Return value of the float zOffset constant
                float value = (float)fieldInfo.GetValue(null);
                return value;
            }
       }
       DEDebug.LogError( "Couldn't locate RenderZOffset '" + s + "'" );
       return 0;
    }
}
