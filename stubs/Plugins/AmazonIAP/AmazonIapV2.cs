// Stands in for the Amazon In-App Purchasing v2 Unity plugin (com.amazon.device.iap.cpt): the types
// InAppPurchaseManager_Amazon uses. The plugin's delegates and IDelegator are declared by the game itself
// (002_Assets/src/Scripts/CPT/IDelegator.cs), so the listeners here take plain Actions, which the game's method
// groups convert to. No Amazon account or store is reached. Every request is answered a frame later, through a
// scene object, as the plugin's answers come through the player loop; every answer is unpaid: no user, no
// products, purchases FAILED, no receipts.
using System;
using System.Collections.Generic;

namespace com.amazon.device.iap.cpt
{
    public class AmazonException : Exception
    {
        public AmazonException(string message) : base(message) { }
    }

    public class RequestOutput
    {
        public string RequestId;
    }

    public class SkuInput
    {
        public string Sku;
    }

    public class SkusInput
    {
        public List<string> Skus;
    }

    public class ResetInput
    {
        public bool Reset;
    }

    public class NotifyFulfillmentInput
    {
        public string ReceiptId;
        public string FulfillmentResult;
    }

    public class AmazonUserData
    {
        public string UserId;
        public string Marketplace;
    }

    public class ProductData
    {
        public string Sku;
        public string Price;
    }

    public class PurchaseReceipt
    {
        public string ReceiptId;
        public long CancelDate;
        public long PurchaseDate;
        public string Sku;
    }

    public class GetUserDataResponse
    {
        public string RequestId;
        public AmazonUserData AmazonUserData;
        public string Status;
    }

    public class GetProductDataResponse
    {
        public string RequestId;
        public Dictionary<string, ProductData> ProductDataMap;
        public List<string> UnavailableSkus;
        public string Status;
    }

    public class PurchaseResponse
    {
        public string RequestId;
        public AmazonUserData AmazonUserData;
        public PurchaseReceipt PurchaseReceipt;
        public string Status;
    }

    public class GetPurchaseUpdatesResponse
    {
        public string RequestId;
        public AmazonUserData AmazonUserData;
        public List<PurchaseReceipt> Receipts;
        public string Status;
        public bool HasMore;
    }

    public interface IAmazonIapV2
    {
        RequestOutput GetUserData();
        RequestOutput GetProductData(SkusInput skusInput);
        RequestOutput Purchase(SkuInput skuInput);
        RequestOutput GetPurchaseUpdates(ResetInput resetInput);
        void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput);
        void AddGetUserDataResponseListener(Action<GetUserDataResponse> responseDelegate);
        void AddGetProductDataResponseListener(Action<GetProductDataResponse> responseDelegate);
        void AddPurchaseResponseListener(Action<PurchaseResponse> responseDelegate);
        void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> responseDelegate);
    }

    public class AmazonIapV2Impl : IAmazonIapV2
    {
        static AmazonIapV2Impl instance;
        public static IAmazonIapV2 Instance
        {
            get
            {
                if (instance == null)
                    instance = new AmazonIapV2Impl();
                return instance;
            }
        }

        event Action<GetUserDataResponse> userDataListeners;
        event Action<GetProductDataResponse> productDataListeners;
        event Action<PurchaseResponse> purchaseListeners;
        event Action<GetPurchaseUpdatesResponse> purchaseUpdatesListeners;

        // answers wait here until the next frame, as the plugin's answers come back through the player loop
        static readonly Queue<Action> pendingAnswers = new Queue<Action>();

        public static void DeliverPendingAnswers()
        {
            for (int n = pendingAnswers.Count; n > 0; n--)
                pendingAnswers.Dequeue()();
        }

        RequestOutput Answer(Action<string> answer)
        {
            RequestOutput output = new RequestOutput { RequestId = Guid.NewGuid().ToString() };
            pendingAnswers.Enqueue(() => answer(output.RequestId));
            AnswerPump.Ensure();
            return output;
        }

        public RequestOutput GetUserData()
        {
            return Answer(id => { if (userDataListeners != null) userDataListeners(new GetUserDataResponse { RequestId = id, AmazonUserData = new AmazonUserData(), Status = "FAILED" }); });
        }

        public RequestOutput GetProductData(SkusInput skusInput)
        {
            return Answer(id => { if (productDataListeners != null) productDataListeners(new GetProductDataResponse { RequestId = id, ProductDataMap = new Dictionary<string, ProductData>(), UnavailableSkus = new List<string>(skusInput.Skus), Status = "FAILED" }); });
        }

        /// <summary>
        /// The requested SKU is ignored in this stub, and no purchase screen opens; Amazon's plugin
        /// starts the purchase of that SKU on the device. Here every call gets the same FAILED
        /// answer with no receipt a frame later.
        /// </summary>
        public RequestOutput Purchase(SkuInput skuInput)
        {
            return Answer(id => { if (purchaseListeners != null) purchaseListeners(new PurchaseResponse { RequestId = id, AmazonUserData = new AmazonUserData(), Status = "FAILED" }); });
        }

        /// <summary>
        /// The Reset flag is ignored in this stub. In Amazon's plugin, true asks for the whole
        /// purchase history and false asks only for changes since the last call. Here both get an
        /// empty receipt list, FAILED status and HasMore false.
        /// </summary>
        public RequestOutput GetPurchaseUpdates(ResetInput resetInput)
        {
            return Answer(id => { if (purchaseUpdatesListeners != null) purchaseUpdatesListeners(new GetPurchaseUpdatesResponse { RequestId = id, AmazonUserData = new AmazonUserData(), Receipts = new List<PurchaseReceipt>(), Status = "FAILED" }); });
        }

        public void NotifyFulfillment(NotifyFulfillmentInput notifyFulfillmentInput)
        {
            // no receipt is ever handed out, so there is nothing to mark fulfilled
        }

        public void AddGetUserDataResponseListener(Action<GetUserDataResponse> responseDelegate) { userDataListeners += responseDelegate; }
        public void AddGetProductDataResponseListener(Action<GetProductDataResponse> responseDelegate) { productDataListeners += responseDelegate; }
        public void AddPurchaseResponseListener(Action<PurchaseResponse> responseDelegate) { purchaseListeners += responseDelegate; }
        public void AddGetPurchaseUpdatesResponseListener(Action<GetPurchaseUpdatesResponse> responseDelegate) { purchaseUpdatesListeners += responseDelegate; }
    }

    // the scene object through which answers come back, once a frame
    class AnswerPump : UnityEngine.MonoBehaviour
    {
        static AnswerPump pump;

        public static void Ensure()
        {
            if (pump != null)
                return;
            UnityEngine.GameObject go = new UnityEngine.GameObject("AmazonIapV2Impl");
            UnityEngine.Object.DontDestroyOnLoad(go);
            pump = go.AddComponent<AnswerPump>();
        }

        void Update()
        {
            AmazonIapV2Impl.DeliverPendingAnswers();
        }
    }
}
