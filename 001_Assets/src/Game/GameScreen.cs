/*
 * Base class for the screens that Game registers and switches between; every hook is an empty
 * virtual, so subclasses override only what they need. Game calls Init once, OnActivate and
 * OnDeactivate on switches, and forwards frame and application callbacks.
 */
using Priralin;
using UnityEngine;

public class GameScreen
{
    public GameScreen()
    {
    }

    public delegate bool SendMessageFunc(DEObjectData message, bool flushQueue = false);

    public virtual void Init()
    {
    }

    public virtual void OnApplicationFocus(bool gain)
    {
    }

    public virtual void OnApplicationPause(bool start)
    {
    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {
    }

    public virtual void OnActivate()
    {
    }

    public virtual void OnDeactivate()
    {
    }

    public virtual void OnGUI()
    {
    }

    public virtual void AtlasChanged(string atlasPath)
    {
    }
}
