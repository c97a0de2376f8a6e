using System;
using System.Text;
using PlayerStoreStandIn;

// Checks an in-app purchase message (inAppPurchase) before its gold is delivered: the store the purchase came from
// must confirm it as paid for that product. Google Play purchases carry Google's signature over the purchase data,
// checked with the game's licence key; Unity player purchases are confirmed by the player's store. Amazon receipts
// need Amazon's receipt verification service and Cafe Bazaar sends none, so neither is confirmed here.
public class InAppPurchaseValidator : InAppPurchaseValidatorBase
{
	public static bool Validate(DEObjectData iapMessage, int gameStateId, out bool passButDontGiveGold)
	{
		passButDontGiveGold = false;

		string store = iapMessage.GetString("store");
		string productId = iapMessage.GetString("productId");
		bool paid = false;

		if (store == "GooglePlay") {
			paid = IsGooglePlayPurchaseSigned(iapMessage.GetString("purchaseData"), iapMessage.GetString("signature"), productId);
		} else if (store == "UnityPlayer") {
			byte[] receiptData = iapMessage.GetBytes("encodedReceiptData");
			paid = receiptData != null && PlayerStore.IsReceiptPaid(Encoding.Unicode.GetString(receiptData), productId);
		}

		if (!paid) {
			DEDebug.LogError("In-app purchase not confirmed by store '" + store + "' for product " + productId + ". gameStateId=" + gameStateId);
		}
		return paid;
	}

	static bool IsGooglePlayPurchaseSigned(string purchaseData, string signature, string productId)
	{
		if (string.IsNullOrEmpty(purchaseData) || string.IsNullOrEmpty(signature) || productId == null || !purchaseData.Contains("\"" + productId + "\"")) {
			return false;
		}

		for (int i = 0; i < DEInAppPurchases.googlePlayKeys.Length; i++) {
			if (string.IsNullOrEmpty(DEInAppPurchases.googlePlayKeys[i])) {
				continue;
			}
			try {
				using (System.Security.Cryptography.RSA rsa = System.Security.Cryptography.RSA.Create()) {
					int bytesRead;
					rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(DEInAppPurchases.googlePlayKeys[i]), out bytesRead);
					if (rsa.VerifyData(Encoding.UTF8.GetBytes(purchaseData), Convert.FromBase64String(signature), System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1)) {
						return true;
					}
				}
			} catch (FormatException) {
				// a key or signature that is not base64 confirms nothing
			} catch (System.Security.Cryptography.CryptographicException) {
				// nor does one that is not a key
			}
		}
		return false;
	}
}
