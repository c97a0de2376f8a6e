/*
 * Removes this component from its GameObject when Unity first calls Start, leaving the GameObject
 * in place.
 */
using UnityEngine;

public class DEAttributionDataCollector : MonoBehaviour
{
    void Start ()
    {
        Destroy(this);
    }
}
