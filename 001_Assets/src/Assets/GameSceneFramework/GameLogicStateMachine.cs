/*
 * Holds one player's world: the list of game objects plus player-wide fields such as gold, group,
 * shields, key timers and inventory, and a key/value bag, attachedData, for many saved flags.
 * Objects are never added to or removed from the live list directly. AddObject and Remove queue
 * them, and ProcessAddAndRemoveLists applies the queues at the start of Update and of most
 * whole-world loops, so iteration never sees the list change underneath it. State changes arrive
 * as DEObjectData messages; _ProcessMessage routes each by its "id" string and otherwise hands it
 * to the object named by "objectId". ToData and FromData save and rebuild the whole world, with
 * FromData also repairing duplicate ids and rebuilding the navigation grid. Gold is a plain field,
 * while every other currency is spread across the world's DEObject_Storage objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class DEGameState
{
	/// <summary>
	/// One simulation step length; timePerFrame is the same value under a second name.
	/// </summary>
	public const float cycleTime = DEConstants.cDeltaTime60Fps;
	public const float timePerFrame = cycleTime;
	/// <summary>
	/// When customDeploymentFunc is set, CanDeployUnitAt returns its answer and skips the map-edge
	/// and structure checks entirely.
	/// </summary>
	public delegate bool DeploymentFunc (Vector2 position);

	/// <summary>
	/// Filter used by FindClosestNonConnectionObjectMatchingCriteria; returning false excludes a
	/// candidate from the distance comparison.
	/// </summary>
	public delegate bool FindClosestObjectCriteria<T> (T o) where T : DEObject;

	/// <summary>
	/// Pending additions and removals. Both stay null while nothing is queued; AddObject and Remove
	/// create them on demand, and ProcessAddAndRemoveLists consumes them and sets them back to
	/// null.
	/// </summary>
	private List<DEObjectBase> addList;
	private List<DEObjectBase> removeList;
	private DERandom _random;
	/// <summary>
	/// Counter for permanent object ids. NextFixedObjectId pre-increments it, so the next id is
	/// always one above the stored value; FromData raises it to the highest id found among loaded
	/// objects.
	/// </summary>
	public int lastFixedStructureId;
	public string groupName;
	public PlayerSummary.GroupStatus groupStatus;
	/// <summary>
	/// Changed only through SpendGold, GiveGold and FromData; the public gold property is
	/// read-only.
	/// </summary>
	private int _gold;
	public string playerName;
	public bool battleMode;
	public bool battleEndedForcefully;
	public bool battleEndedConditionReached;
	public bool retreatStarted;
	public bool singlePlayerMission;
	public bool softBlocked;
	public int battleMinPoints;
	public int battleMaxPoints;
	/// <summary>
	/// Indexed by DEProtectionType.id. ToData sets it back to null once every entry lies in the
	/// past, and FixupShieldCooldownArraySize grows it when more protection types exist than
	/// entries.
	/// </summary>
	public DateTime[] shieldCooldownExpiries;
	private DEHitRecorder _hitRecorder;
	private DEDeathFrameData _deathRecorder;
	public int lastSpecialOfferId;
	public DESpecialOffer currentSpecialOffer;
	/// <summary>
	/// When not null, AddObject copies each object's recorded death frame onto it as it is queued.
	/// </summary>
	public DEDeathFrameData deathFrames;
	private DEInventory _inventory;
	/// <summary>
	/// Read by GetFinalBattleSummary to weigh the attacker's lost firepower; that method's
	/// attackingWorld parameter is used only for names and ids.
	/// </summary>
	public DEGameState attacker;
	/// <summary>
	/// Saved descriptor list that ProcessMessage_DeployReinforcements turns into units inside one
	/// vehicle.
	/// </summary>
	public DEObjectData reinforcementsData;
	/// <summary>
	/// Holds delivered order ids under keys "order_0", "order_1" and so on, filled without gaps;
	/// the lookup methods stop at the first empty key.
	/// </summary>
	private DEObjectData deliveredPurchases;
	private DEBattleSummary _battleSummary;
	private DEObjectives _objectives;
	private DEChatPlayerList _chatMutedList;
	private DEChatPlayerList _chatOpenTabList;
	public int flockingPointCounter;
	/// <summary>
	/// Advanced once per Update; CountDestroyedBuildingsFrameCached uses it as the stamp of the
	/// cycle its cached count belongs to.
	/// </summary>
	private int _updateCount;
	private DEGameStats1 _gameStats1;
	/// <summary>
	/// Only consulted by now when battleMode is false; with both set, battleDateTime wins.
	/// </summary>
	public bool forceTime;
	private DEObjectData _attachedData;
	private int _lastFriendlyUnitObjectId;
	public DeploymentFunc customDeploymentFunc;
	/// <summary>
	/// Cached result and its cycle stamp for CountDestroyedBuildingsFrameCached; the stamp starts
	/// at -1 so the first call always counts.
	/// </summary>
	private int CountDestroyedBuildingsFrameCached_lastCount;
	/// <summary>
	/// Per-tile record of the structure occupying each tile, indexed by Map.PositionToTileIndex and
	/// filled by the structures' own UpdateNavigationGrid calls. A null entry means the tile is
	/// free; IsWalkable reads it.
	/// </summary>
	private DEObject_Structure[] _navigationGrid = new DEObject_Structure[2500];
	/// <summary>
	/// The live object list. objects_Units mirrors only its units and is kept in step by
	/// ProcessAddAndRemoveLists and DoRemove, so UnitCount and GetUnitByIndex can avoid scanning
	/// everything.
	/// </summary>
	private List<DEObjectBase> objects = new List<DEObjectBase> ();
	private List<DEObject_Unit> objects_Units = new List<DEObject_Unit> ();
	/// <summary>
	/// The -1 starting values below (leaderboard, trophies, group, world) and DateTime.MinValue
	/// dates mark "not set"; ToData and FromData use the same defaults, so an unset field survives
	/// a save and load unchanged.
	/// </summary>
	public int lastKnownLeaderboardPosition = -1;
	public int totalPoints = 100;
	public int totalTrophies = -1;
	public DateTime groupIdDateJoined = DateTime.MinValue;
	/// <summary>
	/// Negative means not in a group; Update then clears the protector and protected ids every
	/// cycle.
	/// </summary>
	private int _groupId = -1;
	public int worldId = -1;
	public DateTime lastRemovableGiven = DateTime.MinValue;
	public DateTime battleDateTime = DateTime.MinValue;
	public DateTime shieldExpiresOn = DateTime.MinValue;
	public DateTime bannedFromChatUntil = DateTime.MinValue;
	public DateTime dateCreated = DateTime.MinValue;
	/// <summary>
	/// A value of -1 means not loaded yet; the matching getter fetches the setting and caches it
	/// only once it is positive.
	/// </summary>
	private float _difficultyTweak_Level5Buildings = -1f;
	private float _difficultyTweak_LevelMaxBuildings = -1f;
	private DateTime dateLastSharedOnSocial = DateTime.MinValue;
	public DEGameStats gameStats = new DEGameStats ();
	public DateTime forcedTime = DateTime.MinValue;
	public DateTime nextIronKey = DateTime.MinValue;
	public DateTime nextSilverKey = DateTime.MinValue;
	public DateTime nextGoldenKey = DateTime.MinValue;
	/// <summary>
	/// Starts at -2, which ToData leaves out of the save. The henchman-tutorial message moves it to
	/// -1, firing a henchman also sets -1, and any value of 0 or more is a hired henchman's id.
	/// </summary>
	private int _henchmanId = -2;
	/// <summary>
	/// Separate counting-down bands for temporary ids: friendly units take -1, -2 and so on,
	/// hostile units start below -5000000 and other objects below -10000000, so the kinds stay
	/// apart until a band counts into the next.
	/// </summary>
	private int _lastNonFriendlyUnitObjectId = -5000000;
	private int _lastObjectId_Other = -10000000;
	/// <summary>
	/// Cached answer of CalcWorldHousingSpaceLeftForNewUnitsCached; -1 marks it stale and
	/// ResetWorldHousingSpaceLeftCache restores that value.
	/// </summary>
	private int cachedCWHSLFNUCResult = -1;
	private int CountDestroyedBuildingsFrameCached_lastComputedCycle = -1;

	public DEGameState ()
	{
	}

	/// <summary>
	/// Set true by ProcessMessage the first time any message is handled successfully; never cleared
	/// here.
	/// </summary>
	public bool hasProcessedMessages { get; private set; }

	/// <summary>
	/// Exposes the array itself, so structures and callers write straight into the grid this world
	/// reads.
	/// </summary>
	public DEObject_Structure[] navigationGrid {
		get {
			return _navigationGrid;
		}
	}

	/// <summary>
	/// Changing the id stamps the join date with server time, and any negative id then wipes the
	/// date back to MinValue. For example, going from -1 to 7 stamps now, while setting -1 clears
	/// it. FromData assigns the date again right after the id, so a loaded world keeps its saved
	/// date.
	/// </summary>
	public int groupId {
		get {
			return _groupId;
		}
		set {
			if (_groupId != value) {
				groupIdDateJoined = DE.serverNow;
			}
			_groupId = value;
			if (value < 0) {
				groupIdDateJoined = DateTime.MinValue;
			}
		}
	}

	public int gold {
		get {
			return _gold;
		}
	}

	/// <summary>
	/// The world id doubles as this game state's id.
	/// </summary>
	public int id {
		get {
			return worldId;
		}
	}

	/// <summary>
	/// Stored inverted under "suppressOnlineIndicator", so a world that never set the key reads as
	/// showing the indicator.
	/// </summary>
	public bool onlineIndicator {
		get {
			return !attachedData.GetBool ("suppressOnlineIndicator");
		}
		set {
			attachedData.SetBool ("suppressOnlineIndicator", !value);
		}
	}

	public string referralCodeUsed {
		get {
			return attachedData.GetString ("referralCodeUsed", null);
		}
		set {
			attachedData.SetString ("referralCodeUsed", value);
		}
	}

	public bool isShowdownRaid {
		get {
			return attachedData.GetBool ("isShowdownRaid");
		}
		set {
			attachedData.SetBool ("isShowdownRaid", value);
		}
	}

	public int giveGoldToAllPlayers_Version {
		get {
			return attachedData.GetInt ("giveGoldToAllPlayers_Version", 0);
		}
		set {
			attachedData.SetInt ("giveGoldToAllPlayers_Version", value);
		}
	}

	/// <summary>
	/// Measured against now, so during a battle the remaining shield is counted from the battle's
	/// fixed time, and never goes below zero.
	/// </summary>
	public TimeSpan shieldTimeLeft {
		get {
			return shieldExpiresOn > now ? shieldExpiresOn.Subtract (now) : TimeSpan.Zero;
		}
	}

	public bool isBannedFromChat {
		get {
			return bannedFromChatUntil > now;
		}
	}

	/// <summary>
	/// Created on first access; GetFinalBattleSummary serializes its contents into the summary.
	/// </summary>
	public DEHitRecorder hitRecorder {
		get {
			if (_hitRecorder != null)
				return _hitRecorder;
			_hitRecorder = new DEHitRecorder ();
			return hitRecorder;
		}
	}

	/// <summary>
	/// Created on first access, separate from the deathFrames field that AddObject reads from.
	/// </summary>
	public DEDeathFrameData deathRecorder {
		get {
			if (_deathRecorder != null)
				return _deathRecorder;
			_deathRecorder = new DEDeathFrameData ();
			return _deathRecorder;
		}
	}

	/// <summary>
	/// Created on first access, so reading this property never yields null.
	/// </summary>
	public DEInventory inventory {
		get {
			if (_inventory == null)
				_inventory = new DEInventory ();
			return _inventory;
		}
	}

	/// <summary>
	/// Cached only when positive; a zero or negative setting is fetched again on every read.
	/// </summary>
	public float difficultyTweak_Level5Buildings {
		get {
			if (_difficultyTweak_Level5Buildings > 0f)
				return _difficultyTweak_Level5Buildings;
			_difficultyTweak_Level5Buildings = DE.settings.difficultyTweak_Level5Buildings;
			return _difficultyTweak_Level5Buildings;
		}
	}

	public float difficultyTweak_LevelMaxBuildings {
		get {
			if (_difficultyTweak_LevelMaxBuildings > 0f)
				return _difficultyTweak_LevelMaxBuildings;
			_difficultyTweak_LevelMaxBuildings = DE.settings.difficultyTweak_LevelMaxBuildings;
			return _difficultyTweak_LevelMaxBuildings;
		}
	}

	public DEBattleSummary battleSummary {
		get {
			if (_battleSummary == null)
				_battleSummary = new DEBattleSummary ();
			return _battleSummary;
		}
	}

	/// <summary>
	/// True once the time since the last successful share exceeds the configured minimum; the
	/// MinValue default makes it true for a world that never shared.
	/// </summary>
	public bool allowSocialSharing {
		get {
			return DE.serverNow.Subtract (dateLastSharedOnSocial) > DE.settings.socialSharing_MinInterval;
		}
	}

	public DEObjectives objectives {
		get {
			if (_objectives == null)
				_objectives = new DEObjectives ();
			return _objectives;
		}
	}

	public DEChatPlayerList chatMutedList {
		get {
			return _chatMutedList;
		}
	}

	public DEChatPlayerList chatOpenTabList {
		get {
			return _chatOpenTabList;
		}
	}

	/// <summary>
	/// Read from the first mansion's spreadsheet "raidCost" entry; with no mansion a fixed zero
	/// amount is parsed instead.
	/// </summary>
	public DECurrencyAmount raidCost {
		get {
			DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
			if (mansion != null)
				return DECurrencyAmount.FromString (mansion.spreadsheet.GetString ("raidCost", "0 G"));
			return DECurrencyAmount.FromString ("0 C");
		}
	}

	public int updateCount {
		get {
			return _updateCount;
		}
	}

	/// <summary>
	/// Overwrites the cycle counter directly, which also moves the stamp
	/// CountDestroyedBuildingsFrameCached compares against.
	/// </summary>
	public void SetUpdateCount (int c)
	{
		_updateCount = c;
	}

	public DEGameStats1 gameStats1 {
		get {
			if (_gameStats1 == null)
				_gameStats1 = new DEGameStats1 ();
			return _gameStats1;
		}
	}

	/// <summary>
	/// Any key timer dated before this threshold counts as idle; ClaimKey parks a claimed timer one
	/// hour before it, and ToData saves only timers above it.
	/// </summary>
	private DateTime minKeyDateThreshold {
		get {
			return new DateTime (2000, 1, 1);
		}
	}

	/// <summary>
	/// Checks iron, then silver, then gold, returning the first running timer whose time has
	/// passed; null when none is ready.
	/// </summary>
	public string GetClaimableKeyItemId ()
	{
		if (nextIronKey > minKeyDateThreshold && DE.serverNow > nextIronKey)
			return "key_iron";
		if (nextSilverKey > minKeyDateThreshold && nextSilverKey < DE.serverNow)
			return "key_silver";
		if (nextGoldenKey > minKeyDateThreshold && nextGoldenKey < DE.serverNow)
			return "key_gold";
		return null;
	}

	/// <summary>
	/// Applies the same tests StartKeyTimers uses: an idle timer and no key of that kind in the
	/// inventory, plus a mansion-level check for the gold key.
	/// </summary>
	public bool canStartKeyTimer {
		get {
			if (nextIronKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Iron> ())
				return true;
			if (nextSilverKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Silver> ())
				return true;
			return nextGoldenKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Gold> () && DEItem_Key_Gold.HasMansionLevelToStartTimer (this);
		}
	}

	/// <summary>
	/// The flags from here on live in attachedData, so they are saved and loaded with it; the
	/// second GetBool or GetInt argument is the value used while the key is absent.
	/// </summary>
	public bool unlimitedBuildings {
		get {
			return attachedData.GetBool ("unlimitedBuildings", false);
		}
		set {
			attachedData.SetBool ("unlimitedBuildings", value);
		}
	}

	public bool unlockAllUnits {
		get {
			return attachedData.GetBool ("unlockAllUnits", false);
		}
		set {
			attachedData.SetBool ("unlockAllUnits", value);
		}
	}

	public bool unlockAllHenchmen {
		get {
			return attachedData.GetBool ("unlockAllHenchmen", false);
		}
		set {
			attachedData.SetBool ("unlockAllHenchmen", value);
		}
	}

	public int crewCardsUsed {
		get {
			return attachedData.GetInt ("crewCardsUsed", 0);
		}
		set {
			attachedData.SetInt ("crewCardsUsed", value);
		}
	}

	/// <summary>
	/// Unlike the other flags, this one defaults to true when the key is missing.
	/// </summary>
	public bool deductKilledTroops {
		get {
			return attachedData.GetBool ("deductKilledTroops", true);
		}
		set {
			attachedData.SetBool ("deductKilledTroops", value);
		}
	}

	public bool unlimitedUnits {
		get {
			return attachedData.GetBool ("unlimitedUnits", false);
		}
		set {
			attachedData.SetBool ("unlimitedUnits", value);
		}
	}

	public bool forceLeaveDefendingUnits {
		get {
			return attachedData.GetBool ("forceLeaveDefendingUnits", false);
		}
		set {
			attachedData.SetBool ("forceLeaveDefendingUnits", value);
		}
	}

	public bool blockMapEdgeDeployment {
		get {
			return attachedData.GetBool ("blockMapEdgeDeployment", false);
		}
		set {
			attachedData.SetBool ("blockMapEdgeDeployment", value);
		}
	}

	/// <summary>
	/// Protector and protected ids default to -1; Update forces all three back to -1 whenever
	/// groupId is negative.
	/// </summary>
	public int protectorId {
		get {
			return attachedData.GetInt ("protectorId", -1);
		}
		set {
			attachedData.SetInt ("protectorId", value);
		}
	}

	public int protectorHenchmanId {
		get {
			return attachedData.GetInt ("protectorHenchmanId", -1);
		}
		set {
			attachedData.SetInt ("protectorHenchmanId", value);
		}
	}

	public int protectedId {
		get {
			return attachedData.GetInt ("protectedId", -1);
		}
		set {
			attachedData.SetInt ("protectedId", value);
		}
	}

	public bool disableChatReporting {
		get {
			return attachedData.GetBool ("disableChatReporting", false);
		}
		set {
			attachedData.SetBool ("disableChatReporting", value);
		}
	}

	/// <summary>
	/// True either through the flag or through a positive "acceptAndBanChatReportsDays" count; the
	/// setter zeroes that count, so assigning false removes both sources.
	/// </summary>
	public bool isChatModerator {
		get {
			return attachedData.GetBool ("isChatModerator") || attachedData.GetInt ("acceptAndBanChatReportsDays", 0) > 0;
		}
		set {
			attachedData.SetBool ("isChatModerator", value);
			attachedData.SetInt ("acceptAndBanChatReportsDays", 0);
		}
	}

	public string countryCode {
		get {
			return attachedData.GetString ("countryCode", null);
		}
		set {
			attachedData.SetString ("countryCode", value);
		}
	}

	/// <summary>
	/// Assigning null deletes the stored descriptor key rather than storing an empty value.
	/// </summary>
	public DEIconDescriptor playerIcon {
		get {
			if (attachedData.GetData ("playerIconDescriptor") != null)
				return DEIconDescriptor.FromData (attachedData.GetData ("playerIconDescriptor"));
			return null;
		}
		set {
			if (value == null)
				attachedData.RemoveKey ("playerIconDescriptor");
			else
				attachedData.SetData ("playerIconDescriptor", value.ToData ());
		}
	}

	/// <summary>
	/// Each unlocked element is a separate attachedData flag named by prefix plus path; a null or
	/// empty path reads as locked and is ignored when set.
	/// </summary>
	public bool IsIconElementUnlocked (string elementPath)
	{
		if (elementPath == null || elementPath.Length < 1)
			return false;
		return attachedData.GetBool ("iconElementUnlocked_" + elementPath, false);
	}

	public void SetIconElementUnlocked (string elementPath, bool unlocked)
	{
		if (elementPath == null || elementPath.Length < 1)
			return;
		attachedData.SetBool ("iconElementUnlocked_" + elementPath, unlocked);
	}

	/// <summary>
	/// The mansion level times the configured multiplier, truncated; for example level 5 with a
	/// multiplier of 1.5 gives 7. No mansion gives 0.
	/// </summary>
	public int numberOfGangstersToSendWhenProtecting {
		get {
			DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
			if (mansion == null)
				return 0;
			return (int)(mansion.level * DE.settings.watchBackUnitsToSendMultiplier);
		}
	}

	public int henchmanId {
		get {
			return _henchmanId;
		}
	}

	/// <summary>
	/// Null whenever the id is negative, which covers both -2 and -1.
	/// </summary>
	public DEHenchman henchman {
		get {
			return _henchmanId >= 0 ? DEHenchmen.Get (_henchmanId) : null;
		}
	}

	public DateTime lastTimeSnitched {
		get {
			return attachedData.GetDate ("lastTimeSnitched");
		}
		set {
			attachedData.SetDate ("lastTimeSnitched", value);
		}
	}

	public DateTime timeJoinedMafia {
		get {
			return attachedData.GetDate ("timeJoinedMafia");
		}
		set {
			attachedData.SetDate ("timeJoinedMafia", value);
		}
	}

	/// <summary>
	/// Takes the larger of two waits, the time left on the interval since joining the group and the
	/// snitch cooldown; the result goes negative once both have passed.
	/// </summary>
	public TimeSpan timeToAllowSnitching {
		get {
			return DEMath.Max (timeJoinedMafia.Add (DE.snitchTimeInterval).Subtract (DE.serverNow), snitchCooldownTimeLeft);
		}
	}

	/// <summary>
	/// Goes negative once the interval since the last snitch has passed.
	/// </summary>
	public TimeSpan snitchCooldownTimeLeft {
		get {
			return lastTimeSnitched.Add (DE.snitchTimeInterval).Subtract (DE.serverNow);
		}
	}

	public bool goldSecretAwarded {
		get {
			return attachedData.GetBool ("goldSecretAwarded", false);
		}
		set {
			attachedData.SetBool ("goldSecretAwarded", value);
		}
	}

	/// <summary>
	/// Created empty on first access; SetAttachedData replaces the whole bag, and a null passed
	/// there is replaced by a fresh empty bag on the next read.
	/// </summary>
	public DEObjectData attachedData {
		get {
			if (_attachedData == null)
				_attachedData = new DEObjectData ();
			return _attachedData;
		}
	}

	public void SetAttachedData (DEObjectData data)
	{
		_attachedData = data;
	}

	/// <summary>
	/// Only the first delivered-order slot is checked, since orders are stored without gaps.
	/// </summary>
	public bool hasMadePurchases {
		get {
			return deliveredPurchases != null && deliveredPurchases.GetString ("order_0") != null;
		}
	}

	/// <summary>
	/// The clock every time-based check in this class reads: the fixed battleDateTime during a
	/// battle, then forcedTime when forceTime is set, otherwise server time.
	/// </summary>
	public DateTime now {
		get {
			if (battleMode)
				return battleDateTime;
			if (!forceTime)
				return DE.serverNow;
			return forcedTime;
		}
	}

	public DERandom random {
		get {
			if (_random == null)
				_random = new DERandom ();
			return _random;
		}
	}

	/// <summary>
	/// Pre-increment, so the first call after loading returns lastFixedStructureId + 1 and the
	/// counter always holds the last id handed out.
	/// </summary>
	public int NextFixedObjectId ()
	{
		return ++lastFixedStructureId;
	}

	/// <summary>
	/// Counters are decremented before use, so the first friendly unit gets -1, the first hostile
	/// unit -5000001 and the first other object -10000001.
	/// </summary>
	public int NextTemporaryObjectId (DEObject o)
	{
		if (o is DEObject_Unit) {
			DEObject_Unit unit = o as DEObject_Unit;
			if (unit.friendly)
				return --_lastFriendlyUnitObjectId;
			return --_lastNonFriendlyUnitObjectId;
		}
		return --_lastObjectId_Other;
	}

	/// <summary>
	/// Pending adds and removes are applied first, so objects queued last cycle are updated from
	/// this one. The count is taken before the loop and anything added during it waits in addList
	/// for the next cycle. Objects flagged by Remove are skipped even though they are still in the
	/// list.
	/// </summary>
	public virtual void Update ()
	{
		ProcessAddAndRemoveLists ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObjectBase o = objects [i];
			if (!o._markedAsRemoved)
				o.Update ();
		}
		if (groupId < 0) {
			protectedId = -1;
			protectorId = -1;
			protectorHenchmanId = -1;
		}
		_updateCount++;
	}

	/// <summary>
	/// Runs only the NPC units and leaves the cycle counter untouched, so frame-cached counts are
	/// not advanced.
	/// </summary>
	public void UpdateNPCs ()
	{
		ProcessAddAndRemoveLists ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObjectBase o = objects [i];
			if (o is DEObject_Unit_NPC && !o._markedAsRemoved)
				o.Update ();
		}
	}

	/// <summary>
	/// Every living hostile unit that is not in state 19 or 20 is switched to state 15;
	/// retreatStarted is set after the loop even when no unit matched.
	/// </summary>
	public void StartRetreat ()
	{
		ProcessAddAndRemoveLists ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Unit unit = objects [i] as DEObject_Unit;
			if (unit != null && !unit._markedAsRemoved && !unit.friendly && unit.stateMachine.currentStateId != 19 && unit.stateMachine.currentStateId != 20 && unit.hitPoints > 0f)
				unit.stateMachine.SetState (15);
		}
		retreatStarted = true;
	}

	/// <summary>
	/// Each living hostile unit is forced dead and then put in state 10; friendly units are
	/// untouched.
	/// </summary>
	public void KillAttackingUnits ()
	{
		ProcessAddAndRemoveLists ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Unit unit = objects [i] as DEObject_Unit;
			if (unit != null && !unit._markedAsRemoved && !unit.friendly && unit.hitPoints > 0f) {
				unit.ForceDead ();
				unit.stateMachine.SetState (10);
			}
		}
	}

	/// <summary>
	/// The winner is decided from a fresh summary with this world as both sides and battle id -1,
	/// which is nonzero and so passes GetFinalBattleSummary's check. If the attacker lost, the
	/// hostile units are killed first. Living units then get state 14 for the winning side and 13
	/// for the losing side, taking friendly units as the defenders; units already in the target
	/// state are not reset.
	/// </summary>
	public void SetUnitsBattleEndedState ()
	{
		bool attackerWon = GetFinalBattleSummary (this, -1, 0, 0).attackerWon;
		if (!attackerWon)
			KillAttackingUnits ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Unit unit = objects [i] as DEObject_Unit;
			if (unit != null && unit.hitPoints > 0f) {
				int state = 0;
				if (unit.friendly)
					state = attackerWon ? 13 : 14;
				else
					state = attackerWon ? 14 : 13;
				if (unit.stateMachine.currentStateId != state)
					unit.stateMachine.SetState (state);
			}
		}
	}

	/// <summary>
	/// Unit storages are inserted at the front and everything else is appended, so loops over
	/// objects, Update included, reach storages before other objects. Additions run before
	/// removals, so an object queued both ways in one batch ends up removed.
	/// </summary>
	public void ProcessAddAndRemoveLists ()
	{
		if (addList != null) {
			for (int i = 0; i < addList.Count; i++) {
				DEObjectBase o = addList [i];
				if (o is DEObject_UnitStorage)
					objects.Insert (0, o);
				else
					objects.Add (o);
				if (o is DEObject_Unit)
					objects_Units.Add (o as DEObject_Unit);
			}
			addList = null;
		}
		if (removeList != null) {
			for (int i = 0; i < removeList.Count; i++) {
				DoRemove (removeList [i]);
			}
			removeList = null;
		}
	}

	/// <summary>
	/// Collides the area against each structure's outer bounds, so a structure's margin counts as
	/// occupied.
	/// </summary>
	public bool HasStructures (FShape area)
	{
		return GetObjectInArea<DEObject_Structure> (area, true) != null;
	}

	/// <summary>
	/// Map-edge positions are allowed unless blockMapEdgeDeployment is set. Anywhere else, a
	/// position is refused when it falls inside any non-navigable structure's outer bounds widened
	/// by 2 units on each axis; navigable structures never block deployment.
	/// </summary>
	public bool CanDeployUnitAt (Vector2 position)
	{
		if (customDeploymentFunc != null)
			return customDeploymentFunc (position);
		bool onMapEdge = Map.IsOnMapEdge (position);
		if (onMapEdge && blockMapEdgeDeployment)
			return false;
		if (onMapEdge)
			return true;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null && !structure.isNavigable) {
				FShape_Rect bounds = structure.outerBounds;
				bounds.size = bounds.size + Vector2.one * 2f;
				if (bounds.ContainsPoint (position))
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The queried structure collides with its own bounds, so it is skipped and only another
	/// structure counts as an overlap. A null structure reports false.
	/// </summary>
	public bool HasOverlappingStructures (DEObject_Structure obj)
	{
		if (obj == null)
			return false;
		List<DEObject_Structure> overlapping = GetObjectsInArea<DEObject_Structure> (obj.outerBounds, true);
		if (overlapping != null) {
			for (int i = 0; i < overlapping.Count; i++) {
				if (overlapping [i] != obj)
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Linear scan in list order that returns the first hit; objects still waiting in addList are
	/// not searched.
	/// </summary>
	public T GetObjectInArea<T> (FShape area, bool useOuterBounds) where T : DEObject
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null) {
				FShape shape = useOuterBounds ? candidate.outerBounds : candidate.shape;
				if (shape.Collide (area))
					return candidate;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null rather than an empty list when nothing collides, so callers must check for null
	/// before iterating.
	/// </summary>
	public List<T> GetObjectsInArea<T> (FShape area, bool userOuterBounds) where T : DEObject
	{
		List<T> result = null;
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null) {
				FShape shape = userOuterBounds ? candidate.outerBounds : candidate.shape;
				if (shape.Collide (area)) {
					if (result == null)
						result = new List<T> ();
					result.Add (candidate);
				}
			}
		}
		return result;
	}

	public T GetObjectInArea<T> (FShape area) where T : DEObject
	{
		return GetObjectInArea<T> (area, false);
	}

	public DEObject GetObjectInArea (FShape area)
	{
		return GetObjectInArea<DEObject> (area);
	}

	/// <summary>
	/// Probes with a 1 by 1 rectangle at the point against outer bounds.
	/// </summary>
	public DEObject GetObjectAtPosition (Vector2 p)
	{
		return GetObjectInArea<DEObject> (new FShape_Rect (p, new Vector2 (1f, 1f)), true);
	}

	public T GetObjectAtPosition<T> (Vector2 p) where T : DEObject
	{
		return GetObjectInArea<T> (new FShape_Rect (p, new Vector2 (1f, 1f)), true);
	}

	public List<T> GetObjectsAtPosition<T> (Vector2 p, float squareSize = 1f) where T : DEObject
	{
		return GetObjectsInArea<T> (new FShape_Rect (p, new Vector2 (squareSize, squareSize)), true);
	}

	/// <summary>
	/// Navigable structures are skipped before the filter runs. Distance is the squared gap from p
	/// to the nearest point of the candidate's shape, and ties keep the earlier object; null when
	/// no candidate passes.
	/// </summary>
	public T FindClosestNonConnectionObjectMatchingCriteria<T> (Vector2 p, FindClosestObjectCriteria<T> del) where T : DEObject
	{
		float closestDistance = float.MaxValue;
		T closest = null;
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			DEObject_Structure structure = candidate as DEObject_Structure;
			if (candidate == null)
				continue;
			if (structure != null && structure.isNavigable)
				continue;
			if (del (candidate)) {
				float distance = (candidate.shape.ClosestPoint (p) - p).sqrMagnitude;
				if (distance < closestDistance) {
					closest = candidate;
					closestDistance = distance;
				}
			}
		}
		return closest;
	}

	public T FindClosestObject<T> (Vector2 p) where T : DEObject
	{
		return FindClosestNonConnectionObjectMatchingCriteria<T> (p, o => true);
	}

	/// <summary>
	/// Passing a null output allocates a two-slot array that grows as needed.
	/// </summary>
	public T[] GetObjects<T> (T[] output = null) where T : DEObject
	{
		return GetObjects<T> (output, -1);
	}

	/// <summary>
	/// Fills output with matches from objects and then from addList, doubling the array whenever it
	/// is full. For example, 5 matches in a fresh two-slot array grow it to 4 and then 8, leaving
	/// slots 5 to 7 null. No count is returned, so callers read until the first null.
	/// </summary>
	public T[] GetObjects<T> (T[] output, int knownSize) where T : DEObject
	{
		if (output == null)
			output = knownSize > 0 ? new T[knownSize] : new T[2];
		int found = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null) {
				if (output.Length < found + 1) {
					T[] grown = new T[output.Length * 2];
					output.CopyTo (grown, 0);
					output = grown;
				}
				output [found] = candidate;
				found++;
			}
		}
		for (int i = 0; addList != null && i < addList.Count; i++) {
			T candidate = addList [i] as T;
			if (candidate != null) {
				if (output.Length < found + 1) {
					T[] grown = new T[output.Length * 2];
					output.CopyTo (grown, 0);
					output = grown;
				}
				output [found] = candidate;
				found++;
			}
		}
		return output;
	}

	/// <summary>
	/// Shuts down each live object but leaves the list itself and any queued additions in place.
	/// </summary>
	public void Shutdown ()
	{
		for (int i = 0; i < objects.Count; i++) {
			objects [i].Shutdown ();
		}
	}

	/// <summary>
	/// Several fields are written only when they differ from the defaults FromData assumes, so
	/// leaving a key out restores the same value. The shield and chat-ban dates are saved only
	/// while they still lie ahead of now, and the battle time only in battle mode.
	/// </summary>
	public DEObjectData ToData ()
	{
		DEObjectData data = new DEObjectData ();
		data.SetInt ("lastFixedStructureId", lastFixedStructureId);
		if (battleMode)
			data.SetBool ("battleMode", battleMode);
		if (singlePlayerMission)
			data.SetBool ("singlePlayerMission", true);
		if (henchmanId != -2)
			data.SetInt ("henchmanId", henchmanId);
		if (groupId >= 0)
			data.SetInt ("groupId", groupId);
		if (groupIdDateJoined > DateTime.MinValue)
			data.SetDate ("groupIdDateJoined", groupIdDateJoined);
		if (softBlocked)
			data.SetBool ("softBlocked", true);
		data.SetInt ("gold", gold);
		data.SetInt ("worldId", worldId);
		data.SetString ("playerName", playerName);
		data.SetInt ("totalPoints", totalPoints);
		data.SetInt ("totalTrophies", totalTrophies);
		data.SetData ("deliveredPurchases", deliveredPurchases);
		data.SetDate ("lastRemovableGiven", lastRemovableGiven);
		data.SetString ("groupName", groupName);
		data.SetData ("gameStats", DEObjectDataExtensions.ToData<DEGameStats> (gameStats));
		if (_gameStats1 != null)
			data.SetData ("_gameStats1", _gameStats1.ToData ());
		data.SetInt ("groupStatus", (int)groupStatus);
		data.SetDate ("dateFirstPlayed", dateCreated);
		data.SetInt ("lastKnownLeaderboardPosition", lastKnownLeaderboardPosition);
		if (chatOpenTabList != null)
			data.SetData ("chatOpenTabList", chatOpenTabList.ToData ());
		if (chatMutedList != null)
			data.SetData ("chatMutedList", chatMutedList.ToData ());
		if (_objectives != null)
			data.SetData ("objectives", _objectives.ToData ());
		if (shieldExpiresOn > now)
			data.SetDate ("shieldExpiresOn", shieldExpiresOn);
		if (bannedFromChatUntil > now)
			data.SetDate ("bannedFromChatUntil", bannedFromChatUntil);
		if (battleMode)
			data.SetDate ("battleDateTime", battleDateTime);
		if (!attachedData.isEmpty)
			data.SetData ("attachedData", attachedData);

		// Drops the cooldown array when every entry has passed, which also changes the live field,
		// not just the saved copy; a null array passes through unchanged.
		bool allCooldownsExpired = true;
		for (int i = 0; shieldCooldownExpiries != null && i < shieldCooldownExpiries.Length; i++) {
			if (shieldCooldownExpiries [i] > now) {
				allCooldownsExpired = false;
				break;
			}
		}
		if (allCooldownsExpired)
			shieldCooldownExpiries = null;
		if (shieldCooldownExpiries != null)
			data.SetData ("shieldCooldownExpiries", DEObjectDataExtensions.ToData<DateTime[]> (shieldCooldownExpiries));

		// Objects are stored as "object0", "object1" and so on with no gaps, matching the loop in
		// FromData that stops at the first missing key; objects not saved with the game state are
		// skipped without using a number.
		int savedCount = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject obj = objects [i] as DEObject;
			if (obj != null && obj.isSavedWithGameState) {
				data.SetData ("object" + savedCount, obj.Save ());
				savedCount++;
			}
		}
		// The share date is kept only while sharing is still blocked; once the interval has
		// passed, leaving it out yields the MinValue default, which also allows sharing.
		if (!allowSocialSharing)
			data.SetDate ("dateLastSharedOnSocial", dateLastSharedOnSocial);
		// The inventory getter never returns null, so an inventory entry is always written.
		if (inventory != null)
			data.SetData ("inventory", inventory.ToData ());
		if (nextIronKey > minKeyDateThreshold)
			data.SetDate ("nextIronKey", nextIronKey);
		if (nextSilverKey > minKeyDateThreshold)
			data.SetDate ("nextSilverKey", nextSilverKey);
		if (nextGoldenKey > minKeyDateThreshold)
			data.SetDate ("nextGoldenKey", nextGoldenKey);
		data.SetInt ("lastSpecialOfferId", lastSpecialOfferId);
		if (currentSpecialOffer != null)
			data.SetData ("currentSpecialOffer", currentSpecialOffer.ToData ());
		if (battleMinPoints != 0)
			data.SetInt ("battleMinPoints", battleMinPoints);
		if (battleMaxPoints != 0)
			data.SetInt ("battleMaxPoints", battleMaxPoints);
		return data;
	}

	/// <summary>
	/// An expired shield restarts from server time, while a running one is extended from its
	/// current end. For example, 2 hours left plus one day gives 26 hours left.
	/// </summary>
	public void AddShieldTime (TimeSpan time)
	{
		if (shieldExpiresOn <= DE.serverNow)
			shieldExpiresOn = DE.serverNow;
		shieldExpiresOn = shieldExpiresOn.Add (time);
	}

	/// <summary>
	/// Fields are read first, then objects are rebuilt from "object0" upward. A missing object
	/// entry or an unknown type id abandons the whole load and returns null, while an object whose
	/// Restore fails is logged and dropped. Afterwards ids are repaired, the queues are applied and
	/// every structure refills the navigation grid.
	/// </summary>
	public static DEGameState FromData (DEObjectData data, DEDeathFrameData deathFrames = null)
	{
		if (data == null)
			return null;
		DEGameState state = new DEGameState ();
		state.deathFrames = deathFrames;
		state.softBlocked = data.GetBool ("softBlocked", false);
		state.battleMode = data.GetBool ("battleMode", false);
		state.singlePlayerMission = data.GetBool ("singlePlayerMission", false);
		state.battleDateTime = data.GetDate ("battleDateTime");
		state.lastFixedStructureId = data.GetInt ("lastFixedStructureId");
		// Falls back to the "runes" key when no "gold" key was saved.
		state._gold = data.ContainsKey ("gold") ? data.GetInt ("gold") : data.GetInt ("runes");
		state.worldId = data.GetInt ("worldId", -1);
		state.playerName = data.GetString ("playerName", null);
		state.totalPoints = data.GetInt ("totalPoints", 100);
		state.deliveredPurchases = data.GetData ("deliveredPurchases");
		state.groupId = data.GetInt ("groupId", -1);
		state.groupIdDateJoined = data.GetDate ("groupIdDateJoined", DateTime.MinValue);
		state.groupName = data.GetString ("groupName", null);
		state.groupStatus = (PlayerSummary.GroupStatus)data.GetInt ("groupStatus");
		state.lastRemovableGiven = data.GetDate ("lastRemovableGiven");
		state.bannedFromChatUntil = data.GetDate ("bannedFromChatUntil", DateTime.MinValue);
		state.shieldExpiresOn = data.GetDate ("shieldExpiresOn", DateTime.MinValue);
		state.lastKnownLeaderboardPosition = data.GetInt ("lastKnownLeaderboardPosition");
		// Defaults to -2 because ToData leaves that value out.
		state._henchmanId = data.GetInt ("henchmanId", -2);
		state._attachedData = data.ContainsKey ("attachedData") ? data.GetData ("attachedData") : null;
		state._objectives = data.ContainsKey ("objectives") ? DEObjectives.FromData (data.GetData ("objectives")) : null;
		state.dateCreated = data.GetDate ("dateFirstPlayed", DateTime.MinValue);
		state._chatMutedList = DEChatPlayerList.FromData (data.GetData ("chatMutedList"));
		state._chatOpenTabList = DEChatPlayerList.FromData (data.GetData ("chatOpenTabList"));
		state.totalTrophies = data.GetInt ("totalTrophies", -1);
		if (data.ContainsKey ("currentSpecialOffer"))
			state.currentSpecialOffer = DESpecialOffer.FromData (data.GetData ("currentSpecialOffer"));
		state.lastSpecialOfferId = data.GetInt ("lastSpecialOfferId", 0);
		// Keeps at most 50 open chat tabs by dropping entries from the end.
		while (state._chatOpenTabList != null && state._chatOpenTabList.Count () > 50) {
			state._chatOpenTabList.RemoveByIndex (state._chatOpenTabList.Count () - 1);
		}
		state.dateLastSharedOnSocial = data.GetDate ("dateLastSharedOnSocial", DateTime.MinValue);
		// Single-player level ids keep a new, empty stats object; a null result from the stored
		// data is also replaced with an empty one.
		if (!DESinglePlayerLevelInfo.IsSinglePlayerLevel (state.worldId) && data.ContainsKey ("gameStats")) {
			state.gameStats = DEObjectDataExtensions.FromData<DEGameStats> (data.GetData ("gameStats"));
			if (state.gameStats == null)
				state.gameStats = new DEGameStats ();
		}
		if (data.ContainsKey ("_gameStats1"))
			state._gameStats1 = DEGameStats1.FromData (data.GetData ("_gameStats1"));
		DEObjectData cooldownData = data.GetData ("shieldCooldownExpiries");
		if (cooldownData != null)
			state.shieldCooldownExpiries = DEObjectDataExtensions.FromData<DateTime[]> (cooldownData);

		// The world is assigned before Restore runs, and successful objects go through AddObject,
		// so they wait in addList until ProcessAddAndRemoveLists below.
		for (int i = 0; data.ContainsKey ("object" + i); i++) {
			DEObjectData objectData = data.GetData ("object" + i);
			if (objectData == null) {
				DEDebug.LogError ("Invalid object data (0)");
				return null;
			}
			string objectTypeId = objectData.GetString ("objectTypeId");
			DEObject obj = DEObjectFactory.Create (objectTypeId);
			if (obj == null)
				return null;
			obj.world = state;
			if (obj.Restore (objectData))
				state.AddObject (obj);
			else
				DEDebug.LogError ("Invalid object data (1)");
		}

		// FixupObjectIds sees the loaded objects in addList, since they have not been applied yet;
		// the counter is raised so new fixed ids start above every loaded id.
		int maxId = state.FixupObjectIds ();
		if (state.lastFixedStructureId < maxId) {
			DEDebug.LogWarning ("Updating lastFixedStructureId to " + maxId + " gameStateId=" + state.worldId);
			state.lastFixedStructureId = maxId;
		}
		// The queue must be applied before the loop below, because ObjectCount and
		// GetObjectByIndex read only the live list.
		state.ProcessAddAndRemoveLists ();
		for (int i = 0; i < state.ObjectCount (); i++) {
			DEObject_Structure structure = state.GetObjectByIndex (i) as DEObject_Structure;
			if (structure != null)
				structure.UpdateNavigationGrid ();
		}

		DEObjectData inventoryData = data.GetData ("inventory");
		if (inventoryData != null)
			state._inventory = DEInventory.FromData (inventoryData);
		else
			state._inventory = null;
		state.nextIronKey = data.GetDate ("nextIronKey", DateTime.MinValue);
		state.nextSilverKey = data.GetDate ("nextSilverKey", DateTime.MinValue);
		state.nextGoldenKey = data.GetDate ("nextGoldenKey", DateTime.MinValue);
		// A nonzero stored total is moved into the long counter on gameStats1 and zeroed here.
		// Negative values are widened first: -1 becomes 2147483647 + (-1 + 2147483648) =
		// 4294967294.
		if (state.gameStats.totalCurrencyASpend != 0) {
			long spent = state.gameStats.totalCurrencyASpend;
			if (spent < 0L)
				spent = int.MaxValue + (spent - int.MinValue);
			state.gameStats1.totalCurrencyASpend += spent;
			state.gameStats.totalCurrencyASpend = 0;
		}
		state.battleMinPoints = data.GetInt ("battleMinPoints", 0);
		state.battleMaxPoints = data.GetInt ("battleMaxPoints", 0);
		return state;
	}

	/// <summary>
	/// The first object seen with each id keeps it; every later holder of that id is renumbered
	/// above the running maximum. For example, ids 3, 5, 3 give a maximum of 5, the second 3
	/// becomes 6, and 6 is returned. Both the live list and addList are checked, and negative
	/// temporary ids count toward the maximum too.
	/// </summary>
	private int FixupObjectIds ()
	{
		HashSet<int> usedIds = new HashSet<int> ();
		List<DEObject> duplicates = null;
		int maxId = -1;
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject obj = GetObjectByIndex (i) as DEObject;
			if (obj == null)
				continue;
			if (obj.id > maxId)
				maxId = obj.id;
			if (!usedIds.Contains (obj.id)) {
				usedIds.Add (obj.id);
			} else {
				if (duplicates == null)
					duplicates = new List<DEObject> ();
				duplicates.Add (obj);
			}
		}
		for (int i = 0; addList != null && i < addList.Count; i++) {
			DEObject obj = addList [i] as DEObject;
			if (obj == null)
				continue;
			if (obj.id > maxId)
				maxId = obj.id;
			if (!usedIds.Contains (obj.id)) {
				usedIds.Add (obj.id);
			} else {
				if (duplicates == null)
					duplicates = new List<DEObject> ();
				duplicates.Add (obj);
			}
		}
		for (int i = 0; duplicates != null && i < duplicates.Count; i++) {
			DEObject obj = duplicates [i];
			if (obj != null) {
				obj.id = ++maxId;
				DEDebug.LogWarning ("Reassigning structure id=" + obj.id);
			}
		}
		return maxId;
	}

	/// <summary>
	/// Null or empty text and text that DEObjectData cannot parse both yield null.
	/// </summary>
	public static DEGameState FromString (string s)
	{
		if (s != null && s.Length > 0) {
			DEObjectData data = DEObjectData.FromString (s);
			if (data != null)
				return FromData (data, null);
		}
		return null;
	}

	/// <summary>
	/// Checks the pending additions and the unit mirror before the main list, so an object queued
	/// but not yet applied still counts as present.
	/// </summary>
	public bool HasObject (DEObjectBase o)
	{
		if (addList != null && addList.Contains (o))
			return true;
		if (o is DEObject_Unit && objects_Units.Contains (o as DEObject_Unit))
			return true;
		return objects.Contains (o);
	}

	/// <summary>
	/// An id of 0 gets a temporary negative id. A hutch with a negative id is given a fixed id
	/// instead. The object only reaches objects at the next ProcessAddAndRemoveLists, but the
	/// housing cache is reset immediately.
	/// </summary>
	public void AddObject (DEObjectBase o)
	{
		o.world = this;
		if (o is DEObject) {
			DEObject obj = o as DEObject;
			if (obj.id == 0) {
				if (obj is DEObject_Structure)
					DEDebug.LogWarning ("Assigning a temporary id to structure " + o);
				obj.id = NextTemporaryObjectId (obj);
			}
		}
		if (o is DEObject_Hutch && (o as DEObject).id < 0) {
			DEDebug.LogError ("Fixing ID of BuildingCo! It was " + (o as DEObject).id + "!");
			(o as DEObject).id = NextFixedObjectId ();
		}
		if (addList == null)
			addList = new List<DEObjectBase> ();
		addList.Add (o);
		ResetWorldHousingSpaceLeftCache ();
		if (deathFrames != null && o is DEObject) {
			DEObject obj = o as DEObject;
			if (!obj.ignoredByDeathRecorder)
				obj.frameWhenDied = deathFrames.GetDeathFrameForObject (obj.id);
		}
	}

	/// <summary>
	/// The object is flagged at once, so Update and the other skip checks ignore it, while the
	/// actual removal waits for ProcessAddAndRemoveLists. A null argument still creates the list
	/// but adds nothing.
	/// </summary>
	public void Remove (DEObjectBase o)
	{
		if (removeList == null)
			removeList = new List<DEObjectBase> ();
		if (o != null) {
			removeList.Add (o);
			o._markedAsRemoved = true;
		}
	}

	/// <summary>
	/// Detaches the object from this world before taking it out of both lists.
	/// </summary>
	private void DoRemove (DEObjectBase o)
	{
		if (o == null)
			return;
		o.world = null;
		objects.Remove (o);
		if (o is DEObject_Unit)
			objects_Units.Remove (o as DEObject_Unit);
	}

	public DEObject RetrieveObject (int id)
	{
		return RetrieveObject<DEObject> (id);
	}

	public int ObjectCount ()
	{
		return objects.Count;
	}

	/// <summary>
	/// Roads with an owner id of 0 or more are left out, so only roads not tied to an owner count
	/// toward the total.
	/// </summary>
	public int CountObjectsWithId (string objectTypeId)
	{
		int found = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject obj = objects [i] as DEObject;
			if (obj != null && obj.objectTypeId == objectTypeId) {
				if (obj is DEObject_Road && (obj as DEObject_Road).ownerId >= 0)
					continue;
				found++;
			}
		}
		return found;
	}

	public int CountObjectsOfType<T> () where T : DEObjectBase
	{
		int found = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			if (objects [i] is T)
				found++;
		}
		return found;
	}

	/// <summary>
	/// Zero-based among objects of type T in list order; null when fewer than n + 1 exist.
	/// </summary>
	public T GetNTHObjectOfType<T> (int n) where T : DEObjectBase
	{
		int found = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null) {
				if (found == n)
					return candidate;
				found++;
			}
		}
		return null;
	}

	/// <summary>
	/// An index at or past the end logs and returns null instead of throwing.
	/// </summary>
	public DEObjectBase GetObjectByIndex (int index)
	{
		if (index < objects.Count)
			return objects [index];
		DEDebug.LogError ("Invalid object index.");
		return null;
	}

	/// <summary>
	/// Searches the live list, then the pending additions, so an object added this cycle is found
	/// by id.
	/// </summary>
	public T RetrieveObject<T> (int id) where T : DEObject
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null && candidate.id == id)
				return candidate;
		}
		for (int i = 0; addList != null && i < addList.Count; i++) {
			T candidate = addList [i] as T;
			if (candidate != null && candidate.id == id)
				return candidate;
		}
		return null;
	}

	/// <summary>
	/// Only the live list is searched, so a mansion still waiting in addList is not found.
	/// </summary>
	public T RetrieveFirst<T> () where T : DEObjectBase
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			T candidate = objects [i] as T;
			if (candidate != null)
				return candidate;
		}
		return null;
	}

	public DEObject RetrieveFirstByObjectTypeIdAndLevel (string objectTypeId, int level)
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject obj = objects [i] as DEObject;
			if (obj != null && obj.objectTypeId == objectTypeId && obj.level == level)
				return obj;
		}
		return null;
	}

	/// <summary>
	/// Messages sit under the keys "0", "1" and so on, read until the first missing key. Update
	/// runs before each one, which applies queued objects and advances the world one cycle per
	/// message.
	/// </summary>
	public bool ProcessMessages (DEObjectData messages)
	{
		if (messages == null)
			return false;
		List<DEObjectData> failed = null;
		for (int i = 0; messages.ContainsKey (i.ToString ()); i++) {
			Update ();
			DEObjectData message = messages.GetData (i.ToString ());
			if (!ProcessMessage (message)) {
				if (failed == null)
					failed = new List<DEObjectData> ();
				failed.Add (message);
			}
		}
		// Failed messages are retried without further Updates. Each pass stops at the first
		// success and starts over; a full pass without any success ends the retries. For example,
		// if message 1 needs message 2 first, 1 fails, 2 succeeds, and the retry of 1 succeeds, so
		// the result is true.
		bool noProgress = false;
		while (failed != null && failed.Count > 0 && !noProgress) {
			DEDebug.Log ("Attempting to process failed messages. Count=" + failed.Count);
			noProgress = true;
			for (int i = 0; i < failed.Count; i++) {
				if (ProcessMessage (failed [i])) {
					failed.RemoveAt (i);
					noProgress = false;
					break;
				}
			}
		}
		return failed == null || failed.Count == 0;
	}

	/// <summary>
	/// When a handled message lowered gold, the resulting balance is written back into the message
	/// itself under "__DEGameStateGold".
	/// </summary>
	public bool ProcessMessage (DEObjectData message)
	{
		int goldBefore = gold;
		bool processed = _ProcessMessage (message);
		if (processed && goldBefore > gold)
			message.SetInt ("__DEGameStateGold", gold);
		if (processed)
			hasProcessedMessages = true;
		return processed;
	}

	/// <summary>
	/// Compares the message id against each known id in turn; anything unmatched is sent to the
	/// object whose id is in "objectId", and fails when no such object exists.
	/// </summary>
	private bool _ProcessMessage (DEObjectData message)
	{
		string messageId = message.GetString ("id");
		if (messageId == "create")
			return ProcessMessage_Create (message);
		if (messageId == "importFromOtherGameState")
			return ProcessMessage_ImportFromOtherGameState (message);
		if (messageId == "killAttackingUnits") {
			KillAttackingUnits ();
			return true;
		}
		if (messageId == "retreat") {
			StartRetreat ();
			return true;
		}
		if (messageId == "endBattleForcefully") {
			battleEndedForcefully = true;
			return true;
		}
		if (messageId == "restoreAllStructs")
			return ProcessMessage_RestoreAllStructs (message);
		if (messageId == "fillCurrencyStorage")
			return ProcessMessage_FillCurrencyStorage (message);
		if (messageId == "buySoftCurrency")
			return ProcessMessage_BuySoftCurrency (message);
		if (messageId == "setPlayerName")
			return ProcessMessage_SetPlayerName (message);
		if (messageId == "inAppPurchase")
			return ProcessMessage_InAppPurchase (message);
		if (messageId == "claimObjective")
			return objectives.ClaimById (this, message.GetInt ("objectiveId"));
		if (messageId == "group_promote")
			return ProcessMessage_GroupPromote (message);
		if (messageId == "group_demote")
			return ProcessMessage_GroupDemote (message);
		if (messageId == "group_kick")
			return ProcessMessage_GroupKick (message);
		if (messageId == "receive_troops")
			return ProcessMessage_ReceiveTroops (message);
		if (messageId == "bulk_move")
			return ProcessMessage_BulkMove (message);
		if (messageId == "purchase_shield")
			return ProcessMessage_PurchaseShield (message);
		if (messageId == "hire_henchman")
			return ProcessMessage_HireHenchman (message);
		if (messageId == "fire_henchman")
			return ProcessMessage_FireHenchman (message);
		if (messageId == "join_group")
			return ProcessMessage_JoinGroup (message);
		if (messageId == "got_snitched_on")
			return ProcessMessage_GotSnitchedOn (message);
		if (messageId == "did_snitch")
			return ProcessMessage_DidSnitch (message);
		// Each of these four ids pays its reward only once, tracked by a flag named after the id;
		// repeats still report success.
		if (messageId == "facebook_liked" || messageId == "twitter_followed" || messageId == "pixel_squad_liked" || messageId == "discord_joined") {
			if (!attachedData.GetBool (messageId, false)) {
				attachedData.SetBool (messageId, true);
				DepositCurrency (DE.currencyToLikeOrFollow, "settings", messageId);
				AudioManager.Play ("ui_spend_gold");
			}
			return true;
		}
		if (messageId == "send_units_to_protect")
			return ProcessMessage_SendUnitsToProtect (message);
		// The handler's result is ignored, so this message always counts as processed.
		if (messageId == "deployReinforcements") {
			ProcessMessage_DeployReinforcements (message);
			return true;
		}
		if (messageId == "removeAll")
			return ProcessMessage_RemoveAll (message);
		if (messageId == "gold_secret")
			return ProcessMessage_GoldSecret (message);
		if (messageId == "protector_henchman_changed")
			return ProcessMessage_ProtectorsHenchmanChanged (message);
		if (messageId == "claim_video_ad_reward")
			return ProcessMessage_ClaimVideoAdReward (message);
		if (messageId == "cloak_all")
			return ProcessMessage_CloakAll (message, true);
		// The remote form shows who cloaked the buildings and cloaks them without going through
		// the paid cloak path.
		if (messageId == "cloak_all_remote_structures") {
			UserMessages.Report (Priralin.UIText.Get ("cloak_all_buildings_for_you", message.GetString ("actorName")));
			return ProcessMessage_CloakAll (message, false);
		}
		if (messageId == "set_player_icon")
			return ProcessMessage_SetPlayerIcon (message);
		// The list fields are passed by ref so the handlers can create a missing list or set an
		// emptied one back to null.
		if (messageId == "chat_remove_from_muted")
			return ProcessMessage_RemoveFromChatList (ref _chatMutedList, message);
		if (messageId == "chat_remove_from_open_tabs")
			return ProcessMessage_RemoveFromChatList (ref _chatOpenTabList, message);
		if (messageId == "chat_add_to_muted")
			return ProcessMessage_AddToChatList (ref _chatMutedList, message);
		if (messageId == "chat_add_to_open_tabs")
			return ProcessMessage_AddToChatList (ref _chatOpenTabList, message);
		if (messageId == "use_item")
			return ProcessMessage_UseItem (message);
		if (messageId == "use_all_items")
			return ProcessMessage_UseAllItems (message);
		if (messageId == "forge_item")
			return ProcessMessage_ForgeItem (message);
		if (messageId == "claim_key")
			return ProcessMessage_ClaimKey (message);
		if (messageId == "start_key_timers")
			return ProcessMessage_StartKeyTimers (message);
		if (messageId == "purchase_item")
			return ProcessMessage_PurchaseItem (message);
		if (messageId == "sell_item")
			return ProcessMessage_SellItem (message);
		if (messageId == "sell_all_items")
			return ProcessMessage_SellAllItems (message);
		if (messageId == "send_item")
			return ProcessMessage_SendItem (message);
		if (messageId == "receive_item")
			return ProcessMessage_ReceiveItem (message);
		// Toggles the flag rather than setting it from the message.
		if (messageId == "online_indicator_change") {
			onlineIndicator = !onlineIndicator;
			return true;
		}
		if (messageId == "collect_referral_reward")
			return ProcessMessage_CollectReferralReward (message);
		if (messageId == "award_crew_for_current_mansion_level")
			return ProcessMessage_AwardSuperiorCardForCurrentMansionLevel (message);

		DEObject target = RetrieveObject (message.GetInt ("objectId"));
		if (target != null)
			return target.ProcessMessage (message);
		DEDebug.LogError ("Failed to process message id=" + messageId);
		return false;
	}

	/// <summary>
	/// Creates the list on first use; AddOrUpdate means a repeated id updates the entry rather than
	/// adding a second one.
	/// </summary>
	private bool ProcessMessage_AddToChatList (ref DEChatPlayerList list, DEObjectData message)
	{
		int gameStateId = message.GetInt ("gameStateId");
		string name = message.GetString ("playerName");
		if (list == null)
			list = new DEChatPlayerList ();
		list.AddOrUpdate (gameStateId, name);
		return true;
	}

	/// <summary>
	/// A list left empty is set to null, so ToData omits it.
	/// </summary>
	private bool ProcessMessage_RemoveFromChatList (ref DEChatPlayerList list, DEObjectData message)
	{
		int gameStateId = message.GetInt ("gameStateId");
		if (list != null) {
			list.RemoveGameState (gameStateId);
			if (list.IsEmpty ())
				list = null;
		}
		return true;
	}

	/// <summary>
	/// The item must exist by inventory id and match the message's type id. It is removed only when
	/// its use handler returns true; a false return still reports success, so the message is
	/// consumed while the item stays.
	/// </summary>
	private bool ProcessMessage_UseItem (DEObjectData message)
	{
		if (!message.ContainsKey ("inventoryId") || string.IsNullOrEmpty (message.GetString ("itemTypeId"))) {
			DEDebug.LogError ("Missing inventoryId or itemTypeId");
			return false;
		}
		if (inventory == null) {
			DEDebug.LogError ("Inventory is null");
			return false;
		}
		long inventoryId = message.GetLong ("inventoryId");
		DEItem item = inventory.GetByInventoryId (inventoryId);
		if (item == null) {
			DEDebug.LogError ("ProcessMessage_UseItem - missing item! inventoryId=" + inventoryId);
			return false;
		}
		if (message.GetString ("itemTypeId") != item.itemTypeId) {
			DEDebug.LogError ("itemTypeId don't match!");
			return false;
		}
		if (item.useOnGameState == null) {
			DEDebug.LogError ("Item cannot be used!");
			return false;
		}
		if (item.useOnGameState (this, message)) {
			if (!inventory.RemoveItem (item)) {
				DEDebug.LogError ("failed removing item from inventory");
				return false;
			}
			AudioManager.Play ("use_item");
		}
		return true;
	}

	/// <summary>
	/// Keeps using the first item of the given type until none remain or a use returns false. Each
	/// successful use removes that item; the sound plays once at the end if anything was used.
	/// </summary>
	private bool ProcessMessage_UseAllItems (DEObjectData message)
	{
		if (inventory == null) {
			DEDebug.LogError ("Inventory is null");
			return false;
		}
		string itemTypeId = message.GetString ("itemTypeId");
		if (string.IsNullOrEmpty (itemTypeId)) {
			DEDebug.LogError ("ProcessMessage_UseAllItems - string.IsNullOrEmpty(itemTypeId)");
			return false;
		}
		bool usedAny = false;
		while (inventory.GetItemByTypeId (itemTypeId) != null) {
			DEItem item = inventory.GetItemByTypeId (itemTypeId);
			if (item.useOnGameState == null) {
				DEDebug.LogError ("ProcessMessage_UseAllItems - item.useOnGameState == null");
				return false;
			}
			if (!item.useOnGameState (this, message))
				break;
			usedAny = true;
			if (!inventory.RemoveItem (item)) {
				DEDebug.LogError ("ProcessMessage_UseAllItems - failed removing item from inventory");
				return false;
			}
		}
		if (usedAny)
			AudioManager.Play ("use_item");
		return true;
	}

	/// <summary>
	/// Only the named key type is checked. Its timer must be running and at or before server time,
	/// since the safety margin is zero. Claiming parks the timer one hour before the threshold so
	/// it reads as idle again. The message succeeds even when nothing was claimed.
	/// </summary>
	private bool ProcessMessage_ClaimKey (DEObjectData message)
	{
		bool claimed = false;
		TimeSpan safetyTime = TimeSpan.Zero;
		string itemTypeId = message.GetString ("itemTypeId");
		if (itemTypeId == "key_iron" && nextIronKey > minKeyDateThreshold) {
			if (nextIronKey <= DE.serverNow.Add (safetyTime)) {
				nextIronKey = minKeyDateThreshold.Subtract (new TimeSpan (1, 0, 0));
				inventory.AddItem (DEItem.FromItemTypeId ("key_iron"));
				claimed = true;
			}
		}
		if (itemTypeId == "key_silver" && nextSilverKey > minKeyDateThreshold) {
			if (nextSilverKey <= DE.serverNow.Add (safetyTime)) {
				nextSilverKey = minKeyDateThreshold.Subtract (new TimeSpan (1, 0, 0));
				inventory.AddItem (DEItem.FromItemTypeId ("key_silver"));
				claimed = true;
			}
		}
		if (itemTypeId == "key_gold" && nextGoldenKey > minKeyDateThreshold) {
			if (nextGoldenKey <= DE.serverNow.Add (safetyTime)) {
				nextGoldenKey = minKeyDateThreshold.Subtract (new TimeSpan (1, 0, 0));
				inventory.AddItem (DEItem.FromItemTypeId ("key_gold"));
				claimed = true;
			}
		}
		if (!claimed) {
			DEDebug.LogWarning ("ProcessMessage_ClaimNextKey - didn't claim a key. nextSilverKey=" + nextSilverKey + " nextIronKey=" + nextIronKey + " nextGoldenKey=" + nextGoldenKey + " DE.serverNow.Add(safetyTime)=" + DE.serverNow.Add (safetyTime) + " iron keys=" + inventory.CountItemsOfType<DEItem_Key_Iron> () + " silver keys=" + inventory.CountItemsOfType<DEItem_Key_Silver> () + " golden keys=" + inventory.CountItemsOfType<DEItem_Key_Gold> ());
			return true;
		}
		DEDebug.Log ("Claimed key: " + itemTypeId);
		return true;
	}

	/// <summary>
	/// Starts each idle timer whose key is not already held; the gold timer also needs the first
	/// mansion at the configured level. Always reports success.
	/// </summary>
	private bool ProcessMessage_StartKeyTimers (DEObjectData message)
	{
		bool started = false;
		if (nextIronKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Iron> ()) {
			nextIronKey = DE.serverNow.Add (DE.settings.keyInterval_Iron);
			started = true;
		}
		if (nextSilverKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Silver> ()) {
			nextSilverKey = DE.serverNow.Add (DE.settings.keyInterval_Silver);
			started = true;
		}
		if (nextGoldenKey < minKeyDateThreshold && !inventory.ContainsItemOfType<DEItem_Key_Gold> ()) {
			DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
			if (mansion != null && mansion.level >= DE.settings.minMansionLevelForGoldTimer) {
				nextGoldenKey = DE.serverNow.Add (DE.settings.keyInterval_Gold);
				started = true;
			}
		}
		if (started)
			return true;
		DEDebug.LogWarning ("ProcessMessage_StartKeyTimers - didn't start timers");
		return true;
	}

	/// <summary>
	/// Items with a zero or negative cost are rejected, and the item enters the inventory only
	/// after the cost is deducted.
	/// </summary>
	private bool ProcessMessage_PurchaseItem (DEObjectData message)
	{
		DEItem item = DEItem.FromItemTypeId (message.GetString ("itemTypeId"));
		if (item == null || item.cost.amount <= 0) {
			DEDebug.LogError ("purchase_item - invalid item to purchase. ItemTypeId=" + message.GetString ("itemTypeId"));
			return false;
		}
		if (DeductCurrency (item.cost, "purchase_item_direct", item.itemTypeId)) {
			inventory.AddItem (item);
			if (!message.GetBool ("dontPlayAudio", false))
				AudioManager.Play ("ui_spend_gold");
			return true;
		}
		return false;
	}

	/// <summary>
	/// The item must match the given type and have a valid sell currency, and storage must have
	/// room for the whole price before anything is deposited.
	/// </summary>
	private bool ProcessMessage_SellItem (DEObjectData message)
	{
		DEItem item = inventory.GetByInventoryId (message.GetLong ("inventoryId"));
		string itemTypeId = message.GetString ("itemTypeId");
		if (item == null || item.itemTypeId != itemTypeId || item.sellPrice.currencyType == DECurrencyType.INVALID) {
			DEDebug.LogError ("Cannot sell item");
			return false;
		}
		int difference;
		if (!HasSpaceToDeposit (item.sellPrice, out difference)) {
			UserMessages.Report (Priralin.UIText.Get ("not_enough_space_for_currency", item.sellPrice.ToString (), item.sellPrice.currencyName));
			return false;
		}
		DepositCurrency (item.sellPrice, "sell_item", item.itemTypeId);
		AudioManager.Play ("sell_item");
		UserMessages.ReportId ("item_sold");
		return inventory.RemoveItem (item);
	}

	/// <summary>
	/// Sells one item per pass until none of the type remain. Running out of storage room ends the
	/// loop with success, so items already sold stay sold.
	/// </summary>
	private bool ProcessMessage_SellAllItems (DEObjectData message)
	{
		string itemTypeId = message.GetString ("itemTypeId");
		if (itemTypeId == null || itemTypeId.Length <= 0 || inventory == null || inventory.CountItemsOfTypeId (itemTypeId) <= 0) {
			DEDebug.LogError ("Cannot sell item");
			return false;
		}
		while (inventory.CountItemsOfTypeId (itemTypeId) > 0) {
			DEItem item = inventory.GetItemByTypeId (itemTypeId);
			if (item == null || item.sellPrice == null || !item.sellPrice.IsValid ()) {
				DEDebug.LogError ("ProcessMessage_SellAllItems - item == null || item.sellPrice == null || !item.sellPrice.IsValid()");
				return false;
			}
			int difference;
			if (!HasSpaceToDeposit (item.sellPrice, out difference)) {
				UserMessages.Report (Priralin.UIText.Get ("not_enough_space_for_currency", item.sellPrice.ToString (), item.sellPrice.currencyName));
				break;
			}
			DepositCurrency (item.sellPrice, "sell_item", item.itemTypeId);
			AudioManager.Play ("sell_item");
			UserMessages.ReportId ("item_sold");
			if (!inventory.RemoveItem (item)) {
				DEDebug.LogError ("ProcessMessage_SellAllItems - !inventory.RemoveItem(item)");
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Uses up the courier card together with the sent item. On this side the target id is only
	/// checked to be positive; the item is removed and the send is counted.
	/// </summary>
	private bool ProcessMessage_SendItem (DEObjectData message)
	{
		long courierInventoryId = message.GetLong ("courierInventoryId");
		if (courierInventoryId < 0L) {
			DEDebug.LogError ("Invalid courierInventoryId. GameState=" + worldId);
			return false;
		}
		DEItem_Courier courier = inventory.GetByInventoryId (courierInventoryId) as DEItem_Courier;
		if (courier == null) {
			DEDebug.LogError ("Attempting to send item but does not have the specific courier card. GameState=" + worldId);
			return false;
		}
		DEItem itemToSend = inventory.GetByInventoryId (message.GetLong ("inventoryId"));
		if (itemToSend == null) {
			DEDebug.LogError ("Unable to retrieve item to send. inventoryId=" + message.GetLong ("inventoryId"));
			return false;
		}
		if (!itemToSend.canBeSent) {
			DEDebug.LogError ("ProcessMessage_SendItem - !itemToSend.canBeSent. inventoryId=" + message.GetLong ("inventoryId"));
			return false;
		}
		if (itemToSend.itemTypeId != message.GetString ("itemTypeId")) {
			DEDebug.LogError ("Send Items - Item types mismatch: client=" + message.GetString ("itemTypeId") + " server=" + itemToSend.itemTypeId);
			return false;
		}
		int targetGameStateId = message.GetInt ("targetGameStateId");
		if (targetGameStateId <= 0) {
			DEDebug.LogError ("Invalid targetGameStateId=" + targetGameStateId);
			return false;
		}
		if (!inventory.RemoveItem ((DEItem)courier)) {
			DEDebug.LogError ("Unable to remove courier card");
			return false;
		}
		if (!inventory.RemoveItem (itemToSend)) {
			DEDebug.LogError ("Unable to remove item to send from inventory!");
			return false;
		}
		UserMessages.ReportId ("item_sent");
		AudioManager.Play ("sent_item");
		gameStats1.sentItems++;
		return true;
	}

	/// <summary>
	/// Rebuilds the item from the message and accepts it only with a matching type id, a positive
	/// sender id and a non-empty sender name.
	/// </summary>
	private bool ProcessMessage_ReceiveItem (DEObjectData message)
	{
		DEItem item = DEItem.FromData (message.GetData ("itemData"));
		if (item == null) {
			DEDebug.LogError ("ProcessMessage_ReceiveItem - Unable to create item from data. gameStateId=" + worldId);
			return false;
		}
		if (item.itemTypeId != message.GetString ("itemTypeId")) {
			DEDebug.LogError ("ProcessMessage_ReceiveItem - itemTypeId validation failed. This=" + item.itemTypeId + " other=" + message.GetString ("itemTypeId"));
			return false;
		}
		int senderId = message.GetInt ("senderId");
		string senderName = message.GetString ("senderName");
		if (senderId <= 0 || senderName == null || senderName.Length <= 0) {
			DEDebug.LogError ("Invalid sender!");
			return false;
		}
		inventory.AddItem (item);
		UserMessages.Report (Priralin.UIText.Get ("received_item", item.titleText, senderName));
		AudioManager.Play ("sent_item");
		gameStats1.receivedItems++;
		return true;
	}

	/// <summary>
	/// When CanForgeItem refuses, the error lists the required item type ids, or " 0" when there
	/// are none.
	/// </summary>
	private bool ProcessMessage_ForgeItem (DEObjectData message)
	{
		if (inventory == null) {
			DEDebug.LogError ("Inventory is null");
			return false;
		}
		string itemTypeId = message.GetString ("itemTypeId");
		if (itemTypeId == null) {
			DEDebug.LogError ("itemTypeId == null");
			return false;
		}
		DEItem item = DEItem.FromItemTypeId (itemTypeId);
		if (item == null) {
			DEDebug.LogError ("ProcessMessage_ForgeItem - item is null for itemTypeId=" + itemTypeId);
			return false;
		}
		if (!inventory.CanForgeItem (item)) {
			string error = "Cannot forge itemTypeId=" + item.itemTypeId + ". Requisites are: ";
			Priralin.ImmutableList<DEItem> requisites = item.ItemsToFormThis ();
			for (int i = 0; i < requisites.Count; i++) {
				error = error + " " + requisites [i].itemTypeId;
			}
			if (requisites.Count == 0)
				error += " 0";
			DEDebug.LogError (error);
			return false;
		}
		string forgeError;
		DEItem forged = inventory.ForgeItem (item, out forgeError);
		if (forged != null) {
			UserMessages.Report (Priralin.UIText.Get ("you_have_forged", item.titleText));
			AudioManager.Play ("forged_item");
			return true;
		}
		return false;
	}

	/// <summary>
	/// The player is notified only when the protector's henchman actually changed; the new id is
	/// stored either way.
	/// </summary>
	private bool ProcessMessage_ProtectorsHenchmanChanged (DEObjectData message)
	{
		int newHenchmanId = message.GetInt ("henchmanId", -1);
		string protectorName = message.GetString ("protectorName");
		if (newHenchmanId != protectorHenchmanId)
			UserMessages.Report (Priralin.UIText.Get ("player_name_helps_unlock_units", protectorName));
		DEDebug.Log ("Protected informed of henchman change");
		protectorHenchmanId = newHenchmanId;
		return true;
	}

	/// <summary>
	/// A failed validation that still sets passButDontGiveGold reports success without granting
	/// anything or recording the order. Otherwise the order id must be new. Products with a
	/// positive rune count pay gold; the rest go to the current special offer. Past the product
	/// lookup, the order is recorded as delivered in every branch.
	/// </summary>
	private bool ProcessMessage_InAppPurchase (DEObjectData iapMessage)
	{
		bool passButDontGiveGold = false;
		if (!InAppPurchaseValidator.Validate (iapMessage, worldId, out passButDontGiveGold)) {
			if (passButDontGiveGold) {
				DEDebug.LogError ("Passing validation of IAP for gameStateId=" + worldId + " due to passButDontGiveGold status");
				return true;
			}
			DEDebug.LogError ("Validation of in app purchase failed: " + iapMessage.ToString ());
			return false;
		}
		string orderId = iapMessage.GetString ("orderId");
		if (orderId == null || orderId.Length == 0) {
			DEDebug.LogError ("Invalid order id");
			return false;
		}
		if (HasOrderBeenDelivered (orderId)) {
			DEDebug.LogError ("Order has already been delivered:" + orderId);
			return false;
		}
		string productId = iapMessage.GetString ("productId");
		DEInAppPurchases.IAPData product = DEInAppPurchases.GetData (productId);
		if (product == null) {
			DEDebug.LogError ("Could not locate product in catalog: " + productId);
			return false;
		}
		int runes = product.runes;
		if (runes > 0) {
			GiveGold (runes, "purchaseIAP", "purchaseIAP:" + productId);
			UserMessages.Report (Priralin.UIText.Get ("received_crystals", runes.ToString ()));
		} else if (DeliverSpecialOffer (productId)) {
			UserMessages.ReportId ("special_offer_contents_received");
		} else {
			DEDebug.LogError ("Unable to deliver special offer!");
		}
		MarkOrderAsDelivered (orderId);
		AudioManager.Play ("ui_spend_gold");
		return true;
	}

	/// <summary>
	/// Being outside a group is only logged; the rank still rises as long as it is below 3.
	/// </summary>
	private bool ProcessMessage_GroupPromote (DEObjectData message)
	{
		if (groupId < 0 || groupName == null || groupName.Length == 0)
			DEDebug.LogError ("Cannot promote a player that's not in a group. gameStateId=" + worldId);
		if ((int)groupStatus >= 3) {
			DEDebug.LogError ("Cannot promote player further! gameStateId=" + worldId);
			return false;
		}
		groupStatus = (PlayerSummary.GroupStatus)((int)groupStatus + 1);
		UserMessages.Report (Priralin.UIText.Get ("player_promoted_by", message.GetString ("otherPlayerName")));
		return true;
	}

	/// <summary>
	/// Being outside a group is only logged; the rank still falls as long as it is above 0.
	/// </summary>
	private bool ProcessMessage_GroupDemote (DEObjectData message)
	{
		if (groupId < 0 || groupName == null || groupName.Length == 0)
			DEDebug.LogError ("Cannot demote a player that's not in a group. gameStateId=" + worldId);
		if ((int)groupStatus <= 0) {
			DEDebug.LogError ("Cannot demote player further! gameStateId=" + worldId);
			return false;
		}
		DEDebug.Log ("ProcessMessage_GroupDemote");
		groupStatus = (PlayerSummary.GroupStatus)((int)groupStatus - 1);
		UserMessages.Report (Priralin.UIText.Get ("player_demoted_by", message.GetString ("otherPlayerName")));
		return true;
	}

	/// <summary>
	/// Clears the membership; setting groupId to -1 through the property also wipes the join date.
	/// </summary>
	private bool ProcessMessage_GroupKick (DEObjectData message)
	{
		if (groupId < 0 || groupName == null || groupName.Length == 0)
			DEDebug.LogWarning ("User kicked user didn't seem to belong to a group. gameStateId=" + worldId);
		DEChatClient.ProcessGotKickedMessage (groupName);
		groupId = -1;
		groupName = null;
		groupStatus = PlayerSummary.GroupStatus._Min;
		return true;
	}

	/// <summary>
	/// Runs two passes over "objectId0", "objectId1" and so on. First every listed structure goes
	/// through UpdateNavigationGrid(false) and is parked at (-1000, -1000), so structures trading
	/// places do not block each other. The second pass places each at its new position and checks
	/// it can stand there. A failure returns false at once, leaving earlier structures where they
	/// were put.
	/// </summary>
	private bool ProcessMessage_BulkMove (DEObjectData message)
	{
		for (int i = 0; message.ContainsKey ("objectId" + i); i++) {
			int objectId = message.GetInt ("objectId" + i);
			DEObject_Structure structure = RetrieveObject (objectId) as DEObject_Structure;
			if (structure == null)
				return false;
			structure.UpdateNavigationGrid (false);
			structure.SetPosition (new Vector2 (-1000f, -1000f));
		}
		for (int i = 0; message.ContainsKey ("objectId" + i); i++) {
			int objectId = message.GetInt ("objectId" + i);
			Vector2 position = message.GetVector2 ("position" + i);
			DEObject_Structure structure = RetrieveObject (objectId) as DEObject_Structure;
			structure.SetPosition (position);
			if (!structure.CanExistAtCurrentPosition ())
				return false;
		}
		return true;
	}

	/// <summary>
	/// Handled entirely by the first club object; fails when the world has none.
	/// </summary>
	private bool ProcessMessage_ReceiveTroops (DEObjectData message)
	{
		DEObject_Club club = RetrieveFirst<DEObject_Club> ();
		if (club != null)
			return club.ProcessMessage (message);
		DEDebug.LogError ("Unable to process receive_troops message: embasy not found!");
		return false;
	}

	/// <summary>
	/// Walks "order_0" upward and stops at the first empty slot, so an order is found only if it
	/// sits in the unbroken run.
	/// </summary>
	public bool HasOrderBeenDelivered (string orderId)
	{
		int index = 0;
		while (deliveredPurchases != null) {
			string deliveredOrder = deliveredPurchases.GetString ("order_" + index);
			if (deliveredOrder == null || deliveredOrder.Length == 0)
				return false;
			if (deliveredOrder == orderId)
				return true;
			index++;
		}
		return false;
	}

	/// <summary>
	/// Stores the order in the first empty slot, creating the container on first use.
	/// </summary>
	public void MarkOrderAsDelivered (string orderId)
	{
		if (deliveredPurchases == null)
			deliveredPurchases = new DEObjectData ();
		for (int index = 0; ; index++) {
			string key = "order_" + index;
			string deliveredOrder = deliveredPurchases.GetString (key);
			if (deliveredOrder == null || deliveredOrder.Length == 0) {
				deliveredPurchases.SetString (key, orderId);
				return;
			}
		}
	}

	/// <summary>
	/// The index of the first empty slot equals the number of stored orders; 0 when no container
	/// exists.
	/// </summary>
	public int CountDeliveredPurchases ()
	{
		for (int index = 0; ; index++) {
			string key = "order_" + index;
			string deliveredOrder = deliveredPurchases != null ? deliveredPurchases.GetString (key) : null;
			if (deliveredOrder == null || deliveredOrder.Length == 0)
				return index;
		}
	}

	/// <summary>
	/// The trimmed name must pass IsValidName before any cost is charged. On payment the name is
	/// also written to PlayerPrefs, and the change counter that drives the next price rises by one.
	/// </summary>
	private bool ProcessMessage_SetPlayerName (DEObjectData message)
	{
		string name = message.GetString ("playerName");
		if (name != null)
			name = name.Trim ();
		if (!IsValidName (name)) {
			UserMessages.ReportId ("invalid_player_name");
			DEDebug.LogErrorWithStackTrace ("Invalid player name: '" + name + "'");
			return false;
		}
		if (DeductCurrency (ComputeCostToChangeName (), "fakeId", "number_" + attachedData.GetInt ("numberOfTimesNameSet", 0))) {
			playerName = name;
			PlayerPrefs.SetString ("playerName", playerName);
			attachedData.SetInt ("numberOfTimesNameSet", attachedData.GetInt ("numberOfTimesNameSet", 0) + 1);
			return true;
		}
		UserMessages.ReportId ("not_enough_cash_fake_id");
		return false;
	}

	/// <summary>
	/// The first two changes are free; after that each costs 250 times (changes so far - 1), capped
	/// at 2000. For example, 2 prior changes cost 250, 5 cost 1000, and 9 or more cost 2000.
	/// </summary>
	public DECurrencyAmount ComputeCostToChangeName ()
	{
		int timesNameSet = attachedData.GetInt ("numberOfTimesNameSet", 0);
		if (timesNameSet < 2)
			return DECurrencyAmount.Create (DECurrencyType.Gold, 0, false);
		return DECurrencyAmount.Create (DECurrencyType.Gold, DEMath.Min (250 * (timesNameSet - 1), 2000), false);
	}

	/// <summary>
	/// Requires at least three characters, all accepted by AreAllCharactersValid; failures are
	/// logged with a stack trace.
	/// </summary>
	public static bool IsValidName (string name)
	{
		if (name != null && name.Length > 2 && AreAllCharactersValid (name))
			return true;
		DEDebug.LogErrorWithStackTrace ("invalid name:  '" + name + "'");
		return false;
	}

	/// <summary>
	/// Guards the one-time load of the valid-character table, which is then shared by all
	/// instances.
	/// </summary>
	private static object lockObject = new object();

	static string validChars = null;
	public static bool AreAllCharactersValid (string name)
	{
		// Copies the table reference inside the lock and scans outside it, so only the lazy load
		// is serialized.
		string validChars_ = null;
		lock (lockObject) {
			if (validChars == null) {
				validChars = Priralin.Spreadsheet.loadStringFromResource ("_validChars");
			}
			validChars_ = validChars;
		}
		// Each character must appear in the table or be Arabic; the first character that is
		// neither fails the whole name.
		for (int c = 0; c < name.Length; c++) {
			bool found = false;
			for (int i = 0; i < validChars_.Length; i++) {
				if (name [c] == validChars_ [i]) {
					found = true;
					break;
				}
			}
			if (found == false) {
				if (Priralin.UIArabicSupport.IsArabic (name [c])) {
					found = true;
				}
			}
			if (found == false) {
				DEDebug.Log ("Invalid char:" + name [c]);
				return false;
			}
		}
		return true;
	}

	private bool ProcessMessage_RestoreAllStructs (DEObjectData message)
	{
		RestoreStructureHitpoints ();
		return true;
	}

	/// <summary>
	/// Only currency types below 3 are accepted. The amount is cut to the free storage space and
	/// priced in gold; a zero price, which includes the case of no free space, is rejected before
	/// gold is checked.
	/// </summary>
	private bool ProcessMessage_BuySoftCurrency (DEObjectData message)
	{
		DECurrencyType currencyType = DEObjectDataExtensions.GetCurrencyType (message, "currencyType");
		if ((int)currencyType >= 3) {
			DEDebug.LogError ("Invalid currency type");
			return false;
		}
		int amount = message.GetInt ("amount");
		if (amount <= 0) {
			DEDebug.LogError ("Invalid amount to buy");
			return false;
		}
		int totalStored, totalStorage;
		CalcTotalCurrency (currencyType, out totalStored, out totalStorage);
		if (amount > totalStorage - totalStored)
			amount = totalStorage - totalStored;
		int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency (DECurrencyAmount.Create (currencyType, amount, false));
		if (specialCurrencyCost == 0) {
			DEDebug.LogError ("specialCurrencyCost = 0");
			return false;
		}
		if (gold < specialCurrencyCost) {
			UserMessages.ReportId ("not_enough_crystals");
			DEDebug.LogError ("Not enough special currency!!");
			return false;
		}
		SpendGold (specialCurrencyCost, "buySoftCurrency", currencyType.ToString ());
		DepositCurrency (DECurrencyAmount.Create (currencyType, amount, false), "buySoftCurrency", "buySoftCurrency:" + currencyType.ToString ());
		return true;
	}

	/// <summary>
	/// The percentage must lie within 0 to 1. A computed amount of zero means the storages are
	/// already full, and the player is told so before gold is checked.
	/// </summary>
	private bool ProcessMessage_FillCurrencyStorage (DEObjectData message)
	{
		DECurrencyType currencyType = DEObjectDataExtensions.GetCurrencyType (message, "currencyType");
		if ((int)currencyType >= 3) {
			DEDebug.LogError ("Invalid currency type");
			return false;
		}
		float percentage = message.GetFloat ("percentage");
		if (percentage > 1f || percentage < 0f) {
			DEDebug.LogError ("Invalid percentage to fill storage by");
			return false;
		}
		int runeCost, currencyAmount;
		ComputeRunesForStorageFill (currencyType, percentage, out runeCost, out currencyAmount);
		if (currencyAmount == 0) {
			UserMessages.ReportId ("storages_full");
			return false;
		}
		if (gold < runeCost) {
			UserMessages.ReportId ("not_enough_crystals");
			return false;
		}
		SpendGold (runeCost, "fillStorage", currencyType.ToString ());
		DepositCurrency (DECurrencyAmount.Create (currencyType, currencyAmount, false), "fillStorage", currencyType.ToString ());
		return true;
	}

	/// <summary>
	/// With no mansion this reports true, so no card is owed.
	/// </summary>
	public bool HasGivenSuperiorCardForMansionLevel ()
	{
		DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
		if (mansion != null && gameStats1.lastMansionLevelSuperiorCardGiven < mansion.level)
			return false;
		return true;
	}

	/// <summary>
	/// Walks the levels from the last one rewarded up to the mansion level, recording each. It
	/// stops at the first level that reaches the configured minimum, so one call awards at most one
	/// card. For example, with the last at 3, mansion at 7 and minimum at 5, calls return true at
	/// 5, 6 and 7, and then false.
	/// </summary>
	private bool AwardSuperiorCardForCurrentMansionLevel ()
	{
		DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
		for (int level = gameStats1.lastMansionLevelSuperiorCardGiven + 1; mansion != null && level <= mansion.level; level++) {
			gameStats1.lastMansionLevelSuperiorCardGiven = level;
			if (level >= DE.settings.minMansionLevelForCardAward)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Each qualifying level grants a gold key that always gives a highly desirable item; the
	/// message succeeds even when nothing was owed.
	/// </summary>
	private bool ProcessMessage_AwardSuperiorCardForCurrentMansionLevel (DEObjectData data)
	{
		if (AwardSuperiorCardForCurrentMansionLevel ()) {
			DEItem_Key_Gold key = new DEItem_Key_Gold ();
			key.alwaysAwardsHighlyDesirableItem = true;
			inventory.AddItem (key);
			PopupWindows.DisplayConfirmPopUp (Priralin.UIText.Get ("new_version_t"), Priralin.UIText.Get ("you_have_received_superior_crew", gameStats1.lastMansionLevelSuperiorCardGiven.ToString ()), null, 60, 60, "okay_exclamation", null, true, true, null, null);
			AudioManager.Play ("counterintelligence");
		}
		return true;
	}

	/// <summary>
	/// Copies a structure from the city planner's current city into this world. Roads are created
	/// fresh, up to the source mansion's road limit. Other structures are copied through Save and
	/// Restore. An existing road holding the same id here is given a new fixed id to make room,
	/// while any other existing object with that id blocks the import.
	/// </summary>
	private bool ProcessMessage_ImportFromOtherGameState (DEObjectData message)
	{
		DEGameState source = GameScreen_Town_CityPlanner.currentCity;
		if (source == null) {
			DEDebug.LogErrorWithStackTrace ("Unable to load gamestate");
			return false;
		}
		DEObject_Structure structure = null;
		if (message.GetString ("objectTypeId") == "connection") {
			DEObject_Mansion mansion = source.RetrieveFirst<DEObject_Mansion> ();
			if (mansion == null) {
				DEDebug.LogErrorWithStackTrace ("Unable to retrieve mansion!");
				return false;
			}
			int roadsLeft = mansion.MaxNumberOfObjects ("connection") - CountObjectsWithId ("connection");
			if (roadsLeft <= 0) {
				DEDebug.LogErrorWithStackTrace ("Cannot build anymore roads!");
				return false;
			}
			DEObject_Road road = DEObjectFactory.Create<DEObject_Road> ("connection");
			if (road == null) {
				DEDebug.LogErrorWithStackTrace ("Unable to create road object!");
				return false;
			}
			road.id = -1;
			road.level = 1;
			structure = road;
		} else {
			int objectId = message.GetInt ("objectId");
			if (objectId < 0)
				return false;
			DEObject existing = RetrieveObject (objectId);
			if (existing != null) {
				if (existing is DEObject_Road) {
					existing.id = NextFixedObjectId ();
				} else {
					DEDebug.LogError ("object id=" + objectId + " type=" + existing.objectTypeId + " already exists in target world");
					return false;
				}
			}
			structure = source.RetrieveObject (objectId) as DEObject_Structure;
			if (structure == null) {
				DEDebug.LogError ("ObjectId=" + objectId + " doesn't exist in source world");
				return false;
			}
			DEObjectData savedData = structure.Save ();
			structure = DEObjectFactory.Create<DEObject_Structure> (structure.objectTypeId);
			structure.Restore (savedData);
		}
		// The copy must pass the bounds and obstruction checks at the aligned position before it
		// gets a fixed id and is added; roads are then placed around it if needed.
		structure.world = this;
		Vector2 position = message.GetVector2 ("pos");
		structure.SetPosition (position);
		structure.AlignToGrid ();
		structure.RestoreHitpoints ();
		if (!Map.IsWithinBuildableBounds ((DEObject)structure)) {
			UserMessages.ReportId ("out_of_bounds");
			return false;
		}
		if (!structure.CanExistAtCurrentPosition ()) {
			UserMessages.ReportId ("cannot_create_obstructed");
			return false;
		}
		if (structure.id < 0)
			structure.id = NextFixedObjectId ();
		AddObject (structure);
		if (!structure.SurroundWithConnectionsIfNecessary ()) {
			DEDebug.LogError ("Failed surrounding with roads.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Creates the object, moves it to the grid-aligned position and checks bounds. Units must pass
	/// CanDeployUnitAt unless their spreadsheet allows deploying anywhere. Structures must be
	/// unobstructed, under their count limit, have a free builder and be affordable; currency is
	/// deducted last among the checks.
	/// </summary>
	private bool ProcessMessage_Create (DEObjectData message)
	{
		string objectTypeId = message.GetString ("objectTypeId");
		DEObject obj = DEObjectFactory.Create (objectTypeId);
		if (obj == null) {
			DEDebug.LogError ("Couldn't create object with objectTypeId='" + objectTypeId + "'");
			return false;
		}
		obj.world = this;
		Vector2 position = message.GetVector2 ("pos");
		obj.SetPosition (position);
		obj.AlignToGrid ();
		if (obj is DEObject_Structure && !Map.IsWithinBuildableBounds (obj)) {
			UserMessages.ReportId ("out_of_bounds");
			return false;
		}
		if (obj is DEObject_Unit && !Map.IsWithinBounds (obj.position2D)) {
			UserMessages.ReportId ("out_of_bounds");
			return false;
		}
		if (obj is DEObject_Unit) {
			if (!obj.spreadsheet.allowDeployAnywhere && !CanDeployUnitAt (obj.position2D))
				return false;
		}
		// An obstructed structure is shut down before it is rejected.
		if (obj is DEObject_Structure && !(obj as DEObject_Structure).CanExistAtCurrentPosition ()) {
			obj.Shutdown ();
			UserMessages.ReportId ("cannot_create_obstructed");
			return false;
		}
		DEObject_Structure structure = obj as DEObject_Structure;
		// The count-limit message is shown only while the mansion can still be upgraded; at the
		// maximum mansion level the request fails silently.
		if (structure != null && structure.HasMaxQuantityBeenReached ()) {
			bool canStillUpgradeMansion = true;
			DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
			if (mansion != null)
				canStillUpgradeMansion = mansion.level < mansion.spreadsheet.maxLevel;
			if (canStillUpgradeMansion)
				UserMessages.ReportId ("exceeded_number_of_structures");
			return false;
		}
		if (structure != null && !HasBuildersToBuildOrUpgrade (structure)) {
			UserMessages.ReportId ("not_enough_builders");
			return false;
		}
		if (structure != null && !DeductCurrencyForBuildOrUpgrade (structure))
			return false;
		// Saved objects get a permanent id; others get 0, so AddObject assigns a temporary
		// negative id.
		obj.id = obj.isSavedWithGameState ? NextFixedObjectId () : 0;
		AddObject (obj);
		// New structures start at level 0 with full hit points and begin upgrading. An explicit
		// "level" in the message is applied only after upgrading has started.
		if (structure != null) {
			structure.level = 0;
			structure.RestoreHitpoints ();
			structure.StartUpgrading (-1);
			structure.SurroundWithConnectionsIfNecessary ();
			if (message.ContainsKey ("level"))
				structure.level = message.GetInt ("level");
		}
		DEObject_Unit unit = obj as DEObject_Unit;
		if (unit != null) {
			unit.level = message.GetInt ("level");
			unit.houseId = message.GetInt ("houseId", -1);
			unit.RestoreHitpoints ();
			if (message.GetBool ("createEffect", false)) {
				RenderObjectManager.CreateUISystemEffect (unit.spreadsheet.deploymentEffect, position);
				AudioManager.Play (unit.spreadsheet.deploymentAudioId, position);
			}
		}
		return true;
	}

	/// <summary>
	/// A hutch is priced at the level one above the number of hutches already present: its level is
	/// set for the lookup and then restored. For example, with 2 hutches the cost is that of level
	/// 3.
	/// </summary>
	public bool DeductCurrencyForBuildOrUpgrade (DEObject_Structure structure)
	{
		DECurrencyAmount cost = structure != null ? structure.spreadsheet.costToBuildOrUpgrade : DECurrencyAmount.Invalid;
		if (structure is DEObject_Hutch) {
			int level = structure.level;
			structure.level = 1 + CountObjectsOfType<DEObject_Hutch> ();
			cost = structure.spreadsheet.costToBuildOrUpgrade;
			structure.level = level;
		}
		if (cost == null || !cost.IsValid ()) {
			DEDebug.LogErrorWithStackTrace ("DeductCurrencyForBuildOrUpgrade - Invalid cost");
			return false;
		}
		// On failure the player sees the cost, and the log records how much of that currency the
		// world holds in total.
		if (!DeductCurrency (cost, "build_or_upgrade", structure != null ? structure.objectTypeId : string.Empty)) {
			UserMessages.Report (Priralin.UIText.Get ("cannot_afford", cost.ToUIString ()));
			int totalStored, totalStorage;
			structure.world.CalcTotalCurrency (cost.currencyType, out totalStored, out totalStorage);
			DEDebug.LogErrorWithStackTrace ("Error: not enough " + cost.currencyName + ". Cost=" + cost.amount + " available=" + totalStored);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Nothing changes when gold is short. Analytics are sent only when both labels are non-empty.
	/// </summary>
	public bool SpendGold (int amount, string analyticsCategory, string analyticsSubCategory)
	{
		if (gold >= amount) {
			_gold -= amount;
			if (!string.IsNullOrEmpty (analyticsCategory) && !string.IsNullOrEmpty (analyticsSubCategory))
				Analytics.TrackVirtualCurrencySpent (analyticsCategory, analyticsSubCategory, amount, "Gold", 1, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds the amount; the analytics labels are accepted but not used here.
	/// </summary>
	public void GiveGold (int amount, string analyticsCategory, string analyticsSubCategory)
	{
		_gold += amount;
	}

	/// <summary>
	/// The product id must end with the current offer's postfix. The offer is cleared after
	/// delivery, so the same offer cannot be delivered twice.
	/// </summary>
	private bool DeliverSpecialOffer (string productId)
	{
		if (string.IsNullOrEmpty (productId)) {
			DEDebug.LogError ("DeliverSpecialOffer - productId is invalid!");
			return false;
		}
		if (currentSpecialOffer == null) {
			DEDebug.LogError ("DeliverSpecialOffer - currentSpecialOffer is null!");
			return false;
		}
		if (!productId.EndsWith (currentSpecialOffer.iapPostfix) || string.IsNullOrEmpty (currentSpecialOffer.iapPostfix)) {
			DEDebug.LogError ("DeliverSpecialOffer - postfix doesn't match! Hacking attempt?");
			return false;
		}
		currentSpecialOffer.Deliver (this);
		currentSpecialOffer = null;
		return true;
	}

	public void RestoreStructureHitpoints ()
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null)
				structure.RestoreHitpoints ();
		}
	}

	/// <summary>
	/// Gold is reported from the field with unlimited storage; other currencies are summed over
	/// every storage object.
	/// </summary>
	public void CalcTotalCurrency (DECurrencyType currencyType, out int totalStored, out int totalStorage)
	{
		if (currencyType == DECurrencyType.Gold) {
			totalStored = gold;
			totalStorage = int.MaxValue;
			return;
		}
		totalStored = 0;
		totalStorage = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Storage storage = objects [i] as DEObject_Storage;
			if (storage != null) {
				totalStored += storage.GetUnitsStored (currencyType);
				totalStorage += storage.GetMaxStorage (currencyType);
			}
		}
	}

	/// <summary>
	/// Like CalcTotalCurrency but also counts what extractors hold and can hold, with no special
	/// case for gold.
	/// </summary>
	public void CalcTotalCurrencyAvailableForLoot (DECurrencyType currencyType, out int totalStored, out int totalStorage)
	{
		totalStored = 0;
		totalStorage = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObjectBase o = objects [i];
			if (o is DEObject_Storage) {
				DEObject_Storage storage = o as DEObject_Storage;
				if (storage != null) {
					totalStored += storage.GetUnitsStored (currencyType);
					totalStorage += storage.GetMaxStorage (currencyType);
				}
			}
			if (o is DEObject_Extractor) {
				DEObject_Extractor extractor = o as DEObject_Extractor;
				if (extractor != null) {
					totalStored += extractor.GetCurrentStorage (currencyType);
					totalStorage += extractor.GetMaxStorage (currencyType);
				}
			}
		}
	}

	public bool HasCurrencyAmount (DECurrencyAmount amount)
	{
		int totalStored = 0;
		int totalStorage = 0;
		CalcTotalCurrency (amount.currencyType, out totalStored, out totalStorage);
		return totalStored >= amount.amount;
	}

	public bool HasCurrencyForAttack ()
	{
		return HasCurrencyAmount (raidCost);
	}

	/// <summary>
	/// Gold goes through SpendGold with its analytics; every other currency is withdrawn from
	/// storages.
	/// </summary>
	public bool DeductCurrency (DECurrencyAmount amount, string analyticsCategory, string analyticsSubcategory)
	{
		if (amount.currencyType == DECurrencyType.Gold)
			return SpendGold (amount.amount, analyticsCategory, analyticsSubcategory);
		return DeductCurrency (amount.currencyType, amount.amount);
	}

	/// <summary>
	/// Amounts of zero or less succeed at once. The world total is checked first, so a short
	/// balance fails before anything is withdrawn. Storages are drained in list order, taking each
	/// Withdraw result as the amount removed; for example, 500 owed from storages holding 200 and
	/// 400 takes 200 and then 300.
	/// </summary>
	private bool DeductCurrency (DECurrencyType currencyType, int amount)
	{
		if (amount <= 0)
			return true;
		int originalAmount = amount;
		int totalStored, totalStorage;
		CalcTotalCurrency (currencyType, out totalStored, out totalStorage);
		if (totalStored >= amount) {
			for (int count = objects.Count, i = 0; i < count; i++) {
				DEObject_Storage storage = objects [i] as DEObject_Storage;
				if (storage != null) {
					amount -= storage.Withdraw (currencyType, amount);
					if (amount <= 0) {
						// Spending totals are kept only for Cash and BadBlue, each in its own
						// stats object.
						if (currencyType == DECurrencyType.Cash)
							gameStats1.totalCurrencyASpend += originalAmount;
						if (currencyType == DECurrencyType.BadBlue)
							gameStats.totalCurrencyBSpend += originalAmount;
						return true;
					}
				}
			}
			DEDebug.LogError ("Deducted currency but didn't conclude transaction!");
		}
		return false;
	}

	/// <summary>
	/// Gold always has room. For other currencies, difference is set to the free space whatever the
	/// result.
	/// </summary>
	public bool HasSpaceToDeposit (DECurrencyAmount currencyAmount, out int difference)
	{
		difference = 0;
		if (currencyAmount.currencyType == DECurrencyType.Gold)
			return true;
		int totalStorage, totalStored;
		CalcTotalCurrency (currencyAmount.currencyType, out totalStored, out totalStorage);
		difference = totalStorage - totalStored;
		return difference >= currencyAmount.amount;
	}

	/// <summary>
	/// Withdraws each storage's full stored amount of the currency; always reports true.
	/// </summary>
	public bool EmptyCurrencyStorages (DECurrencyType currencyType)
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Storage storage = objects [i] as DEObject_Storage;
			if (storage != null)
				storage.Withdraw (currencyType, storage.GetUnitsStored (currencyType));
		}
		return true;
	}

	/// <summary>
	/// Fills storages in list order and returns the part that did not fit, which is 0 for gold.
	/// </summary>
	public int DepositCurrency (DECurrencyAmount ca, string analyticsCategory, string analyticsSubcategory)
	{
		if (ca.currencyType == DECurrencyType.Gold) {
			GiveGold (ca.amount, analyticsCategory, analyticsSubcategory);
			return 0;
		}
		int remaining = ca.amount;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Storage storage = objects [i] as DEObject_Storage;
			if (storage != null) {
				remaining -= storage.Deposit (ca.currencyType, remaining);
				if (remaining <= 0)
					break;
			}
		}
		return remaining;
	}

	/// <summary>
	/// A successful share, when sharing is allowed, adds the configured bonus and restarts the
	/// sharing interval. For example, 1000 taken with a 0.2 bonus deposits 1200. Amounts are
	/// truncated.
	/// </summary>
	public bool DepositLoot (DEBattleSummary summary)
	{
		if (summary != null) {
			float multiplier = 1f;
			if (summary.socialSharingSucceeded && allowSocialSharing) {
				multiplier = 1f + DE.settings.socialSharing_ResourceBonus;
				dateLastSharedOnSocial = DE.serverNow;
			}
			DepositCurrency (DECurrencyAmount.Create (DECurrencyType.Cash, (int)(summary.currencyATaken * multiplier), false), "battleLoot", "battleLoot");
			DepositCurrency (DECurrencyAmount.Create (DECurrencyType.BadBlue, (int)(summary.currencyBTaken * multiplier), false), "battleLoot", "battleLoot");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Deducts the taken amounts from storages; a deduction that cannot be covered is ignored.
	/// </summary>
	public bool ExtractLoot (DEBattleSummary stats)
	{
		if (stats != null) {
			DeductCurrency (DECurrencyType.Cash, stats.currencyATaken);
			DeductCurrency (DECurrencyType.BadBlue, stats.currencyBTaken);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts only the units that their own house confirms and hands to OnExtractKilledUnit; units
	/// without a house or whose house lacks them are logged and skipped.
	/// </summary>
	public int ExtractKilledUnits (HousedUnits housedUnits)
	{
		int extracted = 0;
		for (int i = 0; i < housedUnits.Size (); i++) {
			HousedUnit unit = housedUnits.GetAt (i);
			if (unit != null && unit.houseId >= 0) {
				DEObject_UnitStorage house = RetrieveObject (unit.houseId) as DEObject_UnitStorage;
				if (house != null) {
					if (house.HasUnit (unit, true)) {
						house.OnExtractKilledUnit (unit);
						extracted++;
					} else {
						DEDebug.LogWarning ("Unable to remove unit '" + unit.ToString () + "' from house '" + house.ToString () + "'. gameStateId=" + worldId.ToString ());
					}
				} else {
					DEDebug.LogError ("House for unit couldn't be found or cast to DEObject_UnitStorage: " + unit + " RetrieveObject(unit.houseId)=" + RetrieveObject (unit.houseId));
				}
			} else {
				DEDebug.LogWarning ("Unable to retrieve housed unit: " + unit);
			}
		}
		return extracted;
	}

	/// <summary>
	/// When the club houses any troops, one synthetic "forcesdeployer" entry is added, carrying the
	/// club's id and level.
	/// </summary>
	public List<HousedUnit> ListAvailableUnits (bool includeForcesDeployer = true)
	{
		List<HousedUnit> units = new List<HousedUnit> ();
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_UnitStorage storage = GetObjectByIndex (i) as DEObject_UnitStorage;
			if (storage != null)
				storage.AddDeployableHousedUnitsToList (units);
		}
		if (includeForcesDeployer) {
			DEObject_Club club = RetrieveFirst<DEObject_Club> ();
			if (club != null && club.housedUnits.totalHousingSpaceUsed > 0) {
				HousedUnit deployer = new HousedUnit ();
				deployer.houseId = club.id;
				deployer.level = club.level;
				deployer.objectTypeId = "forcesdeployer";
				units.Add (deployer);
			}
		}
		return units;
	}

	public bool DeductCurrencyForAttack ()
	{
		return DeductCurrency (raidCost, "deductCurrencyForAttack", "deductCurrencyForAttack");
	}

	/// <summary>
	/// The first storage that allows deployment and holds the unit answers. For "forcesdeployer",
	/// removal happens once: it marks the club as used and empties it. The result is the club's
	/// used flag, so a check without removal is true only after that.
	/// </summary>
	public bool HasUnit (DEObjectDescriptor unit, bool removeIt)
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_UnitStorage storage = objects [i] as DEObject_UnitStorage;
			if (storage != null && storage.spreadsheet.allowUnitDeployment && storage.HasUnit (unit, removeIt))
				return true;
		}
		if (unit.objectTypeId == "forcesdeployer") {
			DEObject_Club club = RetrieveFirst<DEObject_Club> ();
			if (club != null) {
				if (!club.hasUsedAttack && club.housedUnits.totalHousingSpaceUsed > 0 && removeIt) {
					club.hasUsedAttack = true;
					club.housedUnits.RemoveAll ();
				}
				return club.hasUsedAttack;
			}
		}
		return false;
	}

	/// <summary>
	/// Only "create" commands consume anything: the unit they describe is removed from the world's
	/// storages.
	/// </summary>
	public void DeductItemsForBattleMessage (DEObjectData command)
	{
		if (command == null) {
			DEDebug.LogError ("Couldn't process null command!");
			return;
		}
		if (command.GetString ("id") == "create") {
			DEObjectDescriptor descriptor = new DEObjectDescriptor ();
			descriptor.objectTypeId = command.GetString ("objectTypeId");
			descriptor.level = command.GetInt ("level");
			descriptor.houseId = command.GetInt ("houseId", -1);
			HasUnit (descriptor, true);
		}
	}

	/// <summary>
	/// Reads the unit mirror, so units still waiting in addList are not counted.
	/// </summary>
	public bool HasAttackingUnits ()
	{
		for (int count = UnitCount (), i = 0; i < count; i++) {
			DEObject_Unit unit = GetUnitByIndex (i);
			if (unit != null && !unit.friendly)
				return true;
		}
		return false;
	}

	public int CountUpgradingBuildings ()
	{
		int upgrading = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null && structure.upgrading)
				upgrading++;
		}
		return upgrading;
	}

	/// <summary>
	/// A structure that needs no builder is free to build at level 0. Otherwise there must be fewer
	/// upgrading structures than hutches; for example, 2 hutches with 2 upgrades running gives
	/// false.
	/// </summary>
	public bool HasBuildersToBuildOrUpgrade (DEObject_Structure structure)
	{
		if (structure == null)
			return false;
		if (!structure.spreadsheet.requiresBuilderToBuild && structure.level == 0)
			return true;
		int builders = CountObjectsOfType<DEObject_Hutch> ();
		int upgrading = CountUpgradingBuildings ();
		return upgrading < builders;
	}

	public bool HasObjectsOfType<T> () where T : DEObjectBase
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			if (objects [i] is T)
				return true;
		}
		return false;
	}

	/// <summary>
	/// The amount is the truncated share of free space; for example, capacity 10000 holding 4000 at
	/// 0.5 gives 3000, then priced in gold. A zero amount costs nothing.
	/// </summary>
	public void ComputeRunesForStorageFill (DECurrencyType currencyType, float percentage, out int runeCost, out int currencyAmount)
	{
		percentage = DEMath.Clamp01 (percentage);
		int totalStored, totalStorage;
		CalcTotalCurrency (currencyType, out totalStored, out totalStorage);
		int freeSpace = totalStorage - totalStored;
		currencyAmount = (int)(percentage * freeSpace);
		if (currencyAmount == 0) {
			runeCost = 0;
			return;
		}
		runeCost = DECurrencyCalculator.CurrencyToPremiumCurrency (DECurrencyAmount.Create (currencyType, currencyAmount, false));
	}

	/// <summary>
	/// Converts the position to a tile index and defers to the index overload.
	/// </summary>
	public bool IsWalkable (Vector2 position)
	{
		return IsWalkable (Map.PositionToTileIndex (position));
	}

	/// <summary>
	/// Indexes outside the grid are never walkable. A tile is walkable when empty, when its
	/// structure is navigable, or when that structure has no hit points left.
	/// </summary>
	public bool IsWalkable (int tileIndex)
	{
		if (tileIndex < navigationGrid.Length && tileIndex >= 0)
			return navigationGrid [tileIndex] == null || navigationGrid [tileIndex].isNavigable || navigationGrid [tileIndex].hitPoints <= 0f;
		return false;
	}

	public void ResetWorldHousingSpaceLeftCache ()
	{
		cachedCWHSLFNUCResult = -1;
	}

	/// <summary>
	/// House capacity minus house occupancy, computed once and then cached until AddObject or
	/// SendUnitsToProtect resets it.
	/// </summary>
	public int CalcWorldHousingSpaceLeftForNewUnitsCached ()
	{
		if (cachedCWHSLFNUCResult < 0)
			cachedCWHSLFNUCResult = CalcHousingSpace (true, true) - CalcHousingSpace (false, true);
		return cachedCWHSLFNUCResult;
	}

	/// <summary>
	/// Passing true for totalHousingSpace sums capacity, and false sums space in use; housesOnly
	/// limits the sum to DEObject_House storages.
	/// </summary>
	public int CalcHousingSpace (bool totalHousingSpace, bool housesOnly)
	{
		int space = 0;
		for (int i = 0; objects != null && i < objects.Count; i++) {
			DEObject_UnitStorage storage = objects [i] as DEObject_UnitStorage;
			if (storage != null) {
				if (housesOnly && !(storage is DEObject_House))
					continue;
				if (totalHousingSpace)
					space += storage.CalcHousingSpace ();
				else
					space += storage.usedHousingSpace;
			}
		}
		return space;
	}

	/// <summary>
	/// Works on a copy of the running summary made by round-tripping it through data, so the
	/// accumulated one is not changed. A battle id of 0 or a null attacking world yields null.
	/// Points are computed against this world's attacker field.
	/// </summary>
	public DEBattleSummary GetFinalBattleSummary (DEGameState attackingWorld, int battleId, int minSkulls, int maxSkulls)
	{
		if (battleId == 0 || attackingWorld == null) {
			DEDebug.LogError ("GetFinalBattleSummary - invalid params");
			return null;
		}
		DEBattleSummary summary = DEBattleSummary.FromData (battleSummary.ToData ());
		summary.id = battleId;
		summary.percentageDestroyed = CalcPercentageOfDestroyedStructures (false);
		summary.percentageOfDefensiveStructuresDestroyed = CalcPercentageOfDestroyedDefensiveStructures ();
		summary.attackersPointChange = CalcChangeGivenMinMaxPoints (minSkulls, maxSkulls, summary.percentageDestroyed, attacker, summary.killedAttackingHousedUnits, isShowdownRaid, summary.percentageOfDefensiveStructuresDestroyed);
		summary.attackerName = attackingWorld.playerName;
		summary.attackerId = attackingWorld.worldId;
		summary.attackerGroupId = attackingWorld.groupId;
		summary.attackerGroupName = attackingWorld.groupName;
		summary.defenderName = playerName;
		summary.defenderId = worldId;
		summary.defenderGroupId = groupId;
		summary.defenderGroupName = groupName;
		summary.defendersPower = CalcPower (false);
		summary.hpd = hitRecorder.ToBytes ();
		summary.objectDeathData = deathRecorder.ToBytes ();
		summary.isShowdownRaid = isShowdownRaid;
		return summary;
	}

	/// <summary>
	/// Each non-navigable structure gets the next number, starting at 1.
	/// </summary>
	public void InvalidateRoadConnectionCaches ()
	{
		int index = 0;
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_Structure structure = GetObjectByIndex (i) as DEObject_Structure;
			if (structure != null && !structure.isNavigable)
				structure.InvalidateRoadConnectionCache (++index);
		}
	}

	/// <summary>
	/// The shield type must have finished its cooldown. A shield still running is extended from its
	/// current end; otherwise the new shield runs from now. The type's cooldown starts after
	/// payment.
	/// </summary>
	private bool ProcessMessage_PurchaseShield (DEObjectData message)
	{
		int shieldId = message.GetInt ("shieldId");
		DEProtectionType protection = DEProtectionTypes.GetById (shieldId);
		if (protection == null) {
			DEDebug.LogError ("Unable to find protectionId=" + shieldId);
			return false;
		}
		if (!CanPurchaseShield (protection)) {
			DEDebug.LogError ("Can't purchase shield as it hasn't cooled down yet: " + shieldId);
			return false;
		}
		if (DeductCurrency (protection.cost, "purchaseProtection", "purchaseProtection")) {
			if (shieldTimeLeft.TotalMinutes > 0d)
				shieldExpiresOn = shieldExpiresOn.AddDays (protection.days);
			else
				shieldExpiresOn = now.AddDays (protection.days);
			StartShieldCooldown (protection);
			return true;
		}
		DEDebug.LogError ("Unable to purchase shield. Hack attempt?");
		return false;
	}

	/// <summary>
	/// The tutorial flag only moves the id from -2 to -1 and succeeds. A real hire needs a
	/// different henchman whose unlock condition is met, and the cost is paid before the id
	/// changes.
	/// </summary>
	private bool ProcessMessage_HireHenchman (DEObjectData message)
	{
		if (message.GetBool ("henchmanTutorialComplete")) {
			if (henchmanId == -2)
				_henchmanId = -1;
			return true;
		}
		DEHenchman newHenchman = DEHenchmen.Get (message.GetInt ("henchmanId", -1));
		if (newHenchman == null) {
			DEDebug.LogError ("Unable to retrieve henchman!");
			return false;
		}
		if (newHenchman == henchman) {
			DEDebug.LogError ("This henchman is already hired!");
			return false;
		}
		if (!newHenchman.UnlockConditionMet (this)) {
			DEDebug.LogError ("Henchman is not unlocked!");
			return false;
		}
		if (DeductCurrency (newHenchman.cost, "hireHenchman", "hireHenchman_" + newHenchman.id)) {
			_henchmanId = newHenchman.id;
			InformProtectedOfNewHenchman (_henchmanId);
			return true;
		}
		DEDebug.LogError ("Unable to purchase shield. Hack attempt?");
		return false;
	}

	/// <summary>
	/// The id, name and join time are written before the check, so they hold the message's values
	/// whichever way it returns.
	/// </summary>
	private bool ProcessMessage_JoinGroup (DEObjectData message)
	{
		groupId = message.GetInt ("groupId", -1);
		groupName = message.GetString ("groupName", null);
		timeJoinedMafia = DE.serverNow;
		if (groupId > 0 && groupName != null && groupName.Length > 0) {
			UserMessages.Report (Priralin.UIText.Get ("join_you_were_accepted", groupName));
			return true;
		}
		DEDebug.LogError ("Invalid groupId or groupName");
		return false;
	}

	/// <summary>
	/// Takes double the commission rate, capped at 100%, from both stored cash and stored BadBlue;
	/// for example, a 0.1 rate takes 20% of each.
	/// </summary>
	private bool ProcessMessage_GotSnitchedOn (DEObjectData message)
	{
		if (!DE.settings.enableSnitching)
			return false;
		float lossPercent = DEMath.Clamp01 (DE.settings.snitchComissionPercent * 2f);
		int totalStored, totalStorage;
		CalcTotalCurrency (DECurrencyType.Cash, out totalStored, out totalStorage);
		if (!DeductCurrency (DECurrencyType.Cash, (int)(totalStored * lossPercent)))
			return false;
		CalcTotalCurrency (DECurrencyType.BadBlue, out totalStored, out totalStorage);
		if (!DeductCurrency (DECurrencyType.BadBlue, (int)(totalStored * lossPercent)))
			return false;
		string whoSnitched = message.GetString ("whoSnitched");
		if (whoSnitched != null && whoSnitched.Length > 0)
			UserMessages.Report (Priralin.UIText.Get ("snitch_you_got_snitched_know_who", whoSnitched));
		else
			UserMessages.ReportId ("snitch_you_got_snitched");
		AudioManager.Play ("snitch");
		gameStats.snitchedOnCount++;
		return true;
	}

	/// <summary>
	/// Thirty days minus the time since this player last snitched on that target; positive means
	/// still waiting, and a target never snitched on gives a large negative value.
	/// </summary>
	public TimeSpan GetSnitchTimerForTarget (int targetId)
	{
		DateTime lastSnitched = attachedData.GetDate ("lastSnitchedDate_" + targetId, DateTime.MinValue);
		TimeSpan interval = new TimeSpan (30, 0, 0, 0);
		return interval.Subtract (DateTime.Now.Subtract (lastSnitched));
	}

	/// <summary>
	/// Needs 48 hours since the last snitch and an expired timer for the target. The reward is the
	/// commission rate times the totals reported in the message; for example, 50000 at 0.1 pays
	/// 5000.
	/// </summary>
	private bool ProcessMessage_DidSnitch (DEObjectData message)
	{
		if (!DE.settings.enableSnitching)
			return false;
		if (DE.serverNow.Subtract (lastTimeSnitched).TotalHours < 48d)
			return false;
		int targetId = message.GetInt ("gameStateIdSnitchedOn");
		if (GetSnitchTimerForTarget (targetId).TotalHours > 0d) {
			DEDebug.LogError ("Cannot snitch yet!");
			return false;
		}
		int cashReward = (int)(message.GetInt ("totalCurrency0", 0) * DE.settings.snitchComissionPercent);
		int badBlueReward = (int)(message.GetInt ("totalCurrency1", 0) * DE.settings.snitchComissionPercent);
		DepositCurrency (DECurrencyAmount.Create (DECurrencyType.Cash, cashReward, false), "snitch", "snitch");
		DepositCurrency (DECurrencyAmount.Create (DECurrencyType.BadBlue, badBlueReward, false), "snitch", "snitch");
		UserMessages.Report (Priralin.UIText.Get ("snitch_you_did", cashReward.ToString (), badBlueReward.ToString ()));
		AudioManager.Play ("snitch");
		attachedData.SetDate ("lastTimeSnitched", DE.serverNow);
		attachedData.SetBool ("lastSnitchGotAway", message.GetBool ("gotAway"));
		attachedData.SetDate ("lastSnitchedDate_" + targetId, DE.serverNow);
		gameStats.snitchCount++;
		return true;
	}

	/// <summary>
	/// Returns true without doing anything.
	/// </summary>
	public bool InformProtectedOfNewHenchman (int henchmanId)
	{
		return true;
	}

	/// <summary>
	/// Fires only a hired henchman. An id of -1 logs and fails, while -2 fails silently.
	/// </summary>
	private bool ProcessMessage_FireHenchman (DEObjectData message)
	{
		if (_henchmanId >= 0) {
			_henchmanId = -1;
			InformProtectedOfNewHenchman (_henchmanId);
			return true;
		}
		if (_henchmanId == -1)
			DEDebug.LogError ("No henchman to fire!");
		return false;
	}

	public bool CanPurchaseShield (DEProtectionType type)
	{
		return GetShieldCoolDown (type).TotalMinutes <= 0d;
	}

	/// <summary>
	/// Grows the array to the current type count before indexing it by type id; no array means no
	/// cooldown.
	/// </summary>
	public TimeSpan GetShieldCoolDown (DEProtectionType type)
	{
		FixupShieldCooldownArraySize ();
		if (shieldCooldownExpiries == null)
			return TimeSpan.Zero;
		if (shieldCooldownExpiries [type.id] > now)
			return shieldCooldownExpiries [type.id].Subtract (now);
		return TimeSpan.Zero;
	}

	/// <summary>
	/// Creates the array on first use and sets this type's expiry to now plus its cooldown days.
	/// </summary>
	private void StartShieldCooldown (DEProtectionType type)
	{
		if (shieldCooldownExpiries == null)
			shieldCooldownExpiries = new DateTime[DEProtectionTypes.count];
		FixupShieldCooldownArraySize ();
		shieldCooldownExpiries [type.id] = now.AddDays (type.coolDownDays);
	}

	/// <summary>
	/// Grows the array to the current number of protection types, keeping existing entries; new
	/// slots hold DateTime's default value, which is already past.
	/// </summary>
	private void FixupShieldCooldownArraySize ()
	{
		if (shieldCooldownExpiries == null)
			return;
		if (shieldCooldownExpiries.Length < DEProtectionTypes.count) {
			DateTime[] resized = new DateTime[DEProtectionTypes.count];
			Array.Copy (shieldCooldownExpiries, resized, shieldCooldownExpiries.Length);
			shieldCooldownExpiries = resized;
		}
	}

	/// <summary>
	/// Only the applied units are counted; queued ones are not.
	/// </summary>
	public int UnitCount ()
	{
		return objects_Units.Count;
	}

	public DEObject_Unit GetUnitByIndex (int index)
	{
		return objects_Units [index];
	}

	/// <summary>
	/// Needs a mansion of level 10 or more and pays once. Later attempts play a sound and report
	/// failure.
	/// </summary>
	public bool ProcessMessage_GoldSecret (DEObjectData message)
	{
		DEObject_Mansion mansion = RetrieveFirst<DEObject_Mansion> ();
		if (mansion == null || mansion.level < 10) {
			UserMessages.ReportId ("you_need_level_10_mansion");
			return false;
		}
		if (!goldSecretAwarded) {
			GiveGold (DE.settings.goldSecret_GoldAmount, "goldSecret", "goldSecret");
			goldSecretAwarded = true;
			AudioManager.Play ("ui_spend_gold");
			UserMessages.Report (Priralin.UIText.Get ("received_crystals", DE.settings.goldSecret_GoldAmount.ToString ()));
			return true;
		}
		AudioManager.Play ("gold_secret_step_2");
		return false;
	}

	/// <summary>
	/// Each round sends a "remove" message to the last object and then applies the queues, so the
	/// loop ends once every object's remove handling has taken it out. The list is then replaced
	/// with a new one.
	/// </summary>
	public bool ProcessMessage_RemoveAll (DEObjectData message)
	{
		DEObjectData removeMessage = new DEObjectData ();
		removeMessage.SetString ("id", "remove");
		while (objects.Count > 0) {
			DEObject obj = objects [objects.Count - 1] as DEObject;
			if (obj != null)
				obj.ProcessMessage (removeMessage);
			ProcessAddAndRemoveLists ();
		}
		objects = new List<DEObjectBase> ();
		return true;
	}

	/// <summary>
	/// Builds every unit described in reinforcementsData as friendly and without a house. The first
	/// vehicle found becomes the carrier; otherwise a new level 1 van is made. All other units
	/// board it, and only the vehicle is added to the world, at the given position or (0.5, 0.5)
	/// when that lies out of bounds.
	/// </summary>
	public bool ProcessMessage_DeployReinforcements (DEObjectData message)
	{
		if (reinforcementsData == null) {
			DEDebug.LogWarning ("ProcessMessage_DeployReinforcements - reinforcementsData is null!");
			return false;
		}
		DEObjectDescriptorList<DEObjectDescriptor> descriptors = new DEObjectDescriptorList<DEObjectDescriptor> ();
		if (!descriptors.Restore (reinforcementsData)) {
			DEDebug.LogError ("Unable to restore reinforcements list!");
			return false;
		}
		if (descriptors.Size () == 0)
			return true;
		List<DEObject_Unit> units = new List<DEObject_Unit> ();
		DEObject_Vehicle vehicle = null;
		for (int i = 0; i < descriptors.Size (); i++) {
			DEObjectDescriptor descriptor = descriptors.GetAt (i);
			if (descriptor != null) {
				DEObject_Unit unit = descriptor.InstantiateAsUnit ();
				unit.houseId = -1;
				if (unit is DEObject_Vehicle && vehicle == null)
					vehicle = unit as DEObject_Vehicle;
				unit.friendly = true;
				units.Add (unit);
			}
		}
		if (vehicle == null) {
			vehicle = new DEObject_Vehicle_Van ();
			vehicle.InitEmptyContainer ();
			vehicle.level = 1;
			vehicle.friendly = true;
		}
		for (int i = 0; i < units.Count; i++) {
			if (units [i] != vehicle)
				vehicle.Enter (units [i]);
		}
		Vector2 position = message.GetVector2 ("position");
		if (!Map.IsWithinBounds (position))
			position = new Vector2 (0.5f, 0.5f);
		vehicle.SetPosition (position);
		AddObject (vehicle);
		if (RenderObjectManager.enabled) {
			AudioManager.Play ("music_reinforcements_arrived");
			UIHandler_ScrollingMessage.CreateMessage (Priralin.UIText.Get ("watch_back_reinforcements"), Color.red);
		}
		return true;
	}

	/// <summary>
	/// An empty list only informs the player. Otherwise each unit is sent from a house, and
	/// failures are logged without stopping the rest.
	/// </summary>
	public bool ProcessMessage_SendUnitsToProtect (DEObjectData message)
	{
		DEObjectDescriptorList<DEObjectDescriptor> descriptors = new DEObjectDescriptorList<DEObjectDescriptor> ();
		DEObjectData listData = message.GetData ("unitDescriptorList");
		if (!descriptors.Restore (listData))
			return false;
		if (descriptors.Size () == 0) {
			UserMessages.Report (Priralin.UIText.Get ("watch_back_no_troops_to_send_to", message.GetString ("protectedName")));
		} else {
			UserMessages.Report (Priralin.UIText.Get ("watch_back_sending_units_to", message.GetString ("protectedName")));
			for (int i = 0; i < descriptors.Size (); i++) {
				if (!SendReinforcementUnit (descriptors.GetAt (i)))
					DEDebug.LogWarning ("Warning - unable to send reinforcement: " + descriptors.GetAt (i).ToString ());
			}
			ResetWorldHousingSpaceLeftCache ();
		}
		return true;
	}

	/// <summary>
	/// The first house that accepts the descriptor sends the unit.
	/// </summary>
	private bool SendReinforcementUnit (DEObjectDescriptor descriptor)
	{
		if (descriptor == null) {
			DEDebug.LogError ("SendReinforcementUnit - descriptor is null");
			return false;
		}
		for (int i = 0; i < objects.Count; i++) {
			DEObject_House house = objects [i] as DEObject_House;
			if (house != null && house.SendAsReinforcement (descriptor))
				return true;
		}
		return false;
	}

	/// <summary>
	/// The budget is numberOfGangstersToSendWhenProtecting. At most one friendly vehicle is picked,
	/// the first whose housing space fits and that is neither a car bomb nor a low-rider; for
	/// example, a 4-space vehicle under a budget of 7 leaves 3. Passes over eligible friendly
	/// characters housed in a DEObject_House then add those that fit, repeating until the budget
	/// hits 0 or a pass adds nothing.
	/// </summary>
	public DEObjectData CalcUnitsToSendToProtect ()
	{
		int spaceLeft = numberOfGangstersToSendWhenProtecting;
		DEObjectDescriptorList<DEObjectDescriptor> descriptors = new DEObjectDescriptorList<DEObjectDescriptor> ();
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObjectBase candidate = objects [i];
			if (candidate is DEObject_Vehicle && !(candidate is DEObject_Vehicle_CarBomb) && !(candidate is DEObject_Vehicle_LowRider)) {
				DEObject_Vehicle vehicle = candidate as DEObject_Vehicle;
				if (vehicle != null && vehicle.spreadsheet.housingSpace <= spaceLeft && vehicle.friendly) {
					DEObjectDescriptor descriptor = new DEObjectDescriptor ();
					descriptor.houseId = vehicle.houseId;
					descriptor.level = vehicle.level;
					descriptor.objectTypeId = vehicle.objectTypeId;
					descriptors.Add (descriptor);
					spaceLeft -= vehicle.spreadsheet.housingSpace;
					break;
				}
			}
		}
		int previousSpaceLeft = -1;
		while (spaceLeft > 0 && previousSpaceLeft != spaceLeft) {
			previousSpaceLeft = spaceLeft;
			for (int i = 0; i < objects.Count && spaceLeft > 0; i++) {
				DEObjectBase candidate = objects [i];
				if (candidate is DEObject_Unit_Character && !(candidate is DEObject_Unit_NPC) && !(candidate is DEObject_Unit_Biker) && !(candidate is DEObject_Unit_Sylvester) && !(candidate is DEObject_Unit_Celeste) && !(candidate is DEObject_Unit_Jessie) && !(candidate is DEObject_Unit_Medic)) {
					DEObject_Unit_Character character = candidate as DEObject_Unit_Character;
					if (character != null && character.spreadsheet.housingSpace <= spaceLeft && character.friendly && character.stateMachine.currentStateId != 19 && character.stateMachine.currentStateId != 20 && character.house != null && character.house is DEObject_House) {
						DEObjectDescriptor descriptor = new DEObjectDescriptor ();
						descriptor.houseId = character.houseId;
						descriptor.level = character.level;
						descriptor.objectTypeId = character.objectTypeId;
						descriptors.Add (descriptor);
						spaceLeft -= character.spreadsheet.housingSpace;
					}
				}
			}
		}
		return descriptors.Save ();
	}

	/// <summary>
	/// Every structure in the other world, roads and removables aside, must exist here under the
	/// same id and type; extra structures here do not matter.
	/// </summary>
	public bool IsValidAlternativeRepresentationOf (DEGameState other)
	{
		for (int i = 0; i < other.ObjectCount (); i++) {
			DEObject_Structure otherStructure = other.GetObjectByIndex (i) as DEObject_Structure;
			if (otherStructure != null && !(otherStructure is DEObject_Road) && !(otherStructure is DEObject_Removable)) {
				DEObject_Structure structure = RetrieveObject<DEObject_Structure> (otherStructure.id);
				if (structure == null || structure.objectTypeId != otherStructure.objectTypeId)
					return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Removes directly from the live list, bypassing the queues; stepping i back rechecks the
	/// entry that moved into the freed slot.
	/// </summary>
	public void RemoveAllRemovables ()
	{
		for (int i = 0; i < objects.Count; i++) {
			if (objects [i] is DEObject_Removable) {
				objects.RemoveAt (i);
				i--;
			}
		}
	}

	/// <summary>
	/// Clears this world's removables, then copies each of the other world's into a free spot with
	/// a new fixed id. Queues are applied after each copy so the next location search sees it, and
	/// the copying stops once no spot is found.
	/// </summary>
	public void ImportRemovablesFrom (DEGameState other)
	{
		RemoveAllRemovables ();
		for (int i = 0; other != null && i < other.ObjectCount (); i++) {
			DEObject_Removable otherRemovable = other.GetObjectByIndex (i) as DEObject_Removable;
			if (otherRemovable != null) {
				Vector2 location;
				if (!DEObject_Removable.FindLocationForRemovable (this, out location))
					break;
				DEObjectData savedData = otherRemovable.Save ();
				DEObject_Removable removable = new DEObject_Removable ();
				removable.Restore (savedData);
				removable.id = NextFixedObjectId ();
				removable.SetPosition (location);
				AddObject (removable);
				removable.AlignToGrid ();
				ProcessAddAndRemoveLists ();
			}
		}
	}

	/// <summary>
	/// Shares the other world's list instance, so objects added or removed through either world
	/// then affect both.
	/// </summary>
	public void UseObjectsFrom (DEGameState other)
	{
		if (other == null || other.objects == null) {
			DEDebug.LogErrorWithStackTrace ("UseObjectsFrom: invalid pointer(s)");
			return;
		}
		objects = other.objects;
	}

	/// <summary>
	/// Each structure, except removables and roads, is replaced in place by a copy of the other
	/// world's structure with the same id, kept at this world's position. The first missing id or
	/// type mismatch returns false, leaving earlier replacements in place.
	/// </summary>
	public bool ImportObjectStatesFrom (DEGameState other)
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null && !(structure is DEObject_Removable) && !(structure is DEObject_Road)) {
				DEObject_Structure otherStructure = other.RetrieveObject (structure.id) as DEObject_Structure;
				if (otherStructure == null || otherStructure.objectTypeId != structure.objectTypeId) {
					DEDebug.LogErrorWithStackTrace ("Invalid structure id=" + structure.id);
					return false;
				}
				DEObject_Structure imported = DEObjectFactory.Create<DEObject_Structure> (otherStructure.objectTypeId);
				imported.Restore (otherStructure.Save ());
				imported.SetPosition (structure.position3D);
				imported.world = this;
				objects [i] = imported;
			}
		}
		return true;
	}

	/// <summary>
	/// Each holder keeps minPercentage plus the rest scaled by its health; for example, a minimum
	/// of 0.3 and 50% health gives 0.65. Storages are skipped unless includeStorages is set.
	/// </summary>
	public void DepleteDestroyedResourceHoldersToPercentage (float minPercentage, bool includeStorages)
	{
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_ResourceHolder holder = GetObjectByIndex (i) as DEObject_ResourceHolder;
			if (holder != null) {
				if (!includeStorages && holder is DEObject_Storage)
					continue;
				float healthy = holder.CalcPercentageHealthy ();
				float percentage = minPercentage + (1f - minPercentage) * healthy;
				holder.DepleteToPercentage (percentage);
			}
		}
	}

	/// <summary>
	/// Counts targetable structures other than walls. When a mansion exists and is not ignored, the
	/// plain ratio is halved and a destroyed mansion adds 0.5. For example, 4 of 10 destroyed
	/// including the mansion gives 0.2 + 0.5 = 0.7; without the mansion destroyed it gives 0.2.
	/// </summary>
	public float CalcPercentageOfDestroyedStructures (bool forceIgnoreMansion = false)
	{
		float total = 0f;
		float destroyed = 0f;
		bool mansionDestroyed = false;
		bool hasMansion = false;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure is DEObject_Mansion)
				hasMansion = true;
			if (structure != null && !(structure is DEObject_Wall) && structure.isTargetableByGroundUnits) {
				total++;
				if (structure.hitPoints <= 0f) {
					destroyed++;
					if (structure is DEObject_Mansion)
						mansionDestroyed = true;
				}
			}
		}
		float percentage = total > 0f ? destroyed / total : 0f;
		if (!forceIgnoreMansion && hasMansion) {
			percentage *= 0.5f;
			if (mansionDestroyed)
				percentage += 0.5f;
		}
		return percentage;
	}

	/// <summary>
	/// Ratio of destroyed to all defensive structures; 0 when there are none.
	/// </summary>
	public float CalcPercentageOfDestroyedDefensiveStructures ()
	{
		float total = 0f;
		float destroyed = 0f;
		for (int i = 0; i < objects.Count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null && structure.isDefensive) {
				total++;
				if (structure.hitPoints <= 0f)
					destroyed++;
			}
		}
		return total <= 0f ? 0f : destroyed / total;
	}

	/// <summary>
	/// For showdown raids, progress is 0.9 times the defensive ratio, or 1 at full destruction,
	/// mapped between min and max and truncated; for example, min 10, max 30 and a ratio of 0.5
	/// give 19. Otherwise at 0.5 or more destroyed the result scales max: 0.75 with max 20 gives
	/// 10. Below 0.5 it scales min: 0.2 with min -10 gives -6.
	/// </summary>
	public static int CalcChangeGivenMinMaxPoints (int minSkulls, int maxSkulls, float percentageDestroyed, DEGameState attacker, HousedUnits attackersLostUnits, bool isShowdownRaid, float percentageOfDefensiveStructuresDestroyed)
	{
		if (isShowdownRaid) {
			float progress = percentageOfDefensiveStructuresDestroyed * 0.9f;
			if (percentageDestroyed >= 0.9999f)
				progress = 1f;
			return minSkulls + (int)((maxSkulls - minSkulls) * progress);
		}
		percentageDestroyed = DEMath.Clamp01 (percentageDestroyed);
		int change = 0;
		if (percentageDestroyed >= 0.5f)
			change = (int)Math.Round (maxSkulls * (percentageDestroyed - 0.5f) / 0.5f);
		else
			change = (int)Math.Round (minSkulls * (1f - percentageDestroyed / 0.5f));
		// A loss is scaled by the share of firepower lost, but only when the lost units take 5
		// housing space or less and include none of the four listed unit types.
		if (change < 0 && attackersLostUnits != null) {
			int lostHousingSpace = attackersLostUnits.CalcHousingSpace ();
			if (lostHousingSpace <= 5 && attackersLostUnits != null && attackersLostUnits.CountUnitsOfType (new DEObject_Unit_Air_Airplane_Propeller_Toucan ().objectTypeId) == 0 && attackersLostUnits.CountUnitsOfType (new DEObject_Unit_Air_Airplane_Propeller_Chopper ().objectTypeId) == 0 && attackersLostUnits.CountUnitsOfType (new DEObject_Unit_Missile ().objectTypeId) == 0 && attackersLostUnits.CountUnitsOfType (new DEObject_Unit_ClusterBombBeacon ().objectTypeId) == 0)
				change = (int)(change * CalcPercentageOfFirePowerLost (attackersLostUnits, attacker));
		}
		// Keeps a loss from rounding to zero: a result of 0 below half destruction becomes -1 when
		// min is negative.
		if (percentageDestroyed < 0.5f && minSkulls < 0 && change == 0)
			change = -1;
		return change;
	}

	/// <summary>
	/// Lost housing space divided by the attacker's total house capacity, capped at 1; 0 with no
	/// attacker, no losses, or no capacity.
	/// </summary>
	public static float CalcPercentageOfFirePowerLost (HousedUnits lostUnits, DEGameState attacker)
	{
		if (attacker == null || lostUnits == null)
			return 0f;
		int totalSpace = attacker.CalcHousingSpace (true, true);
		int lostSpace = lostUnits.CalcHousingSpace ();
		if (totalSpace <= 0)
			return 0f;
		return DEMath.Clamp01 ((float)lostSpace / (float)totalSpace);
	}

	/// <summary>
	/// The day window starts at the first ad after the previous window ended and lasts 24 hours, so
	/// the count resets on a rolling basis rather than at midnight.
	/// </summary>
	public int VideoAdsLeftToday ()
	{
		DateTime lastSeen = attachedData.GetDate ("lastVideoAdSeen", DateTime.MinValue);
		if (now.Subtract (lastSeen).TotalDays >= 1d)
			return DE.settings.videoAds_PerDay;
		return DE.settings.videoAds_PerDay - attachedData.GetInt ("totalVideoAdsSeenToday", 0);
	}

	/// <summary>
	/// Starts a new window and zeroes the count once 24 hours have passed, then returns the
	/// incremented count.
	/// </summary>
	public int IncrementVideoAdsSeenToday ()
	{
		DateTime lastSeen = attachedData.GetDate ("lastVideoAdSeen", DateTime.MinValue);
		if (now.Subtract (lastSeen).TotalDays >= 1d) {
			attachedData.SetDate ("lastVideoAdSeen", now);
			attachedData.SetInt ("totalVideoAdsSeenToday", 0);
		}
		int seenToday = attachedData.GetInt ("totalVideoAdsSeenToday");
		seenToday++;
		attachedData.SetInt ("totalVideoAdsSeenToday", seenToday);
		return seenToday;
	}

	/// <summary>
	/// The configured icon is priced by its elements that are still locked. Each cost is deducted
	/// in turn, the chosen locked options are then recorded as unlocked, and the descriptor is
	/// stored as the player's icon.
	/// </summary>
	private bool ProcessMessage_SetPlayerIcon (DEObjectData message)
	{
		DEObjectData descData = message.GetData ("iconDescriptor");
		if (descData == null) {
			DEDebug.LogErrorWithStackTrace ("descData is null");
			return false;
		}
		DEIconDescriptor descriptor = DEIconDescriptor.FromData (descData);
		if (descriptor == null) {
			DEDebug.LogErrorWithStackTrace ("descriptor is null");
			return false;
		}
		DEIconEditorNode root = DEIconEditorNode.CreatePlayerIconRoot ();
		root.Configure (descriptor);
		List<DECurrencyAmount> costs = root.GetTotalCostToUnlock (new Func<string, bool> (IsIconElementUnlocked));
		for (int i = 0; i < costs.Count; i++) {
			if (!DeductCurrency (costs [i], "avatar", "avatar"))
				return false;
		}
		List<DEIconEditorNode> lockedOptions = root.ListLockedSelectedOptions (new Func<string, bool> (IsIconElementUnlocked));
		for (int i = 0; lockedOptions != null && i < lockedOptions.Count; i++) {
			SetIconElementUnlocked (lockedOptions [i].path, true);
		}
		playerIcon = descriptor;
		return true;
	}

	/// <summary>
	/// The paid form counts each cloak and goes through the structure's own cloak message; the
	/// remote form calls Cloak directly. Structures already cloaked are skipped.
	/// </summary>
	public bool ProcessMessage_CloakAll (DEObjectData message, bool deductCurrency = true)
	{
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null && structure.isCloakable && !structure.isCloaked) {
				if (deductCurrency) {
					gameStats1.structuresCloaked++;
					structure.ProcessCloakMessage ();
				} else {
					structure.Cloak ();
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Needs ads left today and ads allowed in the shop; the view is counted before the gold is
	/// paid.
	/// </summary>
	private bool ProcessMessage_ClaimVideoAdReward (DEObjectData message)
	{
		if (VideoAdsLeftToday () <= 0 || !DE.settings.videoAds_AllowInShop)
			return false;
		IncrementVideoAdsSeenToday ();
		DepositCurrency (DECurrencyAmount.Create (DECurrencyType.Gold, DE.settings.videoAds_GoldReward, false), "videoAd", "videoAd");
		return true;
	}

	/// <summary>
	/// Covers the currency types numbered from Cash up to 2, under keys such as "Cash_stored" and
	/// "Cash_storage".
	/// </summary>
	public DEObjectData CreateCurrencySummary ()
	{
		DEObjectData summary = new DEObjectData ();
		for (DECurrencyType currencyType = DECurrencyType.Cash; (int)currencyType < 3; currencyType++) {
			int totalStored, totalStorage;
			CalcTotalCurrency (currencyType, out totalStored, out totalStorage);
			summary.SetInt (currencyType.ToString () + "_stored", totalStored);
			summary.SetInt (currencyType.ToString () + "_storage", totalStorage);
		}
		return summary;
	}

	/// <summary>
	/// A trap counts as armed while it has hit points.
	/// </summary>
	private static void GetTrapInfo (DEGameState gameState, out int totalTraps, out int armedTraps)
	{
		totalTraps = 0;
		armedTraps = 0;
		for (int i = 0; i < gameState.ObjectCount (); i++) {
			DEObject_Trap trap = gameState.GetObjectByIndex (i) as DEObject_Trap;
			if (trap != null) {
				totalTraps++;
				if (trap.hitPoints > 0f)
					armedTraps++;
			}
		}
	}

	/// <summary>
	/// Health is 100 minus the destroyed percentage, truncated; for example, 0.7 destroyed shows
	/// 30%.
	/// </summary>
	public string GetLiveTileContent (string languageId, bool includePlayerName)
	{
		string content = includePlayerName ? Priralin.UIColorCoding.StripColorCodes (playerName) + "\n" : string.Empty;
		content += Priralin.UIText.GetInLanguage ("town_health", languageId) + " " + (int)((1f - CalcPercentageOfDestroyedStructures (false)) * 100f) + "%";
		int totalTraps = 0;
		int armedTraps = 0;
		GetTrapInfo (this, out totalTraps, out armedTraps);
		content += "\n" + Priralin.UIText.GetInLanguage ("traps", languageId) + " " + armedTraps + "/" + totalTraps;
		return content;
	}

	private int ComputeDefensePower ()
	{
		int power = 0;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null)
				power += structure.ComputeDefensePower ();
		}
		return power;
	}

	/// <summary>
	/// The unit bonus starts at 1 and adds every research facility's upgrade bonus. The summed raw
	/// power is then mapped piecewise-linearly onto the output scale; for example, raw 50 lies in
	/// 44 to 73 and becomes 250 + 458 × 6 / 29 ≈ 344.8, returned as 344.
	/// </summary>
	private int ComputeAttackPower ()
	{
		float unitBonus = 1f;
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_ResearchFacility facility = GetObjectByIndex (i) as DEObject_ResearchFacility;
			if (facility != null)
				unitBonus += facility.CalcAttackPowerUnitBonusFromUpgrades ();
		}
		float power = 0f;
		for (int count = objects.Count, i = 0; i < count; i++) {
			DEObject_Structure structure = objects [i] as DEObject_Structure;
			if (structure != null)
				power += structure.ComputeAttackPower (unitBonus);
		}
		if (power <= 44f)
			power = ScalePower (power, 0f, 44f, 60f, 250f);
		else if (power <= 73f)
			power = ScalePower (power, 44f, 73f, 250f, 708f);
		else if (power <= 134f)
			power = ScalePower (power, 73f, 134f, 708f, 1334f);
		else if (power <= 193f)
			power = ScalePower (power, 134f, 193f, 1334f, 2106f);
		else if (power <= 238f)
			power = ScalePower (power, 193f, 238f, 2106f, 2948f);
		else if (power <= 278f)
			power = ScalePower (power, 238f, 278f, 2948f, 3841f);
		else if (power <= 321f)
			power = ScalePower (power, 278f, 321f, 3841f, 4910f);
		else if (power <= 377f)
			power = ScalePower (power, 321f, 377f, 4910f, 6037f);
		else if (power <= 415f)
			power = ScalePower (power, 377f, 415f, 6037f, 7120f);
		else if (power <= 461f)
			power = ScalePower (power, 415f, 461f, 7120f, 8231f);
		else if (power <= 500f)
			power = ScalePower (power, 461f, 500f, 8231f, 9172f);
		else if (power <= 555f)
			power = ScalePower (power, 500f, 555f, 9172f, 10347f);
		else
			power = ScalePower (power, 555f, 886f, 10347f, 30000f);
		return (int)power;
	}

	/// <summary>
	/// Plain linear interpolation; an x below rangeStart is only logged, and values past rangeEnd
	/// extrapolate along the same line.
	/// </summary>
	private float ScalePower (float x, float rangeStart, float rangeEnd, float targetRangeStart, float targetRangeEnd)
	{
		if (x < rangeStart)
			DEDebug.LogError ("x must be larger than rangeStart!");
		if (rangeStart >= rangeEnd) {
			DEDebug.LogError ("rangeStart >= rangeEnd");
			return 0f;
		}
		if (targetRangeStart >= targetRangeEnd) {
			DEDebug.LogError ("targetRangeStart >= targetRangeEnd");
			return 0f;
		}
		return targetRangeStart + (targetRangeEnd - targetRangeStart) * (x - rangeStart) / (rangeEnd - rangeStart);
	}

	/// <summary>
	/// Keeps a high-water mark in attachedData: the stored best is returned when higher, otherwise
	/// the current power is stored and returned.
	/// </summary>
	public int CalcBestAttainedAttack ()
	{
		int best = attachedData.GetInt ("bestAttainedAttackPower1", 0);
		int current = ComputeAttackPower ();
		if (best > current)
			return best;
		attachedData.SetInt ("bestAttainedAttackPower1", current);
		return current;
	}

	/// <summary>
	/// Same high-water mark as for attack, using the defense sum and its own key.
	/// </summary>
	public int CalcBestAttainedDefense ()
	{
		int best = attachedData.GetInt ("bestAttainedPower", 0);
		int current = ComputeDefensePower ();
		if (best > current)
			return best;
		attachedData.SetInt ("bestAttainedPower", current);
		return current;
	}

	/// <summary>
	/// The setting decides whether power means attack or defense; updateAll also refreshes the
	/// other mark without returning it.
	/// </summary>
	public int CalcPower (bool updateAll = false)
	{
		if (DE.settings.powerIsAttack) {
			if (updateAll)
				CalcBestAttainedDefense ();
			return CalcBestAttainedAttack ();
		}
		if (updateAll)
			CalcBestAttainedAttack ();
		return CalcBestAttainedDefense ();
	}

	/// <summary>
	/// Scans the unit mirror only.
	/// </summary>
	public int CountUnitsOfType (string objectTypeId)
	{
		int found = 0;
		for (int i = 0; i < UnitCount (); i++) {
			DEObject_Unit unit = GetUnitByIndex (i);
			if (unit != null && unit.objectTypeId == objectTypeId)
				found++;
		}
		return found;
	}

	/// <summary>
	/// Counts destroyed structures other than walls, removables, roads and traps, at most once per
	/// update cycle. Once the cached count has reached N it is returned without recounting; for
	/// example, with N = 3 and a cached 3, no scan happens.
	/// </summary>
	public int CountDestroyedBuildingsFrameCached (int N)
	{
		if (CountDestroyedBuildingsFrameCached_lastComputedCycle == updateCount || CountDestroyedBuildingsFrameCached_lastCount >= N)
			return CountDestroyedBuildingsFrameCached_lastCount;
		int destroyed = 0;
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_Structure structure = GetObjectByIndex (i) as DEObject_Structure;
			if (structure != null && structure.hitPoints <= 0f && !(structure is DEObject_Wall) && !(structure is DEObject_Removable) && !(structure is DEObject_Road) && !(structure is DEObject_Trap))
				destroyed++;
		}
		CountDestroyedBuildingsFrameCached_lastComputedCycle = updateCount;
		CountDestroyedBuildingsFrameCached_lastCount = destroyed;
		return destroyed;
	}

	/// <summary>
	/// Lists up to 180 objects from the end of the list, skipping roads, walls and removables, each
	/// as id, the first three characters of its type id, hit points and position with brackets and
	/// spaces removed.
	/// </summary>
	public string FrameSummary ()
	{
		StringBuilder summary = new StringBuilder ();
		summary.Append ("Cycle=" + updateCount + "\n");
		for (int i = objects.Count - 1, listed = 0; i >= 0 && listed < 180; i--) {
			DEObject obj = objects [i] as DEObject;
			if (obj == null || obj is DEObject_Road || obj is DEObject_Wall || obj is DEObject_Removable)
				continue;
			summary.Append (obj.id + " " + obj.objectTypeId.Substring (0, 3) + " " + obj.hitPoints + " " + obj.position2D.ToString ().Replace ("(", string.Empty).Replace (")", string.Empty).Replace (" ", string.Empty) + "\n");
			listed++;
		}
		return summary.ToString ();
	}

	/// <summary>
	/// Deposits whatever currency the message names; storage overflow is not reported.
	/// </summary>
	public bool ProcessMessage_CollectReferralReward (DEObjectData message)
	{
		DECurrencyAmount reward = DEObjectDataExtensions.GetCurrency (message, "currency");
		DepositCurrency (reward, "referral reward", "referral reward");
		AudioManager.Play ("give_prize_1");
		return true;
	}

	/// <summary>
	/// Electric towers and traps are exempt; any other defensive structure off the network makes
	/// this false.
	/// </summary>
	public bool AreAllDefensiveStructuresConnected ()
	{
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_Structure structure = GetObjectByIndex (i) as DEObject_Structure;
			if (structure != null && structure.isDefensive && !structure.IsConnectedToNetwork () && !(structure is DEObject_ElectricTower) && !(structure is DEObject_Trap))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Each structure refreshes its own tiles; the grid is not cleared first.
	/// </summary>
	public void ForceUpdateNavigationGrid ()
	{
		for (int i = 0; i < ObjectCount (); i++) {
			DEObject_Structure structure = GetObjectByIndex (i) as DEObject_Structure;
			if (structure != null)
				structure.ForceUpdateNavigationGrid ();
		}
	}
}
