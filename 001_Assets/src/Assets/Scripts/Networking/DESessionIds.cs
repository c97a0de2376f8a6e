/// <summary>
/// Keys under which ClientSession sends its session id and its new-session request.
/// </summary>
public static class DESessionIds
{
    public const string sessionIdIdentifier = "____SID";
    public const string newSessionIdentifier = "____NEW-SESSION";
}
