// Stand-in for the Unity engine maker's store package (Unity IAP): the store controller and extensions behind UnityPurchasing; never paid unless a test sets StandardPurchasingModule.StandIn.PayNextPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.Purchasing
{
    internal static class StandIns
    {
        /// <summary>Runs store callbacks on the frame after they were queued, as a real store answers asynchronously.</summary>
        sealed class CallbackRunner : MonoBehaviour
        {
            internal readonly Queue<Action> pending = new Queue<Action>();
            void Update()
            {
                int n = pending.Count;
                // Only callbacks queued before this Update run now; any they queue wait for the
                // next frame.
                for (int i = 0; i < n && pending.Count > 0; i++) pending.Dequeue()();
            }
        }

        static CallbackRunner s_Runner;

        internal static void Later(Action action)
        {
            if (s_Runner == null)
            {
                var go = new GameObject("[Store stand-in]");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                s_Runner = go.AddComponent<CallbackRunner>();
            }
            s_Runner.pending.Enqueue(action);
        }

        internal sealed class StoreController : IStoreController, IExtensionProvider, IAppleExtensions, IGooglePlayStoreExtensions
        {
            readonly IStoreListener m_Listener;
            readonly ProductCollection m_Products;
            Product m_Pending;
            static int s_Transactions;

            internal StoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
            {
                m_Listener = listener;
                m_Products = new ProductCollection(definitions.Select(MakeProduct));
            }

            /// <summary>Metadata from the product id alone: no price is known here.</summary>
            static Product MakeProduct(ProductDefinition d)
            {
                return new Product(d, new ProductMetadata("\u2014", d.id, string.Empty, "XXX", 0m));
            }

            public ProductCollection products { get { return m_Products; } }

            /// <summary>Declines the payment on the next frame, unless the test switch pays this one purchase.</summary>
            public void InitiatePurchase(Product product)
            {
                if (product == null) { Debug.LogWarning("Trying to purchase null Product"); return; }
                if (m_Pending != null) { Later(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending)); return; }
                if (!product.availableToPurchase || m_Products.WithID(product.definition.id) == null)
                {
                    Later(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                // The switch is read and cleared when the purchase starts, not when its callback
                // runs, so one setting pays only this purchase.
                bool pay = StandardPurchasingModule.StandIn.PayNextPurchase;
                StandardPurchasingModule.StandIn.PayNextPurchase = false;
                m_Pending = product;
                Later(() =>
                {
                    if (!pay)
                    {
                        m_Pending = null;
                        m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    // Ids come from a counter shared by every controller of this stub, not from a
                    // store.
                    product.transactionID = "STANDIN." + (++s_Transactions).ToString(CultureInfo.InvariantCulture);
                    product.receipt = Receipt(product);
                    if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete) m_Pending = null;
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                if (product != null && m_Pending != null && m_Pending.definition.Equals(product.definition)) m_Pending = null;
            }

            /// <summary>A receipt in the store package's wrapper form; its signature is empty, so no validation accepts it.</summary>
            string Receipt(Product product)
            {
                string json = "{\"orderId\":" + Q(product.transactionID) + ",\"productId\":" + Q(product.definition.storeSpecificId)
                    + ",\"purchaseState\":0,\"purchaseToken\":" + Q(product.transactionID) + "}";
                string payload = "{\"json\":" + Q(json) + ",\"signature\":\"\"}";
                // The Store field is always GooglePlay here, whatever the platform, whereas a real
                // receipt names the store it came from.
                return "{\"Store\":" + Q("GooglePlay") + ",\"TransactionID\":" + Q(product.transactionID) + ",\"Payload\":" + Q(payload) + "}";
            }

            static string Q(string s)
            {
                var sb = new StringBuilder();
                JsonUtility.WriteString(sb, s ?? string.Empty);
                return sb.ToString();
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                if (this is T) return (T)(object)this;
                throw new ArgumentException("No extension of type " + typeof(T).Name + " in the store stand-in");
            }

            // Nothing was ever bought from this store, so a restore finds nothing and succeeds.
            public void RestoreTransactions(Action<bool> callback) { Later(() => { if (callback != null) callback(true); }); }
        }
    }
}
