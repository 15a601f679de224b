// Stand-in for the Unity engine maker's store package (Unity IAP), a billing stand-in that is never paid: it initialises with the products the game registers and reports them back; every purchase ends in the game's failure path (PaymentDeclined) unless a test's own call sets StandardPurchasingModule.StandIn.PayNextPurchase, which pays that one purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }

    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IGooglePlayStoreExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_Instance;
        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() { return s_Instance ?? (s_Instance = new StandardPurchasingModule()); }

        /// <summary>The stand-in's own switch, set by test code only (the game never touches it).</summary>
        public static class StandIn
        {
            /// <summary>When true, the next purchase is paid (delivered to ProcessPurchase with a receipt); the switch then turns itself off.</summary>
            public static bool PayNextPurchase;
        }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        internal List<ProductDefinition> products { get { return m_Products; } }

        /// <summary>Registers a product once; its store-specific id is the id.</summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!m_Products.Exists(p => p.id == id)) m_Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Reports the registered products to the listener through OnInitialized on the next frame (OnInitializeFailed when there are none).</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null) throw new ArgumentNullException(nameof(listener));
            var controller = new StandIns.StoreController(listener, builder.products);
            StandIns.Later(() =>
            {
                if (builder.products.Count == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(controller, controller);
            });
        }
    }
}
