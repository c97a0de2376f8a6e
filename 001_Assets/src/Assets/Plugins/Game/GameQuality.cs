/*
 * Startup hook that initializes the render object manager and registers a UI config.
 */
using Priralin;
using UnityEngine;

public static class DEClientBindings
{
    public static void Init()
    {
        GCRenderObjectManager.Init();
        UISystem.RegisterConfig("UI/IntroUIDefs");
    }
}
