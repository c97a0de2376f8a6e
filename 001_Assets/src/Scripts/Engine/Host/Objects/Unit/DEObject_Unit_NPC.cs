/*
 * Abstract character base with no members of its own, for subclasses to extend.
 */
using UnityEngine;

public abstract class DEObject_Unit_NPC : DEObject_Unit_Character
{
    protected DEObject_Unit_NPC()
    {
    }
}
