/*
 * Sets up Unity IAP with a single non-consumable product and handles its store callbacks. Start
 * initializes purchasing once, OnInitialized stores the controller, BuyNoAds starts a purchase
 * through it, and ProcessPurchase records a successful no-ads purchase in PlayerPrefs, where
 * GameManager checks for it before showing ads.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener {

    /// <summary>
    /// Static, so the store controller outlives scene changes, and later instances of this
    /// component reuse it instead of initializing again.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    public static string product_noAds = "noads";

    void Start() {
        // Skips initialization if an earlier instance already stored a controller.
        if (m_StoreController == null) InitializePurchasing();
    }

    public void InitializePurchasing() {
        if (IsInitialized()) return;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(product_noAds, ProductType.NonConsumable);

        // Initialization finishes asynchronously; purchases fail with a log message until
        // OnInitialized has run.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized() {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void BuyNoAds() {
        BuyProductID(product_noAds);
    }

    void BuyProductID(string productId) {
        if(IsInitialized()) {
            Product product = m_StoreController.products.WithID(productId);

            // The product must exist in the catalog and be available in the store; otherwise only
            // a log line is written.
            if (product != null && product.availableToPurchase) {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            } else {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        } else {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {

        // Product ids are compared with exact, case-sensitive ordinal matching.
        if (string.Equals(args.purchasedProduct.definition.id, product_noAds, System.StringComparison.Ordinal)) {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // Only the key's presence matters to GameManager, so the stored value 1 is just a
            // marker.
            PlayerPrefs.SetInt("NoAds", 1);
        } else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Complete is returned for recognized and unrecognized products alike, so the store treats
        // every delivered purchase as finished.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }

}
