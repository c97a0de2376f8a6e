/*
 * Walks a jailed unit to a random spot around the first prison in the world and then hands back to
 * Jailed, so the two states keep the prisoner wandering. Without a prison the unit goes to
 * StandIdle.
 */
using Priralin;
using UnityEngine;

public class UnitState_JailedMove : UnitState {
    private Vector2 targetOffset;

    public UnitState_JailedMove(DEObject_Unit owner) : base(owner) {
    }

    /// <summary>
    /// Looked up again on every access instead of being stored.
    /// </summary>
    DEObject_Prison prison {
        get {
            return owner.world.RetrieveFirst<DEObject_Prison>();
        }
    }

    public override void OnStart(int previousState) {
        SelectTargetPosition();

        if (prison != null) {
            Vector2 delta = prison.position2D + targetOffset - owner.position2D;
            owner.animPlayer.SetAnim("move", delta);
        }
    }

    private void SelectTargetPosition() {
        if (prison != null) {
            Vector2 prisonSize = new Vector2(2.0f, 2.0f);
            Vector2 rand;
            do {
                rand = new Vector2(prisonSize.x * prison.world.random.next, prisonSize.y * prison.world.random.next);
                // The offset lies in a 2 by 2 square around the prison, shifted by +0.5 in y and,
                // from prison level 7, also +0.5 in x. For rand (1.5, 0.2) below level 7 it is (-1
                // + 1.5, -1 + 0.2 + 0.5) = (0.5, -0.3). Spots within 0.5 of the unit are rerolled,
                // so each trip moves it.
                targetOffset = -prisonSize * 0.5f + rand + new Vector2(prison.level >= 7 ? 0.5f : 0.0f, 0.5f);
            }
            while ((prison.position2D + targetOffset - owner.position2D).magnitude < 0.5f);
        }
    }

    public override void Update() {
        base.Update();

        if (prison != null) {
            Vector2 pos = owner.position2D;
            Vector2 moveVector = (prison.position2D + targetOffset - pos);
            if (moveVector.sqrMagnitude <= owner.spreadsheet.movementPerCycle * 1.1f) {
                SetState((int)StateType.Jailed);
                return;
            }

            moveVector = DEMath.MakeLength(moveVector, owner.spreadsheet.movementPerCycle);
            owner.SetPosition(pos + moveVector);
        }
        else {
            SetState((int)StateType.StandIdle);
        }
    }
}
