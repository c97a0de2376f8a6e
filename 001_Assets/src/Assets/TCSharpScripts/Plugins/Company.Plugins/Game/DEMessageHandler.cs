/// <summary>
/// Handles one type of message that DEMessageClient receives from request_messages.
/// </summary>
public interface DEMessageHandler
{
    string messageType { get; }

    bool HandleMessage(DEObjectData data);
}
