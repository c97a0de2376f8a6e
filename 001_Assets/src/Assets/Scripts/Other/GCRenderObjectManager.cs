/// <summary>
/// Installs a rendering factory that maps game objects to their render objects. Exact-type checks
/// for road blocks and vans run first, so they take priority over the default factory. Any other
/// object goes to RenderObjectManager.DefaultCreateFunc, and only if that returns null are the
/// subtype checks below tried. Those checks are not chained with else, so when an object matches
/// several of them, the last match wins.
/// </summary>
public class GCRenderObjectManager
{
    public static void Init()
    {
        // Replaces whatever creation hook RenderObjectManager held before.
        RenderObjectManager.createFunc = (RenderObjectManager.CreateFunc)GCCreateFunc;
    }

    public static RenderObject GCCreateFunc(DEObject o)
    {
        RenderObject ro = null;

        // This compares exact types, so a subclass of DEObject_RoadBlock or DEObject_Vehicle_Van
        // skips these two branches.
        if(o.GetType() == typeof(DEObject_RoadBlock))
        {
            ro = new RenderObject_Structure_Trap(o as DEObject_RoadBlock);
        }

		if(o.GetType() == typeof(DEObject_Vehicle_Van))
		{
			ro = new RenderObject_SpriteAnim_Vehicle(o as DEObject_Vehicle_Van);
		}

        if(ro != null)
            return ro;

        // The default factory is consulted only when neither exact-type branch produced a render
        // object.
        ro = RenderObjectManager.DefaultCreateFunc(o);

        if(ro != null)
            return ro;


        // Each is-check overwrites ro when it matches. An object deriving from both a cop car and
        // a low rider type would get the low-rider renderer.
        if(o is DEObject_Cannon)
        {
            ro = new RenderObject_Cannon(o as DEObject_Cannon);
        }

        if(o is DEObject_Projectile_MachineGunShot)
        {
            // Shots are taken from a pool instead of being constructed.
            ro = RenderObject_Projectile_Shot.GetFromPool(o as DEObject_Projectile);
        }

        if(o is DEObject_MissileSilo)
        {
            ro = new RenderObject_MissileSilo(o as DEObject_MissileSilo);
        }

        if(o is DEObject_Unit_Missile)
        {
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Missile);
        }

        if(o is DEObject_Unit_ClusterBombBeacon)
        {
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_ClusterBombBeacon);
        }

        if(o is DEObject_Vehicle_CopCar)
        {
            ro = new RenderObject_SpriteAnim_Vehicle(o as DEObject_Vehicle_CopCar);
        }

		if(o is DEObject_Vehicle_CarBomb)
		{
			ro = new RenderObject_SpriteAnim_Vehicle(o as DEObject_Vehicle_CarBomb);
		}

		if(o is DEObject_Vehicle_BBVan)
		{
			ro = new RenderObject_SpriteAnim_Vehicle(o as DEObject_Vehicle_BBVan);
		}

        if(o is DEObject_Vehicle_LowRider)
        {
            ro = new RenderObject_SpriteAnim_Vehicle_LowRider(o as DEObject_Vehicle_LowRider);
        }

        // Returns null when no branch matched.
        return ro;
    }
}
