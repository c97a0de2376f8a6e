/*
 * Applies an area explosion to the game world. Create scans every object, keeps structures and
 * units whose kind and side are enabled by the flag bits, and tests each against the radius in the
 * x/y plane. It then applies damage, optionally scaled down with distance, and may knock units
 * back or, for killed characters, remove them with a limb effect. The sound and prefab effect play
 * once after the loop, whether or not anything was hit.
 */
using UnityEngine; 

public class DEExplosion
{
    public const int FLAG_DAMAGE_DEFENDING_UNITS = 1 << 0;
    public const int FLAG_DAMAGE_ATTACKING_UNITS = 1 << 1;
    public const int FLAG_DAMAGE_DEFENDING_BUILDINGS = 1 << 2;
    public const int FLAG_DAMAGE_ROADS = 1 << 3;
    public const int FLAG_DAMAGE_ATTACKING_AIR_UNITS = 1 << 4;
    public const int FLAG_DAMAGE_DEFENDING_AIR_UNITS = 1 << 5;
    public const int FLAG_DAMAGE_TRAPS = 1 << 6;
    // The flags by the names the missiles use (an attacker's missile: units = the defenders, friendlies = its own side).
    public enum Flags
    {
        DamageUnits = FLAG_DAMAGE_DEFENDING_UNITS,
        DamageFriendlies = FLAG_DAMAGE_ATTACKING_UNITS,
        DamageStructures = FLAG_DAMAGE_DEFENDING_BUILDINGS,
    }

    /// <summary>
    /// Each flag bit enables one target group. A friendly unit counts as defending, so it needs the
    /// defending bit for its ground or air class. A non-friendly unit needs the attacking bit for
    /// its class. Roads pass if either the roads bit or the defending-buildings bit is set, and
    /// other structures need the defending-buildings bit. Traps also need the trap bit.
    /// </summary>
    public static void Create(DEGameState world, Vector3 explosionPosition, float damage, float explosionRadius, string prefabEffect, string audioEffect, bool damageAttackingUnits, int flags, DEObject attacker, bool decayWithDistance = false, bool knockback = true, bool allowTargetExplosionEffect = true, float additionalDamageAgainstCharacters = 0f)
    {
        for (int i = 0; i < world.ObjectCount(); ++i)
        {
            DEObject o = world.GetObjectByIndex(i) as DEObject;

            if (o == null)
            {
                continue;
            }

            // Everything that is neither a structure nor a unit is ignored, whatever the flags.
            if (!(o is DEObject_Structure) && !(o is DEObject_Unit))
            {
                continue;
            }

            // The empty block lets a road through to damage without the structure check below.
            if (o is DEObject_Road && ((flags & FLAG_DAMAGE_ROADS) != 0 || (flags & FLAG_DAMAGE_DEFENDING_BUILDINGS) != 0))
            {
            }
            else if (o is DEObject_Structure && (flags & FLAG_DAMAGE_DEFENDING_BUILDINGS) == 0)
            {
                continue;
            }

            if (o is DEObject_Unit)
            {
                DEObject_Unit unit = o as DEObject_Unit;
                if (!(unit is DEObject_Unit_Air))
                {
                    if (unit.friendly && (flags & FLAG_DAMAGE_DEFENDING_UNITS) == 0)
                    {
                        continue;
                    }
                    else if (!unit.friendly && (flags & FLAG_DAMAGE_ATTACKING_UNITS) == 0)
                    {
                        continue;
                    }
                }
                else
                {
                    if (unit.friendly && (flags & FLAG_DAMAGE_DEFENDING_AIR_UNITS) == 0)
                    {
                        continue;
                    }
                    else if (!unit.friendly && (flags & FLAG_DAMAGE_ATTACKING_AIR_UNITS) == 0)
                    {
                        continue;
                    }
                }
            }

            if (o is DEObject_Trap && (flags & FLAG_DAMAGE_TRAPS) == 0)
            {
                continue;
            }

            // This is a multiplier on the damage, not an absolute amount. For example, an extra
            // 0.5 against characters makes a character take 1.5 times the damage.
            float damageToApply = 1.0f;

            if (o is DEObject_Unit_Character)
            {
                if (additionalDamageAgainstCharacters > 0.0f)
                {
                    damageToApply += additionalDamageAgainstCharacters;             
                }
            }

            // The push direction runs from the blast centre to the object's position, while the
            // range test below uses the nearest point of the object's shape.
            Vector3 redirect = o.position3D - explosionPosition;
            // The test measures to the closest point of the shape in x/y, so a large structure is
            // hit when any part of it is in range. Squared values avoid a square root.
            float sqrDistance = (o.shape.ClosestPoint(new Vector2(explosionPosition.x, explosionPosition.y)) - new Vector2(explosionPosition.x, explosionPosition.y)).sqrMagnitude;
            if (sqrDistance > explosionRadius * explosionRadius)
            {
                continue;
            }

            // Inside half the radius the full damage applies. Beyond that, damage falls with the
            // squared distance. With radius 4, r² is 16 and a quarter is 4. An object 3 away has a
            // squared distance of 9, so it takes 4/9, about 0.44 of the damage. At the edge, 4
            // away, it takes 16 divided into 4, or 0.25.
            if (decayWithDistance && sqrDistance > explosionRadius * explosionRadius * 0.25f)
            {
                float setBackPercentage = DEMath.Clamp01(explosionRadius * explosionRadius * 0.25f / sqrDistance);
                o.TakeHit(damage * setBackPercentage * damageToApply, damage, new Vector2(redirect.x, redirect.y), attacker, false, true, false);
                if (!allowTargetExplosionEffect)
                {
                    DisableExplodeEffectIfNecessary(o);
                }
            }
            else
            {
                o.TakeHit(damage * damageToApply, damage, new Vector2(redirect.x, redirect.y), attacker, false, true, false);
                if (!allowTargetExplosionEffect)
                {
                    DisableExplodeEffectIfNecessary(o);
                }
            }

            // Sheltered units, units that are bitten or poisoned, and heroes are not knocked back.
            // A unit without a state machine is treated as state 0.
            if (knockback && o is DEObject_Unit && !(o as DEObject_Unit).IsSheltered())
            {
                int state = 0;
                if ((o as DEObject_Unit).stateMachine != null)
                {
                    state = (o as DEObject_Unit).stateMachine.currentStateId;
                }
                if (state != UnitStates.BITTEN &&
                    state != UnitStates.POISONED)
                {
                    DEObject_Unit_Character character = o as DEObject_Unit_Character;
                    if (character == null || character.isHero == false)
                    {
                        (o as DEObject_Unit).SetState(UnitStates.KNOCKED_BACK);
                    }
                }
            }

            // A character killed here is removed outright, after its kill is registered, when the
            // world's random value is at most 0.25. The limb effect is created from its last
            // position.
            if (o.hitPoints <= 0.0f && o.world != null && o.world.random.next <= 0.25f && o is DEObject_Unit_Character)
            {                
                (o as DEObject_Unit).RegisterKilledUnit();
                o.RemoveFromWorld();
                CreateExplodedLimbsEffect(o);
            }
        }
        //now do radial effect
        if (audioEffect != null && audioEffect.Length > 0)
        {
            AudioManager.Play(audioEffect, new Vector2(explosionPosition.x, explosionPosition.y));
        }

        if (prefabEffect != null && prefabEffect.Length > 0)
        {
            RenderObjectManager.CreatePrefabEffect(prefabEffect, explosionPosition, 1f, true);
        }
    }

    static void DisableExplodeEffectIfNecessary(DEObject o)
    {
        // Only killed objects whose render object is a structure renderer have their destroyed
        // effect suppressed. Anything else is left unchanged.
        if (o.hitPoints <= 0.0f)
        {
            RenderObject_Structure ro = o.renderObject as RenderObject_Structure;
            if (ro != null)
            {
                ro.allowStructureDestroyedEffect = false;
            }
        }
    }

    public static void CreateExplodedLimbsEffect(DEObject target)
    {
        // Both the 3D effect and the sound are placed at the target, which is still readable after
        // it has been removed from the world.
        RenderObjectManager.Create3DEffect("Effects/Exploded_Character_Body", target.position3D);
        AudioManager.Play("detached_limbs", target);
    }
}
