/*
 * Adds no members and keeps all of IE_TrackVan's behaviour unchanged.
 */
using UnityEngine;

public class IE_TrackVan_Ending : IE_TrackVan
{

}
