/*
 * Shows a two-tab objectives popup for Game.lastKnownHomeTown, with each tab's contents built by
 * CreateObjectivesList through a delegate: the first tab lists unclaimed objectives, the second
 * claimed ones. Claimable rows in the first tab get a claim button that runs ClaimObjective, which
 * may ask for confirmation and then calls SendClaimObjectiveMessage. When sending succeeds, the
 * existing row is restyled in place rather than the list being rebuilt.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public static class PopupWindow_Objectives {
	#region MessageResponses

	static PopUpTab.CreateContentsFunc ActiveObjectiveTabDelegate = ()=>{
		return CreateObjectivesList(true);
	};
	static PopUpTab.CreateContentsFunc InactiveObjectiveTabDelegate = ()=>{
		return CreateObjectivesList(false);
	};
	#endregion

	/// <summary>
	/// Claimable objectives come first, then ascending sortOrder within each group; for example a
	/// claimable objective with sortOrder 9 sorts before an unclaimable one with sortOrder 1.
	/// </summary>
	static Comparison<DEObjective> SortActiveObjectives = (DEObjective o1, DEObjective o2) => 
	{
		bool o1IsClaimable = o1.IsClaimable(Game.lastKnownHomeTown);
		bool o2IsClaimable = o2.IsClaimable(Game.lastKnownHomeTown);

		if(o1IsClaimable == o2IsClaimable)
		{
			return o1.sortOrder.CompareTo(o2.sortOrder);
		}
		else
		{
			if(o1IsClaimable)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
	};

	#region PopUp
	
	public static void Display()
	{
		PopupWindow_Tabbed.Display(UIText.Get("objectives"),true, new PopUpTabI[] {
			PopUpTab.Create(UIText.Get("objective_active"),ActiveObjectiveTabDelegate,"25%ss,100%",true),
			PopUpTab.Create(UIText.Get("objective_completed"),InactiveObjectiveTabDelegate,"25%ss,100%",true)
		});		
	}
	static UIControl_Container CreateObjectivesList(bool activeObjectives)
	{
		UIControl_Container aList = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
		List<DEObjective> retv = Game.lastKnownHomeTown.objectives.GetListCopy();		

		retv.Sort(SortActiveObjectives);

		for(int i = 0; i < retv.Count; i ++)
		{
			DEObjective objective = retv[i];
			// By operator precedence this reads (active and claimed) or (not active and not
			// claimed) or disabled, so disabled objectives appear in neither tab.
			if((activeObjectives && objective.claimed) || !activeObjectives && !objective.claimed || objective.disabled)
				continue;

			int prereqObjID = objective.preRequisite;
			// A negative preRequisite means none; prerequisites only apply to the active tab,
			// hiding the row until the prerequisite is claimed or claimable, while an unknown id
			// is logged and the row is still shown.
			if(prereqObjID >= 0 && activeObjectives)
			{		
				DEObjective preObjective = Game.lastKnownHomeTown.objectives.GetById(prereqObjID);
				if(preObjective != null)
				{
					if(!preObjective.claimed && !preObjective.IsClaimable(Game.lastKnownHomeTown))
					{
						continue;
					}
				}
				else
				{
					DEDebug.LogError("Invalid pre_req for objective: "+ objective.ToString());
				}
			}

			UIControl_Container aControl = UISystem.CreateControl<UIControl_Container>("objective_item");
			// The claim button is kept only for claimable active rows, where it takes the reward
			// display's place; every other row loses it.
			if(activeObjectives && objective.IsClaimable(Game.lastKnownHomeTown))
			{
				aControl.FindControl<UIControl_Button>(true).AddHandler(null, a =>{
					ClaimObjective(objective.id, aControl);
				}, null);
				aControl.FindControl<UIControl_Container>("rewardContainer",true).MakeInfoUnique().visible = false;
				aControl.FindControl<UIControl_Container>("claim_button",true).MakeInfoUnique().visible = true;
			}
			else
			{
				aControl.FindControl<UIControl_Container>("claim_button",true).RemoveFromTree();

			}
			if(objective.claimed)
			{
				MakeRewardContainerClaimed(aControl);
			}

			if(objective.isAchievement)
			{
				// The icon sprite comes from the objective id, e.g. id 12 gives "objective_12".
				aControl.FindControl<UIControl_DrawCall>("achievementIcon",true).FindControl<UIControl_Sprite>(true).MakeInfoUnique().spriteId = "objective_" + objective.id;
			}
			else
			{
				aControl.FindControl<UIControl_DrawCall>("achievementIcon",true).RemoveFromTree();
			}

			aControl.FindControl<UIControl_Label>("objective_title",true).text = objective.localizedTitle;
			aControl.FindControl<UIControl_Label>("objective_description",true).text = objective.localizedDescription;
			DECurrencyAmount aCurrency = objective.reward;
			aControl.FindControl<UIControl_Sprite>("reward_icon",true).MakeInfoUnique().spriteId = aCurrency.iconName;
			aControl.FindControl<UIControl_Label>("reward_amount",true).text = aCurrency.amount + " x";
			aList.FindControl<UIControl_Grid>(true).Add(aControl, true);
		}
		
		return aList;
	}	
	static void ClaimObjective(int objectiveId, UIControl_Container item)
	{
		DEObjective objective = Game.lastKnownHomeTown.objectives.GetById(objectiveId);
		int willGet;
	
		// willGet is how much of the reward fits; with reward 100 and willGet 60 the warning names
		// 40 as the part lost. The warning is skipped while a tutorial controller is on the map.
		if(!Game.lastKnownHomeTown.HasSpaceToDeposit(objective.reward, out willGet) && Map.mapRoot.FindHandler<UIHandler_TutorialController>() == null)
		{
			DECurrencyAmount aCurrency = DECurrencyAmount.Create(objective.reward.currencyType, objective.reward.amount - willGet);

			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"), UIText.Get("objective_collect_warning",objective.reward.ToUIString(),aCurrency.ToUIString()), ()=>{
				SendClaimObjectiveMessage(objective, item);
			});
		}
		else
		{
			SendClaimObjectiveMessage(objective, item);
		}
	}
	static void SendClaimObjectiveMessage(DEObjective objective, UIControl_Container item)
	{
		DEObjectData data = new DEObjectData();
		data.SetString("id","claimObjective");
		data.SetInt("objectiveId",objective.id);
		// Feedback and row changes happen only when the send function returns true; otherwise the
		// row stays claimable.
		if(GameScreen_Town_Home.sendMessageFunc(data, false))
		{
			AudioManager.Play("ui_objective_claimed");
			UserMessages.ReportId("objective_reward_claimed");

			// The effect prefab defaults to the _G one, switching to _C for Cash and _B for
			// BadBlue rewards.
			string prefab = "Effects/UI/ObjectiveClaimed_G";
			if(objective != null)
			{
				if(objective.reward.currencyType == DECurrencyType.Cash)
					prefab = "Effects/UI/ObjectiveClaimed_C";
				if(objective.reward.currencyType == DECurrencyType.BadBlue)
					prefab = "Effects/UI/ObjectiveClaimed_B";
			}

			MakeRewardContainerClaimed(item);

			item.FindControl<UIControl_Container>("rewardContainer",true).Add(RenderObjectManager.CreateUIEffect(prefab,2.0f), true);
			item.FindControl<UIControl_Container>("claim_button",true).RemoveFromTree();
		}
	}
	/// <summary>
	/// Shared by rows built as already claimed and rows claimed just now, so both look alike: the
	/// reward shows with its claimed label and its inner part is offset by -15% before realigning.
	/// </summary>
	static void MakeRewardContainerClaimed(UIControl_Container item)
	{
		UIControl_Container rewardCont = item.FindControl<UIControl_Container>("rewardContainer",true);
		rewardCont.MakeInfoUnique().visible = true;
		rewardCont.FindControl<UIControl_Label>("claimedText",true).MakeInfoUnique().visible = true;
		rewardCont.FindControl<UIControl_Container>("inner",true).MakeInfoUnique().offset = "0,-15%";
		rewardCont.Realign();
	}
	#endregion

}
