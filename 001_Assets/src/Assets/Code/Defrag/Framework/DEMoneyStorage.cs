/*
 * Holds a count of one currency type for an owning object, clamped between zero and a cap. Outside
 * battle mode the cap comes from the owner's spreadsheet. In battle mode the cap is
 * startingAmount, a snapshot taken by Restore or ObtainStartingAmount. Hits deduct currency in
 * proportion to that snapshot and add the computed amount to the world's battle summary.
 */
using UnityEngine;

public class DECurrencyStorage
{
   DEObject owner;
   int _unitsStored;
   public int startingAmount;
   DECurrencyType currencyType = DECurrencyType.INVALID;

   public DECurrencyStorage(DECurrencyType currencyType, DEObject owner)
   {
        this.currencyType = currencyType;
        this.owner = owner;

        if (currencyType >= DECurrencyType.COUNT)
        {
            DEDebug.LogError("Invalid currency type");
        }

        if (owner == null)
        {
            DEDebug.LogError("Invalid owner");
        }
   }
   
   /// <summary>
   /// Reads owner.world on every access, so a null owner makes this property and everything that
   /// uses it throw.
   /// </summary>
   public int maxStorage
   {
       get
       {
           if (!owner.world.battleMode)
           {
               return owner.spreadsheet.maxStorage;
           }
        
           return startingAmount;
       }
   }
      
   public int GetUnitsStored()
   {
       return _unitsStored;
   }
      
      
   /// <summary>
   /// Negative units are allowed and act as a withdrawal. The result is clamped to [0, maxStorage],
   /// and the change actually applied is returned. For example, with 80 stored and a cap of 100,
   /// depositing 50 stores 100 and returns 20; with 10 stored, depositing -30 returns -10.
   /// </summary>
   public int Deposit(int units)
   {
       if (_unitsStored + units < 0)
       {
           int deposited = -_unitsStored;
           _unitsStored = 0;
           return deposited;
       }
       if (_unitsStored + units > maxStorage)
       {
           int deposited = maxStorage - _unitsStored;
           _unitsStored = maxStorage;
           return deposited;
       }
       else
       {
           _unitsStored += units;
           return units;
       }
   }
   
   /// <summary>
   /// Returns the amount actually removed, which is capped at what is stored.
   /// </summary>
   public int Withdraw(int units)
   {
       if (units > GetUnitsStored())
       {
           int withdrew = _unitsStored; 
           _unitsStored = 0;
           return withdrew;
       }
       else
       {
           _unitsStored -= units;
           return units;
       }
   }
   
   public float percentageFull
   {
       get
       {
           if (maxStorage > 0)
               return (float)GetUnitsStored() / (float)maxStorage;
           else
               return 0.0f;
       }
   }
   
   public DEObjectData Save()
   {
       DEObjectData data = new DEObjectData();
       
       data.SetInt("unitsStored", GetUnitsStored());
       
       return data;
   }
   
   /// <summary>
   /// Restoring also resets startingAmount to the restored count, which becomes the battle-mode cap
   /// and the base for later hit deductions.
   /// </summary>
   public bool Restore(DEObjectData data)
   {
      
       if (data != null)
       {
           _unitsStored = data.GetInt("unitsStored");
           ObtainStartingAmount();
           return true;
       }
       else
       {
           DEDebug.LogWarning("Unable to restore storage");
           return false;
       }
   }
   
   public void ObtainStartingAmount()
   {
       startingAmount = _unitsStored;
   }

   // Takes a parameter between 0.0f & 1.0f
   public void DeductCurrencyFromHit(float newPercentageFull)
   {
       int newAmount = (int)((startingAmount) * newPercentageFull);
       int amountTaken = GetUnitsStored() - newAmount;
       Withdraw(amountTaken);
        
       RecordCurrencyTaken(amountTaken);
   }
   
   /// <summary>
   /// Only BadBlue and Cash are tallied, into currencyBTaken and currencyATaken; any other type
   /// only logs an error.
   /// </summary>
   public void RecordCurrencyTaken(int amount)
   {
        if (this.currencyType == DECurrencyType.BadBlue)
        {
            owner.world.battleSummary.currencyBTaken += amount;
        }
        else if (this.currencyType == DECurrencyType.Cash)
        {
            owner.world.battleSummary.currencyATaken += amount;
        }
        else
        {
            DEDebug.LogError("Unhandled currency type.");
        }
   }
   
   public DECurrencyType GetCurrencyType()
   {
       return this.currencyType;
   }
   
   /// <summary>
   /// Keeps about the given fraction of the current count. For example, 100 stored and 0.25
   /// withdraws 75 and leaves 25.
   /// </summary>
   public void DepleteToPercentage(float percentage)
   {
       Withdraw ((int)(GetUnitsStored () * (1.0f - percentage)));
   }
}
