using UnityEngine;

public class MemoryManager : MonoBehaviour
{
    public MemoryManager() {}
    
    /// <summary>
    /// The message text is ignored. Any warning triggers the full slow cleanup.
    /// </summary>
    public void ReceivedMemoryWarning(string message) {
        Debug.Log("Memory Manager RECEIVED LOW MEMORY WARNING!");        
        DoFreeMemory();
    }
    
    /// <summary>
    /// 
    /// WARNING: As mentioned on unity's website, UnloadUnusedAssets() is EXTREMELY SLOW! 
    /// </summary>
    public static void DoFreeMemory() {
        Resources.UnloadUnusedAssets(); // Remove any asset that doesn't have any renderer and isn't referenced in code
        System.GC.Collect(); // garbage collector                     
    }
    
    public void Start() {
        // The component is kept across scene loads only on iPhone. On other platforms it removes
        // itself.
        if (Application.platform == RuntimePlatform.IPhonePlayer) {
            DontDestroyOnLoad(this);
        }
        else {
            Destroy(this);
        }
    }
}
