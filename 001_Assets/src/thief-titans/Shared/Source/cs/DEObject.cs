/*
 * Defines the shared core of every placeable game object: a position held by its shape plus a
 * separate height, a level clamped at zero, a spreadsheet of per-type stats set up on first use,
 * and a render object created on the first Update and released in Shutdown. Hit points are changed
 * through TakeHit, Heal, SetHitpoints and ForceDead. They are read through the hitPoints property,
 * which checks frameWhenDied against the world's update count, so an object due to die keeps
 * reading as alive until that update. Save writes id, position, hit points and level into a
 * DEObjectData that Restore reads back, and Restore rejects objects outside the map. Static
 * helpers build upgrade-delta label delegates and pick an object's cost currency from its
 * spreadsheet.
 */
using UnityEngine;
using System.IO;
using System;
using Priralin;
using ProtoBuf;

public abstract class DEObject : DEObjectBase
{

    // Unit state ids by the names the units register their states under (same slots as StateId).
    public const int stateRegister_idle = StateId.Idle;
    public const int stateRegister_idleWithDelay = StateId.Idle_WithDelay;
    public const int stateRegister_idleShelteredStorage = StateId.Idle_Sheltered;
    public const int stateRegister_idleMove = StateId.IdleMove;
    public const int stateRegister_pursueDistance = StateId.Pursue;
    public const int stateRegister_pursuePosition = StateId.Pursue_Position;
    public const int stateRegister_attackDistanceFormation = StateId.Attack;
    public const int stateRegister_attackDistance = StateId.EffectiveAttack;
    public const int stateRegister_deploy = StateId.Deploy;
    public const int stateRegister_die = StateId.Dead;
    public const int stateRegister_defeated = StateId.Defeated;
    public const int stateRegister_victorious = StateId.Victorious;
    public const int stateRegister_retreat = StateId.Retreat;
    public const int stateRegister_retreatAttack = StateId.Retreat_Attack;
    public const int stateRegister_retreatPursue = StateId.Retreat_Pursue;
    public const int stateRegister_knockback = StateId.Knockback;
    public const int stateRegister_jailed = StateId.Jailed;
    public const int stateRegister_jailedMove = StateId.JailedMove;
    public const int stateRegister_sylvester_volley = StateId.SpecialAbility;

    /// <summary>
    /// Defaults to 0 until set, for example by Restore from the "id" key.
    /// </summary>
    public int id = 0;
    protected int _level;
    public FShape shape;
    private RenderObject _renderObject = null;
    /// <summary>
    /// Raw value; read it through hitPoints, which can report a different number while a death is
    /// pending.
    /// </summary>
    private float _hitPoints = 0.0f;
    /// <summary>
    /// Height part of position3D; only the Vector3 SetPosition overload changes it.
    /// </summary>
    protected float _verticalPos = 0.0f;
    private SpreadsheetHelper _spreadsheet;
    /// <summary>
    /// Default take-hit particle and sound; protected so subclasses can replace them.
    /// </summary>
    protected string _takeHitParticleEffectType = "Effects/TakeHit_Building";
    protected string _takeHitSoundEffectType = "structure_take_hit";

    public abstract FShape_Rect outerBounds {get;}
    public abstract string objectTypeId {get;}
    public abstract void AlignToGrid();
    public string takeHitParticleEffectType {get {return _takeHitParticleEffectType;}}
    public string takeHitSoundEffectType {get {return _takeHitSoundEffectType;}}

    /// <summary>
    /// Both flags default to true; subclasses override them to change the answer.
    /// </summary>
    public virtual bool isTargetableByGroundUnits
    {
        get { return true; }
    }

    public virtual bool ignoredByDeathRecorder
    {
        get { return true; }
    }

    /// <summary>
    /// Apart from the -2 and -1 markers described in hitPoints, any other value is compared with
    /// world.updateCount as the update on which the object dies.
    /// </summary>
    public int frameWhenDied = -2;
    /// <summary>
    /// With no world or no pending death, the raw value is returned. While the death update is
    /// still ahead, zero or less reads as 1. For example, frameWhenDied 100, updateCount 99 and 0
    /// raw hit points gives 1, so other objects still treat it as alive that update.
    /// </summary>
    public float hitPoints
    {
        get
        {
            if (frameWhenDied == -2 || world == null) // -2 means alive
            {
                return _hitPoints;
            }
            else if (frameWhenDied == -1 || world.updateCount < frameWhenDied) // -1 means dying this frame
            {
                // In the first updates, a -1 marker with no hit points left counts as already
                // dead: the marker is cleared and 0 is reported instead of 1.
                if (world.updateCount <= 1
                    && frameWhenDied == -1
                    && _hitPoints <= 0.0f)
                {
                    frameWhenDied = -2;
                    _hitPoints = 0.0f;
                    return 0.0f;
                }

                if (_hitPoints <= 0.0f)
                {
                    return 1.0f; // Pretend we have hitpoints until the update cycle gets here
                }
                else
                {
                    return _hitPoints;
                }
            }
            else if (world.updateCount > frameWhenDied && _hitPoints > 0.0f)
            {
                _hitPoints = 0.0f;
            }

            return _hitPoints;
        }
    }

    /// <summary>
    /// Negative input is clamped to 0, but there is no upper clamp here, so callers limit to
    /// CalcMaxHitPoints themselves, as Heal does.
    /// </summary>
    public void SetHitpoints(float h)
    {
        _hitPoints = DEMath.Max(h, 0.0f);
    }

    /// <summary>
    /// Resetting frameWhenDied to -2 sends hitPoints down its first branch, so 0 is reported at
    /// once instead of waiting for a death update.
    /// </summary>
    public void ForceDead()
    {
        frameWhenDied = -2; // In case dead
        _hitPoints = 0.0f;
    }

    ~DEObject() // Release unmanaged resources
    {
        _spreadsheet.Dispose();
    }

    public Vector2 position2D
    {
        get
        {
            return shape.centre;
        }
    }

    public Vector3 position3D
    {
        get
        {
            return new Vector3(shape.centre.x, shape.centre.y, _verticalPos);
        }
    }

    /// <summary>
    /// Goes through the Vector3 overload, so subclass overrides of that overload also apply here.
    /// </summary>
    public void SetPosition(float x, float y, float z)
    {
        SetPosition(new Vector3(x,y,z));
    }

    /// <summary>
    /// Leaves _verticalPos unchanged, so the previous height is kept.
    /// </summary>
    public virtual void SetPosition(Vector2 pos)
    {
        shape.centre = pos;
    }

    public virtual void SetPosition(Vector3 pos)
    {
        shape.centre = (Vector2)(pos);
        _verticalPos = pos.z;
    }

    public int level
    {
        get
        {
            // Clamping in the getter as well means a negative _level written directly by a
            // subclass still reads as 0.
            return _level < 0 ? 0 : _level;
        }
        set
        {
            if(value < 0)
            {
                DEDebug.LogError("Invalid level for object:" + value + ". Minimum is 0.");
                _level = 0 ;
            }
            else
            {
                _level = value;
            }
        }
    }

    public RenderObject renderObject
    {
        get
        {
            return _renderObject;
        }
    }

    public SpreadsheetHelper spreadsheet
    {
        get
        {
            // Initialises the helper with this object on first access; later accesses return it as
            // is.
            if(_spreadsheet.IsInitialised())
            {
                return _spreadsheet;
            }

            _spreadsheet.Init(this);
            return _spreadsheet;
        }
    }

    public override void Update()
    {
        base.Update();

        // The render object is created lazily, so an object has none until its first Update, and
        // it is built after base.Update.
        CreateRenderObject();
    }

    public void CreateRenderObject()
    {
        if(renderObject == null)
        {
            _renderObject = RenderObjectManager.Create(this);
        }
    }

    /// <summary>
    /// The render object is shut down and dropped before the base shutdown; a later Update would
    /// build a new one through CreateRenderObject.
    /// </summary>
    public override void Shutdown()
    {
        if (renderObject != null)
        {
            renderObject.Shutdown();
            _renderObject = null;
        }

        base.Shutdown();
    }

    public bool Collide( DEObject other )
    {
        return shape.Collide(other.shape);
    }

    /// <summary>
    /// Writes the keys Restore reads (id, pos, hitPoints, level) plus objectTypeId, which Restore
    /// does not read. Hit points come from the property, not the raw field.
    /// </summary>
    public virtual DEObjectData Save()
    {
        DEObjectData data = new DEObjectData();
        data.SetString( "objectTypeId", objectTypeId );
        data.SetInt( "id", id );
        data.SetVector2( "pos", position2D );
        data.SetFloat( "hitPoints", hitPoints );
        data.SetInt( "level", level );
        return data;
    }

    /// <summary>
    /// Fields are assigned before the bounds check, so a false result still leaves the restored id,
    /// position, hit points and level on the object. Missing keys fall back to hit points 0 and
    /// level 1, and a missing pos keeps the current position.
    /// </summary>
    public virtual bool Restore(DEObjectData data)
    {
        id = data.GetInt("id");
        if(data.ContainsKey("pos"))
        {
            SetPosition(data.GetVector2("pos"));
        }
        _hitPoints = data.GetFloat("hitPoints", 0.0f);
        level = data.GetInt("level", 1);

        if(Map.IsWithinBounds(this) == false)
        {
            DEDebug.LogError("pos is not within bounds!");
            return false; // Object not restored
        }
        
        return true;
    }

    /// <summary>
    /// Returns true when the message is handled. "remove" is always honoured; "destroy",
    /// "forceupgrade" and "forcedowngrade" are honoured only when debug options are enabled.
    /// </summary>
    public virtual bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "remove")
        {
            RemoveFromWorld();

            // In the city planner screen a removed object is also forced dead, which zeroes its
            // hit points.
            if(Game.currentScreenId == GameScreenId.Town_CityPlanner)
            {
                ForceDead();
            }

            return true;
        }

        bool allowCheats = DE.settings.allowDebugOptions;
        if (allowCheats && message.GetString("id") == "destroy")
        {
            ForceDead();
            return true;
        }

        if (allowCheats && message.GetString("id") == "forceupgrade")
        {
            // Capped at the spreadsheet's maxLevel: level 4 with maxLevel 5 becomes 5, and at 5 it
            // stays 5.
            level = DEMath.Min(level + 1, spreadsheet.maxLevel);
            return true;
        }

        // Floored at 1: level 3 becomes 2 and level 1 stays 1.
        if (allowCheats && message.GetString("id") == "forcedowngrade")
        {
            level = DEMath.Max(1, level - 1); // min lvl 1 makes sense here, only when restoring stuff the lower available level can be 0
            return true;
        }

        return false; // Message unhandled
    }

    /// <summary>
    /// Damage is scaled by the attack bonus system, taken from the hitPoints property and floored
    /// at 0; 50 hit points and 20 scaled damage leave 30. The scaled amount and spreadsheetPoints
    /// go to the hit recorder when one exists. The death recorder gets the current update count
    /// whenever hit points end at 0.
    /// </summary>
    public virtual void TakeHit(float points, float spreadsheetPoints, Vector2 hitDirection, 
                                DEObject attacker, bool createTakeHitEffect, bool isAreaDamage = false, bool forceTakeHitEffect = false)
    {
        points = DEAttackBonusSystem.ApplyMultiplier(points, attacker, this);
        // Update our own version of hitpoints
        float newHitPoints = hitPoints;
        newHitPoints -= points;
        newHitPoints = DEMath.Max(newHitPoints, 0);
        SetHitpoints(newHitPoints);
        if (createTakeHitEffect)
        {
            RenderObjectManager.CreateTakeHitEffect(this, hitDirection, forceTakeHitEffect, attacker);
        }

        if(world != null && world.hitRecorder != null)
        {
            world.hitRecorder.RecordData(points, spreadsheetPoints, this, attacker);
        }

        if(world!= null && hitPoints <= 0.0f)
        {
            world.deathRecorder.RecordObjectDeath(this, world.updateCount);
        }
    }

    /// <summary>
    /// Healing is scaled by the same bonus system as damage and clamped to the range 0 to
    /// CalcMaxHitPoints; 90 of 100 healed by 25 gives 100. A healing effect is spawned at the
    /// object's position and is made to follow it only for units.
    /// </summary>
    public virtual void Heal(float points, Vector2 hitDirection, DEObject attacker)
    {
        points = DEAttackBonusSystem.ApplyMultiplier(points, attacker, this);
        var health = hitPoints;
        health += points;
        health = DEMath.Clamp(health, 0f, CalcMaxHitPoints());
        SetHitpoints(health);
        var sibling = RenderObjectManager.CreatePrefabEffect("Effects/Healing", position2D, 1f);
        if (sibling != null && this is DEObject_Unit)
            sibling.AddHandler(new UIHandler_FollowUnit(this as DEObject_Unit));
    }

    public int BaseHitpoints()
    {
        return spreadsheet.maxHitpoints;
    }

    public virtual int AdditionalHitpoints()
    {
        return 0;
    }

    /// <summary>
    /// Base spreadsheet hit points plus any bonus a subclass adds through AdditionalHitpoints.
    /// </summary>
    public int CalcMaxHitPoints()
    {
        return BaseHitpoints() + AdditionalHitpoints();
    }

    /// <summary>
    /// A ratio, not a percentage: 75 of 100 gives 0.75. This is float division, so a zero maximum
    /// gives infinity or NaN rather than an exception.
    /// </summary>
    public float CalcPercentageHealthy()
    {
        return hitPoints / CalcMaxHitPoints();
    }

    public override string ToString()
    {
        string result = "id=" + id + "\n";
        result += "objectTypeId=" + objectTypeId + "\n";
        result += "hitPoints=" + hitPoints + "\n";
        result += "level=" + level + "\n";
        result += "position=" + position2D + "\n";
        return result;
    }

    /// <summary>
    /// !!! Do not call that function every frame. It creates an object on every call
    /// </summary>
    public static string FindNiceName(string objectTypeId)
    {
        DEObject obj = DEObjectFactory.Create(objectTypeId);
        if (obj != null)
        {
            var result = obj.spreadsheet.niceName;
            return result != null ? result.Trim() : null;
        }
        return null;

    }

    /// <summary>
    /// Fills hit points to CalcMaxHitPoints and then has the world reset its housing-space cache.
    /// </summary>
    public virtual void RestoreHitpoints()
    {
        SetHitpoints(CalcMaxHitPoints());

        if (world != null)
            world.ResetWorldHousingSpaceLeftCache();
    }

    /// <summary>
    /// For an upgrade view with a negative item index, the level is raised by one to read the next
    /// base hit points and then lowered again. Both numbers are captured at call time, so 400 now
    /// and 450 next shows 400 with a delta of 50. Otherwise the lambda reads base and additional
    /// hit points each time it is evaluated. Each path ends with an entry that has null text and
    /// the vertical-space flag.
    /// </summary>
    public virtual void PopulateInfoGrid( PopulateInfoGridDelegate addContentLine, bool forUpgrade, int upgradeItemIndex)
    {
        if (forUpgrade && upgradeItemIndex < 0)
        {
            int currentMaxhitpoints = BaseHitpoints();
            level++;
            int nextMaxHitpoints = BaseHitpoints();
            level--;
            addContentLine(UIText.Get("hit_points"), () => currentMaxhitpoints.ToString() + "#FFFF00FF + " + (nextMaxHitpoints - currentMaxhitpoints));
        }
        else
        {
            addContentLine(UIText.Get("hit_points"), () => BaseHitpoints() + (AdditionalHitpoints() > 0 ? "#FFFF00FF + " + AdditionalHitpoints() : string.Empty));
        }
        addContentLine(null, null, true);
    }

    /// <summary>
    /// Returns just the current value when nothing changes, otherwise the current value, the marker
    /// string and the difference; 3 and 5 give "3#FFFF00FF + 2".
    /// </summary>
    public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(int currentValue, int nextValue)
    {
        return (()=>
            {
                if (currentValue - nextValue == 0)
                {
                    return currentValue.ToString();
                }
                return currentValue.ToString() + "#FFFF00FF + " + (nextValue - currentValue);
            } );
    }

    /// <summary>
    /// Produces the same text as the int overload of UpgradeDeltaDelegate.
    /// </summary>
    public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegateInt(int currentValue, int nextValue)
    {
        return (()=>
            {
                if (currentValue - nextValue == 0)
                {
                    return currentValue.ToString();
                }
                return currentValue.ToString() + "#FFFF00FF + " + (nextValue - currentValue);
            } );
    }

    /// <summary>
    /// Formats to two decimals, so 1.5 and 1.75 give "1.50#FFFF00FF + 0.25". The unchanged case
    /// needs an exact difference of zero.
    /// </summary>
    public static UIHandler_SetLabelFunc.GetTextDelegate UpgradeDeltaDelegate(float currentValue, float nextValue)
    {
        return (()=>
            {
                if (currentValue - nextValue == 0)
                {
                    return currentValue.ToString("0.00");
                }
                return currentValue.ToString("0.00") + "#FFFF00FF + " + (nextValue - currentValue).ToString("0.00");
            } );
    }

    public virtual bool HasMaxQuantityBeenReached()
    {
        return false;
    }
    public virtual string GetShopWindowText()
    {
        return null;
    }

    public bool IsHealthFull()
    {
        return hitPoints >= CalcMaxHitPoints();
    }

    /// <summary>
    /// Currency is chosen in a fixed priority. A positive currencyBCost wins, then any
    /// currencyACost row for the object even if its value is zero, then a positive currencyPCost.
    /// If none applies, an error is logged and an INVALID amount of 0 is returned.
    /// </summary>
    public static DECurrencyAmount GetCost( DEObject obj)
    {
        if(obj.spreadsheet.currencyBCost > 0)
        {
            return DECurrencyAmount.Create(DECurrencyType.BadBlue, obj.spreadsheet.currencyBCost);
        }
        else if(obj.spreadsheet.HasRow(obj, "currencyACost"))
        {
            return DECurrencyAmount.Create(DECurrencyType.Cash, obj.spreadsheet.currencyACost);
        }
        else if(obj.spreadsheet.currencyPCost > 0)
        {
            return DECurrencyAmount.Create(DECurrencyType.Gold, obj.spreadsheet.currencyPCost);
        }
        else
        {
            DEDebug.LogError("Couldn't determine cost for obj " + obj);
            return DECurrencyAmount.Create(DECurrencyType.INVALID, 0);
        }
    }

    /// <summary>
    /// When the atlas named by the spreadsheet is not in the cache, an error is logged and null is
    /// still returned, so callers must handle null.
    /// </summary>
    public UITextureAtlas GetTextureAtlas()
    {
        var atlasName = spreadsheet.atlasPath;

        UITextureAtlas res = UITextureAtlasCache.Get(atlasName);
        if(res == null)
        {
            DEDebug.LogError("Unable to find atlas " + spreadsheet.atlasPath);
        }
        return res;
    }

    /// <summary>
    /// Without a world, a fixed fallback message is returned. The player name is added only when it
    /// is non-empty, and its color codes are stripped.
    /// </summary>
    public string SafeGetPlayerNameAndIdString()
    {
        string result = "(unable to get player name and id)";
        if (world != null)
        {
            result = "GameStateId=" + world.worldId;
            if (string.IsNullOrEmpty(world.playerName) == false)
            {
                result += " PlayerName=" + UIColorCoding.StripColorCodes(world.playerName);
            }
        }
        return result;
    }

    /// <summary>
    /// The addVerticalSpace flag lets a caller add a spacer entry, as PopulateInfoGrid does with
    /// null text and a null function.
    /// </summary>
    public delegate void PopulateInfoGridDelegate(string text, UIHandler_SetLabelFunc.GetTextDelegate getTextFunc, bool addVerticalSpace = false);
}
