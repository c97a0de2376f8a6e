/*
 * A boot splash that draws a logo over a full-screen fill, plays startup chimes and loads the Game
 * scene, all timed by counting Update calls. On update 2 it plays the company chime. On update 5
 * (180 on the macOS standalone player) it loads Game. After that, once the company chime has
 * stopped or was never started, it destroys the object named MobileBoot and plays the game chime.
 * DontDestroyOnLoad keeps the component alive through the scene load.
 */
using UnityEngine;

public class MobileBoot : MonoBehaviour
{
    
    int updates = 0 ;
    Texture2D logo;
    Texture2D blackPixel ; 
    AudioSource audioSource;
    
    void Start() {
        string logoPath = "Atlases/game_logo";
        if(Game.isMimemexVersion) logoPath = "Atlases/game_logo_mimemex";
        logo = Resources.Load(logoPath) as Texture2D;
        updates = 0;
        DontDestroyOnLoad(this);
        
        DEQualitySettings.AutoSetup();        
    }
    
    public void Update()
    {
        updates++;
        if (updates == 2) {
            this.PlayCompanyChime();
        }
        int maxUpdateLoops = 5;
        // The macOS standalone player holds the splash for 180 updates instead of 5.
        if (Application.platform == RuntimePlatform.OSXPlayer) {
            maxUpdateLoops = 180;
        }
        if (updates == maxUpdateLoops) {
            Application.LoadLevel("Game");
        }
        if (updates > maxUpdateLoops) {
            // audioSource stays null when music is disabled, so the handover happens on the first
            // update after the load.
            if (audioSource == null || !audioSource.isPlaying) {                
                Destroy(GameObject.Find("MobileBoot"));
                this.PlayGameChime();
            }
        }
    }
    
    public void PlayCompanyChime()
    {
    	// Plays only when the stored music setting is exactly 1.0, which is also the default when
    	// the setting is unset; any other stored value silences this chime and the game chime.
    	if(PlayerPrefs.GetFloat("audio_audiogroup_enabledmusic", 1.0f) == 1.0f)
    	{
        AudioClip clip = Resources.Load("Audio/SFX_MOBILE_BOOT_COMPANY") as AudioClip;
       	GameObject gameObject = GameObject.Find("MobileBoot") ;
        // Adds a listener so the clip can be heard, and keeps the source in audioSource so Update
        // can wait for it to finish.
        gameObject.AddComponent<AudioListener>();
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.Play();
        }
    }
    
    public void PlayGameChime()
    {
    	if(PlayerPrefs.GetFloat("audio_audiogroup_enabledmusic", 1.0f) == 1.0f)
    	{
        AudioClip clip = Resources.Load("Audio/SFX_MOBILE_BOOT_CHIME") as AudioClip;
        // The chime is played from a new object named GAME_CHIME, so it is not affected when
        // MobileBoot is destroyed.
        GameObject gameObject = new GameObject();
        gameObject.AddComponent<AudioListener>();
        AudioSource audioSource = gameObject.AddComponent<AudioSource>() ;
        audioSource.clip = clip ;
        audioSource.Play();
        
        SelfDestruct sd = gameObject.AddComponent<SelfDestruct>();
        sd.time = 4.0f; // leave enough time for audio to complete
        gameObject.name = "GAME_CHIME";
        }
    }
    
    public void OnGUI()
    {
        // Creates, once, a 1x1 opaque white texture (color 1,1,1,1) that is stretched over the
        // whole screen behind the logo.
        if (blackPixel == null) {
        	 blackPixel = new Texture2D(1, 1);
			blackPixel.SetPixel(0, 0, new Color(1, 1, 1, 1));
			blackPixel.Apply();
        }
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), blackPixel);

        // On the macOS standalone player the logo is not drawn until after the first update; on
        // other platforms it is drawn from the start.
        if (Application.platform != RuntimePlatform.OSXPlayer || updates > 1)
        {
            // Draw company logo
            float logoSize = Mathf.Min(Screen.width, Screen.height) * 0.375f;
            // The logo width is 37.5% of the shorter screen side, and its height keeps the
            // texture's aspect ratio. For example, a 1920x1080 screen and a 512x256 logo give
            // 405x202.5, centred on screen.
            float logoHeight = logoSize / logo.width * logo.height;
            GUI.DrawTexture(new Rect((Screen.width - logoSize)/2, (Screen.height - logoHeight)/2, logoSize, logoHeight), logo);
        }
		
    }
}
