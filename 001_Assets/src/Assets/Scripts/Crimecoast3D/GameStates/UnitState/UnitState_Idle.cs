/*
 * Runs the waiting behaviour of a unit with nothing to do. It searches for a target through the
 * findTarget delegate, falling back to findSecondaryTarget, and hands over to MoveIntoIdle when
 * either returns an object. OnStart primes the search counter so the first Update searches at
 * once; after that Update searches every 60 updates. Around this it moves to IdleSheltered, Dead
 * or Retreat when those apply and sets an idle or dance animation once per entry. Friendly units
 * go back to work when their random idle timer runs out, and any unit does so when its standing
 * house is neither a DEObject_House nor a DEObject_Mansion and its machine has an IdleSheltered
 * state.
 */
using Priralin;
using UnityEngine;

public class UnitState_Idle : UnitState {
    public const int kStateID = StateId.Idle;
    public delegate DEObject FindTargetFunc();

    private int idleTimer;
    private FindTargetFunc findTarget;
    private FindTargetFunc findSecondaryTarget;
    /// <summary>
    /// Counts entries into this state instance; only the very first entry zeroes idleTimer.
    /// </summary>
    private int activeCount;
    protected int findTargetLoadBalancer;
    private bool idleAnimSet;

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget) : base(owner) {
        Setup(owner, findTarget, null);
    }

    public UnitState_Idle(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget) : base(owner) {
        Setup(owner, findTarget, findSecondaryTarget);
    }

    protected virtual string danceAnimName {
        get {
            return "dance";
        }
    }

    private void Setup(DEObject_Unit owner, FindTargetFunc findTarget, FindTargetFunc findSecondaryTarget) {
        this.findTarget = findTarget;
        this.findSecondaryTarget = findSecondaryTarget;

        if (findTarget == null) {
            DEDebug.LogError("findTarget is null");
        }
    }

    public override void OnStart(int previousState) {
        FrozenSallyHackFix();

        if (owner != null && owner.world != null) {
            // At random.next = 0.5 this is 300 + 175 = 475 updates before a friendly unit returns
            // to work.
            idleTimer = (int)(300.0f + 350.0f * owner.world.random.next);
        }
        else {
            idleTimer = 400;
        }

        // On the first OnStart of this instance the timer is zeroed, so a friendly unit goes back
        // to work on its first Update unless an earlier check leaves the state.
        if (activeCount++ == 0) {
            idleTimer = 0;
        }

        // Set far above 60 so the first Update runs a target search straight away instead of
        // waiting 60 updates.
        findTargetLoadBalancer = 1000000;
        // Coming back from MoveIntoIdle, the search runs at once. On success SetState has already
        // left this state, so the animation flag is left alone.
        if (previousState == (int)StateType.MoveIntoIdle && DoFindTargetAndPursue()) {
            return;
        }

        idleAnimSet = false;
    }

    /// <summary>
    /// Moves a living unit that sits on or past the 0 to 50 border back inside by epsilon. The
    /// else-if chain corrects at most one axis per call, so at a corner x is fixed first and y on a
    /// later entry.
    /// </summary>
    private void FrozenSallyHackFix() {
        if (owner.hitPoints > 0.0f) {
            Vector3 position = owner.position3D;
            float maxCoord, minCoord, dist;
            float epsilon = 0.0001f;
            maxCoord = 50.0f;
            minCoord = 0.0f;

            if (position.x < minCoord+epsilon) {
                owner.SetPosition(new Vector3(minCoord+epsilon, position.y, position.z));
            }
            else if (position.y < minCoord+epsilon) {
                owner.SetPosition(new Vector3(position.x, minCoord+epsilon, position.z));
            }
            else if ((dist = maxCoord - position.x) < epsilon) {
                owner.SetPosition(new Vector3(maxCoord-epsilon, position.y, position.z));
            }
            else if ((dist = maxCoord - position.y) < epsilon) {
                owner.SetPosition(new Vector3(position.x, maxCoord-epsilon, position.z));
            }
        }
    }

    private void SetIdleAnim() {
        DEObject_UnitStorage storage = owner.house;
        // Dance is only considered when the animation set has one; it then plays on a coin flip,
        // or always while the house holds a party.
        if (owner != null && owner.world != null && owner.animPlayer.HasAnim(danceAnimName)) {
            //Party dance
            if (owner.world.random.next < 0.5f || (storage != null && storage.isThereAPartyGoingOn)) {
                owner.animPlayer.SetAnim(danceAnimName);
                return; //Instaquit
            }
        }

        owner.animPlayer.SetAnim("idle");
    }

    /// <summary>
    /// Zeroes the load balancer so the periodic search restarts its 60-update count, then tries the
    /// primary and secondary finders in order. The result goes into owner.targetObject even when it
    /// is null.
    /// </summary>
    private bool DoFindTargetAndPursue() {
        if (owner.world != null) {
            findTargetLoadBalancer = 0;

            owner.targetObject = findTarget();
            if (owner.targetObject != null) {
                SetState((int)StateType.MoveIntoIdle);
                return true;
            }

            if (findSecondaryTarget != null) {
                owner.targetObject = findSecondaryTarget();
                if (owner.targetObject != null) {
                    SetState((int)StateType.MoveIntoIdle);
                    return true;
                }
            }
        }

        return false;
    }

    public override void Update() {
        // Only returns when SetState reports success, so a unit without a usable IdleSheltered
        // state carries on through the rest of Update.
        if (owner.IsSheltered() && SetState((int)StateType.IdleSheltered)) {
            return;
        }

        if (owner.hitPoints <= 0.0f) {
            SetState((int)StateType.Dead);
            return;
        }

        if (owner.world != null && owner.world.retreatStarted && !owner.friendly) {
            SetState((int)StateType.Retreat);
            return;
        }

        findTargetLoadBalancer++;
        if (findTargetLoadBalancer >= 60) {
            findTargetLoadBalancer = 0;
            if (DoFindTargetAndPursue()) {
                return;
            }
        }

        if (!idleAnimSet) {
            SetIdleAnim ();
            idleAnimSet = true;
        }

        //When the coast is momentarily clear, thugs will slacken off and do something else.
        if (owner.friendly) { //Don't be a slacker, thugs!
            // Only friendly units count down. The ReturnToWork call here does not return, so the
            // house check below still runs in the same Update.
            idleTimer--;
            if (idleTimer <= 0) {
                SetState((int)StateType.ReturnToWork);
            }
        }

        if (owner.house != null && ((owner.house as DEObject_House) == null) && ((owner.house as DEObject_Mansion) == null) && owner.house.hitPoints > 0 && owner.stateMachine.GetState((int)StateType.IdleSheltered) != null) {
            SetState((int)StateType.ReturnToWork);
            return;
        }
  }
}
