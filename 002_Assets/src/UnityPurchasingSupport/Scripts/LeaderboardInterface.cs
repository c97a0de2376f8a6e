using UnityEngine;

using com.amazon.device.iap.cpt;

/**
 * This interface defines methods for processing pending plugin messages
 */
public interface MessagingPlugin
{

    // To check if any pending message is pending to be processed
    bool HasPendingMessages();

    /// <summary>
    /// This interface fixes no call order with HasPendingMessages or the getters; implementations
    /// decide it.
    /// </summary>
    bool NextMessage();

    // Get the type of received message
    string GetPendingMethod();

    // Get the pending message itself
    string GetPendingMessage();
}
