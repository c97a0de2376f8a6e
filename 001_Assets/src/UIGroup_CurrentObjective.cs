using System;
using Priralin;
using UnityEngine;

// Token: 0x02000096 RID: 150
public class UIGroup_CurrentObjective : UIGroup
{
	// Token: 0x06000F59 RID: 3929 RVA: 0x000CAEB4 File Offset: 0x000C90B4
	public override void Shutdown()
	{
		if (this.currentPanel != null)
		{
			this.currentPanel.RemoveFromTree();
		}
	}

	// Token: 0x06000F5A RID: 3930 RVA: 0x000CAED4 File Offset: 0x000C90D4
	public override bool ShouldBeVisible()
	{
		bool canShow = !UIGroupState.popUpWindowOpen && !UIGroupState.chatPanelOpen && !UIGroupState.quickNotificationPopUpActive && UIGroupState.allowObjectivesNotification && (Input_StructureMovement.GetMovingStructures().Count <= 0 || !Input_StructureMovement.buildSelectedStructure) && Input_StructureMovement.GetSelectedStructures().Count == 0;
		if (canShow)
		{
			this.waitBeforeShowingTimer += Time.deltaTime;
			return this.waitBeforeShowingTimer > 2f;
		}
		this.waitBeforeShowingTimer = 0f;
		return false;
	}

	// Token: 0x06000F5B RID: 3931 RVA: 0x000CAF78 File Offset: 0x000C9178
	public override bool IsVisible()
	{
		return this.currentPanel != null;
	}

	// Token: 0x06000F5C RID: 3932 RVA: 0x000CAF88 File Offset: 0x000C9188
	public override void Show()
	{
		base.Show();
		if (this.currentPanel != null)
		{
			DEDebug.LogError("already displaying");
			return;
		}
		DEObjective nextObjective = Game.lastKnownHomeTown.objectives.GetNextObjective(Game.lastKnownHomeTown);
		if (nextObjective != null)
		{
			this.currentPanel = UISystem.CreateControl<UIControl_Container>("currentObjective");
			this.currentPanel.FindControl<UIControl_Label>(true).text = UIText.Get("objective") + " " + nextObjective.localizedDescription;
			if (PlayerPrefs.GetInt("currentObjectiveId") != nextObjective.id)
			{
				AudioManager.Play("ui_new_objective");
				this.currentPanel.AddHandler<UIHandler_QuickScale>();
				PlayerPrefs.SetInt("currentObjectiveId", nextObjective.id);
			}
		}
		else
		{
			this.currentPanel = UISystem.CreateControl<UIControl_Container>("smallPadding");
		}
		Game.uiSafeArea.Add<UIControl_Container>(this.currentPanel, true, -1);
		this.visibleTimer = 0f;
	}

	// Token: 0x06000F5D RID: 3933 RVA: 0x000CB080 File Offset: 0x000C9280
	public override void Update()
	{
		base.Update();
		if (this.currentPanel != null && this.visibleTimer < 2f)
		{
			this.visibleTimer += Time.deltaTime;
			if (this.visibleTimer >= 2f)
			{
				this.currentPanel.FindControl<UIControl_DrawCall>("tag_exclamation", true).AddHandler<UIHandler_QuickScale>();
			}
		}
	}

	// Token: 0x06000F5E RID: 3934 RVA: 0x000CB0F0 File Offset: 0x000C92F0
	public override void Hide()
	{
		if (this.currentPanel != null)
		{
			this.currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			this.currentPanel = null;
		}
		base.Hide();
	}

	// Token: 0x04000AA8 RID: 2728
	private UIControl_Container currentPanel;

	// Token: 0x04000AA9 RID: 2729
	private float visibleTimer;

	// Token: 0x04000AAA RID: 2730
	private float waitBeforeShowingTimer;
}
