/*
 * Builds a bounded payment identifier from a user id and a receipt id.
 */
using UnityEngine;
using System.Security.Cryptography;

public class InAppPurchaseValidatorBase {
	public static string CreateAmazonOrderId( string amazonUserId, string receiptId ) {
		// Returns null if either id is null or shorter than 3 characters.
		if( receiptId == null || receiptId.Length < 3 || amazonUserId == null || amazonUserId.Length < 3) {
			DEDebug.LogErrorWithStackTrace( "Invalid receiptId: " + receiptId + " or amazonUserId=" + amazonUserId );
			return null;
		}
		if( amazonUserId.Length > 20 ) {
			// Example: a 25-character user id keeps its first 20 characters, which come after
			// "AMZ_" and before the "_" and the receipt id.
			amazonUserId = amazonUserId.Substring( 0, 20 );
		}		
		string paymentIdentifier = "AMZ_" + amazonUserId + "_" + receiptId;
		if( paymentIdentifier.Length > 195 ) { // max length of a payment identifier is 199, 195 for safety
			paymentIdentifier = paymentIdentifier.Substring( 0, 195 );
		}
		return paymentIdentifier;
	}
}
