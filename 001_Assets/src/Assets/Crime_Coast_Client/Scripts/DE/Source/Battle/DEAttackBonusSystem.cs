/*
 * Scales attack points by a bonus multiplier found in the attacker's spreadsheet entries
 * attack_bonus_0, attack_bonus_1 and so on, which are matched against the target's class list and
 * nice-name id. ApplyMultiplier fetches the multiplier from a static cache keyed on both objects'
 * type ids and levels, and computes it only when the key is missing. Each entry is split on
 * commas, lowercased and trimmed. Numeric tokens set the multiplier and the remaining tokens are
 * names to match.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DEAttackBonusSystem
{
    private static Dictionary<int, float> cachedResults = new Dictionary<int, float>();

    // returns the attack points with the bonus multiplier applied
    public static float ApplyMultiplier(float attackPoints, DEObject attacker, DEObject target)
    {
        // With a missing object the attack points pass through unscaled, the same as a multiplier
        // of 1.
        if(attacker == null || target == null)
        {
            DEDebug.LogWarning("DEAttackBonusSystem.CalcAttackMultiplier - null pointer");
            return attackPoints;
        }

        float multiplier = GetCachedResult(attacker, target);

        return attackPoints * multiplier;
    }

    private static float GetCachedResult(DEObject attacker, DEObject target)
    {
        DEObject_Unit_Air_Airplane_AAMissile attackingMissile = attacker as DEObject_Unit_Air_Airplane_AAMissile;
        // Such a missile is judged by its owner's spreadsheet and level instead of its own.
        if(attackingMissile != null && attackingMissile.owner is DEObject_Unit_Sylvester)
        {
            attacker = attackingMissile.owner;
        }

        // Combines the attacker and target type ids and levels, so every pairing with the same
        // values reuses one computed multiplier.
        int index = ((attacker.objectTypeId.GetHashCode() * 31 + attacker.level) * 31 + target.objectTypeId.GetHashCode()) * 31 + target.level;

        if(!cachedResults.ContainsKey(index))
        {
            lock(cachedResults)
            {
                cachedResults.Add(index, CalcAttackMultiplier(attacker, target));
            }
        }
        
        return cachedResults[index];
    }

    private static float CalcAttackMultiplier(DEObject attacker, DEObject target)
    {
        float multiplier = 1f;

        string[] targetClasses = GetClasses(target);

        // Entries are read in index order until GetString returns null, so a gap in the numbering
        // ends the scan.
        for (int bonusIndex = 0; ; ++bonusIndex)
        {
            string attackBonus = attacker.spreadsheet.GetString("attack_bonus_" + bonusIndex);
            if (attackBonus == null)
            {
                break;
            }

            bool foundMatch = false;

            string[] names;
            float multiplier2;

            // Expecting something like this: "4%, Gold Zombies, Undead, Zombies" (in that case, name is array of [Gold Zombies, Undead, Zombies])
            GetNamesAndMultiplier(attackBonus, out names, out multiplier2);
            
            for (int nextName = 0; nextName < names.Length; ++nextName)
            {
                // see if the string is our object type text id
                for (int index = 0; index < targetClasses.Length; ++index)
                {
                    if (targetClasses[index] == names[nextName])
                    {
                        foundMatch = true;
                        break;
                    }
                }
                
                if(names[nextName] == target.spreadsheet.niceNameTextId)
                {
                    foundMatch = true;
                }

                if (foundMatch)
                {
                    break;
                }
            }

            // A later matching entry replaces an earlier one, so multipliers are not combined.
            // With no match the result stays 1.
            if (foundMatch)
            {
                multiplier = multiplier2;
            }
        }

        return multiplier;
    }

    private static void GetNamesAndMultiplier(string s, out string[] names, out float multiplier)
    {
        s = s.Replace("%", string.Empty);

        multiplier = 1f;

        names = GetLowercaseSplitArray(s);

        for(int i = 0; i < names.Length; i++)
        {
            float parsed;
            if (float.TryParse(names[i], out parsed))
            {
                // For example, "4%" becomes "4", which gives 1 + 4 * 0.01 = 1.04.
                multiplier = 1f + parsed * 0.01f;
                var l = new List<string>(names);
                l.RemoveAt(i);
                names = l.ToArray();
                // Steps back so the element shifted into slot i is also checked.
                i--;
            }
        }
    }

    private static string[] GetClasses(DEObject o)
    {
        return GetLowercaseSplitArray(o.spreadsheet.GetString("class"));
    }

    private static string[] GetLowercaseSplitArray(string s)
    {
        if(s == null)
        {
            // A missing string yields no tokens, so nothing can match.
            return new string[0];
        }

        string[] list = s.Split(',');

        for(int i = 0; i < list.Length; i++)
        {
            // Lowercasing and trimming let " Undead" in an entry match "undead" from a class list.
            list[i] = list[i].ToLower().Trim();
        }

        return list;
    }
}
