/*
 * Keeps one DEObjective per row of the "Objectives" spreadsheet, built from row keys "0", "1", …
 * and kept in id order. Claimed flags are saved as a packed bit array. ToData writes one bit per
 * objective in list order, and FromData reads bit i back for row i. A lazily built copy ordered by
 * sortOrder drives GetNextObjective. UpdateDisplayObjectiveCompleteNotification checks a single
 * objective per call, walking the list round-robin. It records each shown notification in
 * PlayerPrefs so that the notification pops up once, until ResetPlayerPrefsKeys clears the flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Priralin;
using ProtoBuf;
using UnityEngine;

public class DEObjectives
{
	public DEObjectives ()
	{
		// The loop stops at the first row key with no display_order cell, so a gap in the row
		// numbering ends the list there.
		for(int i = 0; spreadsheet.ContainsKey(i.ToString(), "display_order"); i++)
		{
			objectives.Add(new DEObjective(i, false));
		}
		
		SortObjectives();
	}
	
	/// <summary>
	/// Used by FromData to wrap a list already filled with the saved claimed flags.
	/// </summary>
	DEObjectives(List<DEObjective> objectives)
	{
		this.objectives = objectives;
		SortObjectives();
	}
	
	List<DEObjective> objectives = new List<DEObjective>();
	/// <summary>
	/// Cache for sortedObjectives, built on first use.
	/// </summary>
	List<DEObjective> _sortedObjectives = null;
	
	/// <summary>
	/// Position in objectives that the next notification check looks at; it wraps back to 0 after
	/// the last one.
	/// </summary>
	int lastUpdatedIndex = 0;
	
	/// <summary>
	/// Loaded once into a static field shared by every instance. If loading fails, the error is
	/// logged and null is returned, and the next access tries again.
	/// </summary>
	public static Spreadsheet spreadsheet {
		get {
			if (null == _spreadsheet) {
				_spreadsheet = SpreadsheetCache.GetByName ("Objectives");
				
				if (null == _spreadsheet)
				{
					DEDebug.LogError("Unable to load objectives spreadsheet!");
				}
			}
			
			return _spreadsheet;
		}
	}
	static Spreadsheet _spreadsheet = null;
	
	List<DEObjective> sortedObjectives
	{
		get
		{
			// The cache is rebuilt only when it is missing or when its count no longer matches
			// objectives.
			if (null == _sortedObjectives || _sortedObjectives.Count != objectives.Count) {
				_sortedObjectives = new List<DEObjective>();
				
				for (int i = 0; i < objectives.Count; i++) {
					_sortedObjectives.Add (objectives [i]);
				}
				
				// Orders by sortOrder, unlike objectives itself, which is kept in id order.
				_sortedObjectives.Sort ((DEObjective o1, DEObjective o2) => o1.sortOrder.CompareTo (o2.sortOrder));
			}
		
			return _sortedObjectives;
		}
	}
	
	public int Count { get {return objectives.Count;} }
	
	/// <summary>
	/// Returns a new list holding the same DEObjective instances, so the caller can reorder it, but
	/// any change to an objective is shared.
	/// </summary>
	public List<DEObjective> GetListCopy() {
		List<DEObjective> copy = new List<DEObjective>();
		
		for (int i = 0; i < objectives.Count; i++) {
			copy.Add (objectives [i]);
		}
		
		return copy;
	}
	
	/// <summary>
	/// Id order makes list index i hold objective i, which is the bit position ToData writes.
	/// </summary>
	void SortObjectives() {
		objectives.Sort(
			(DEObjective o1, DEObjective o2) => o1.id.CompareTo (o2.id));
	}
	
	public DEObjective Get (int index)
	{
		return objectives [index];
	}
	
	public DEObjective GetById (int objectiveId)
	{
		for (int i = 0; i < objectives.Count; i++) {
			if (objectives[i].id == objectiveId)
				return objectives[i];
		}
		
		return null;
	}
	
	/// <summary>
	/// BitArray reads each byte low bit first, so claimedData {0x05} marks objectives 0 and 2 as
	/// claimed. Rows beyond the saved bits start unclaimed.
	/// </summary>
	public static DEObjectives FromData(DEObjectData data)
	{
		byte[] claimedData = data.GetBytes("claimedData");
		
		BitArray bits = new BitArray(claimedData);
		
		List<DEObjective> objectives = new List<DEObjective>();
		
		for(int i = 0; spreadsheet.ContainsKey(i.ToString(), "display_order"); i++)
		{
			if (i < bits.Count) {
				objectives.Add(new DEObjective(i, bits.Get(i)));
			}else {
				objectives.Add(new DEObjective(i, false));
			}
		}

		return new DEObjectives(objectives);
	}
	
	public DEObjectData ToData()
	{
		BitArray bits = new BitArray(0);
		
		for (int i = 0; i < objectives.Count; i++) {
			// The array grows one bit per objective, so bit i mirrors objectives[i].claimed.
			bits.Length = bits.Length + 1;
			bits.Set (i, objectives[i].claimed);
		}
		
		// Rounds up to whole bytes: 10 objectives give ceil(10 / 8.0) = 2 bytes, and the unused
		// high bits stay 0.
		int byteLength = (int)Math.Ceiling (bits.Length / 8.0);

		byte[] claimedData = new byte[byteLength];
		bits.CopyTo (claimedData, 0);
		
		DEObjectData data = new DEObjectData();
		data.SetBytes("claimedData", claimedData);
		
		return data;
	}
	
	public int CountClaimable(DEGameState gs)
	{
		int claimableCount = 0;
		
		for (int i = 0; i < objectives.Count; i++) {
			bool claimable = objectives[i].IsClaimable(gs);
			
			if (claimable){
				claimableCount++;
			}
		}
		
		return claimableCount;
	}
	
	/// <summary>
	/// Returns false when no objective has this id or it is not claimable yet; otherwise it returns
	/// whatever Claim reports.
	/// </summary>
	public bool ClaimById (DEGameState gs, int id)
	{
		for (int i = 0; i < objectives.Count; i++) {
			if (objectives[i].id == id && objectives[i].IsClaimable(gs)) {
				return objectives[i].Claim(gs);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Picks the first objective in sortOrder that is still in progress (not claimed, not yet
	/// claimable, not disabled), or null when none is left.
	/// </summary>
	public DEObjective GetNextObjective (DEGameState gs)
	{
		for (int i = 0; i < sortedObjectives.Count; i++) {
			if (!sortedObjectives[i].claimed && !sortedObjectives[i].IsClaimable(gs) && !sortedObjectives[i].disabled) {
				return sortedObjectives[i];
			}
		}
		
		return null;
	}

	public void UpdateDisplayObjectiveCompleteNotification (DEGameState gs)
	{
		int objectiveIndex = lastUpdatedIndex;
		
		// While another quick notification popup is open the check is skipped, and this objective
		// is looked at again on a later pass.
		if (!objectives[objectiveIndex].claimed && !objectives[objectiveIndex].disabled && objectives[objectiveIndex].IsClaimable (gs) && PlayerPrefs.GetInt("notifiedObjectiveComplete" + objectiveIndex, 0) != 1 &&
			Game.uiSafeArea.FindControl<UIControl_Container>("quickNotificationPopUp", true) == null)
		{
			AudioManager.Play ("objective_complete");
			
			UIControl_Container popup = PopupWindows.DisplayQuickNotificationPopUp (
				"#FFFF00FF" + UIText.Get (objectives [objectiveIndex].isAchievement ? "achievement_completed_titile" : "objective_completed_title") + ": #00FFFFFF" + objectives [objectiveIndex].localizedTitle +
				"#FFFFFFFF\n" + objectives [objectiveIndex].localizedDescription);
			
			UIControl_DrawCall tag = popup.FindControl<UIControl_DrawCall>("tag_exclamation", true); 
			if (objectives[objectiveIndex].isAchievement) {
				if (null != tag) {
					tag.MakeInfoUnique().materialPath = "Atlases/unitConcepts1Material";
					tag.MakeInfoUnique().atlasId = "Concepts1Atlas";
					tag.FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = "objective_" + objectives[objectiveIndex].id;
					tag.Realign();
				}
				
				DESocialPlatform.UnlockAchievement(objectives[objectiveIndex].id.ToString());
				
			}else {
				tag.FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = "tag_exclamation";
				tag.Realign();
			}
			
			// The key uses the list index, which is the same index ResetPlayerPrefsKeys clears.
			PlayerPrefs.SetInt("notifiedObjectiveComplete" + objectiveIndex, 1);
			
			Analytics.CompletedObjective(objectives[objectiveIndex].sortOrder);
		}
		
		lastUpdatedIndex ++;
		if(lastUpdatedIndex >= objectives.Count) {
			lastUpdatedIndex = 0;
		}	
	}

	/// <summary>
	/// Setting every flag to 0 lets each completed objective notify again.
	/// </summary>
	public void ResetPlayerPrefsKeys()
	{
		for(int i=0; i < objectives.Count; i++)
		{
			PlayerPrefs.SetInt("notifiedObjectiveComplete" + i, 0);
		}
	}
}
