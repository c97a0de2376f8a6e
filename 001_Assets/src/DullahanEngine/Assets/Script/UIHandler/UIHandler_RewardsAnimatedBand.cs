/*
 * Keeps a prefab's 3D band in line with its UI control's rectangle on every frame and sets its
 * scale from the screen size. Bands are staggered by tier name, and the reward safe calls
 * StartDisbandAnim to play the band's exit clip.
 */
using System;
using UnityEngine;
using Priralin;


public class UIHandler_RewardsAnimatedBand : UIControlHandler
{
    /// <summary>
    /// Advances only while a prefab instance exists, because only then is Update_ShouldBeActive
    /// called.
    /// </summary>
    float timer;


    /// <summary>
    /// An id containing "iron" is active at once, "silver" after 0.75 seconds and "gold" after 1.5
    /// seconds. An id with none of these never becomes active.
    /// </summary>
    private bool Update_ShouldBeActive()
    {
        timer += Time.deltaTime;

        if (owner.id.Contains("iron")) return true;
        if (owner.id.Contains("silver") && timer > .75) return true;
        if (owner.id.Contains("gold") && timer > 1.5) return true;

        return false;
    }


    public override bool Update()
    {
        UIControl_Prefab prefabControl = owner as UIControl_Prefab;
        if (prefabControl == null)
        {
            DEDebug.LogError("Unable to cast owner to prefab");
            return false;
        }

        Rect dims = prefabControl.dimensions;
        Vector2 gameObjectPos = prefabControl.ComputeGameObjectPosition();

        if (prefabControl.prefabInstance != null && prefabControl.prefabInstance.gameObject != null)
        {
            bool isActive = Update_ShouldBeActive();

            //Reset animation
            if (!isActive)
            {
                // While inactive, the animator's playbackTime is set back to 0.2 on every frame.
                prefabControl.prefabInstance.gameObject.GetComponent<Animator>().playbackTime = .2f;
            }

            //Positon it
            prefabControl.prefabInstance.transform.localPosition = new Vector3(
                gameObjectPos.x + dims.width / 2,
                gameObjectPos.y + dims.height / 2,
                prefabControl.CalcZOffset());

            // On 1920×1080 the scale is x = 0.0225 × 1080 = 24.3 and z = 0.14 × 1080 = 151.2.
            float screenSize = Screen.width < Screen.height ? Screen.width : Screen.height;
            prefabControl.prefabInstance.transform.localScale = new Vector3(
                .0225f * screenSize,
                1,
                .14f * Screen.height);

            prefabControl.prefabInstance.transform.localRotation = Quaternion.Euler(90f, 0, 0);
        }

        return true;
    }


    /// <summary>
    /// Does nothing when the owner has no prefab instance or the instance has no Animator.
    /// </summary>
    public void StartDisbandAnim()
    {
        UIControl_Prefab prefabControl = owner as UIControl_Prefab;

        if (prefabControl != null && prefabControl.prefabInstance != null && prefabControl.prefabInstance.gameObject != null)
        {
            Animator animator = prefabControl.prefabInstance.gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("RewardsAnimatedBand_Disband");
            }
        }
    }
}
