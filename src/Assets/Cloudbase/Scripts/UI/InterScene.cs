/*
 * A lazily created singleton that holds server, login and asset-selection values across scene
 * loads.
 */
using UnityEngine;

public class InterScene : MonoBehaviour
{
    public static InterScene Core;
    public string ServerURL = string.Empty;
    public string Username = string.Empty;
    public string Password = string.Empty;
    public string AuthKey = string.Empty;
    public int Port = 80;
    public int AssetNumber;
    public int FocusAsset;

    public static InterScene Get()
    {
        // Core is assigned only here, so an InterScene placed in a scene is never returned. Get
        // creates its own object instead.
        if (Core == null)
        {
            GameObject G = new GameObject();
            G.name = "InterScene";
            Core = G.AddComponent<InterScene>();
            DontDestroyOnLoad(Core);            
            return Core;            
        }

        return Core;
    }
    
    void Start ()
    {
        // Persists instances that were placed directly in a scene.
        DontDestroyOnLoad(this);
    }
}
