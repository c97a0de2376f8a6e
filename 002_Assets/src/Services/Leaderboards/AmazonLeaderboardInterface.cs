/*
 * Names four leaderboard scopes: global all-time, week, day, and friends.
 */
using UnityEngine;

public enum LeaderboardScope
{
    GlobalAllTime,
    GlobalWeek,
    GlobalDay,
    FriendsAllTime
};
