using UnityEngine;

// Follows the intro's van with the camera while it drives (see IE_TrackVehicle)
public class IE_TrackVan : IE_TrackVehicle
{
    public IE_TrackVan()
    : base(() => introScreen.world.RetrieveFirst<DEObject_Vehicle_Van>()) {
    }
}
