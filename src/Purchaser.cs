using System.Collections.Generic;
using System.Runtime.InteropServices;
using launchpadunity.Assets.Scripts.Model;
using launchpadunity.Assets.Scripts.ResManager;
using UnityEngine;
using UnityEngine.Purchasing;
using FlurrySDK;
using UnityEngine.UI;


//
// To use the Unity IAP Extension:
//
// 1. Unity IAP must be installed via the Services tab. Click on Services, find In-App Purchasing in the list
//    and enable it. If IAP was already enabled, then click on the arrow to open the panel.
//
// 2. Make sure that the Unity IAP version is 1.3.7 or higher (this script uses functionality implemented in 1.3.7).
//    Open the Unity Package Manager (menu: Window > Package Manager) and wait for the package list to load. In the 
//    top-right corner of the Package Manager panel you can see version number for the currently installed Unity IAP package.
//    If there is a more recent version of IAP available, you can update IAP by clicking Update in the Package Manager panel.
//
// 3. In the Unity IAP Services panel (menu: Services > In-App Purchasing) get the IAPDemo catalog.
//
// 4. When you we ready to submit your build to a store, make sure to turn on the "Validate Receipt" switch
//    in the Services panel. This causes the client-side receipt validation code to be generated into your project and
//    will block fraudulent transactions.
//

/// <summary>
/// Deal with IAP
/// </summary>
/// <remarks>
/// capable of:
/// 1) Getting a list of products from the store
/// 2) Buying a product
/// 3) Restoring transactions
/// 4) Identifying transaction state
/// Requirements:
///
/// Editor:
/// The Unity project must be linked to a Unity Services project with IAP enabled.
/// In the editor, you will get failures, "Use Fake Store" allows editor simulation.
///
/// iOS:
/// iAP must be enabled on the app ID associated with your XCode project.
/// Products must be configured appropriately in the iTunes Connect store.
/// Test products may be consumable, non-consumable or an auto-renewing subscription.
/// Test products must be linked to the App ID in the iTunes connect store.
///
/// Android/Google Play:
/// Products must be created in the Google Play store. 
/// Product status must be set to "Published", even for test products. 
/// You can use a test license, or credit card, see Google docs.
///
/// </remarks>
public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// These are static so the store connection outlives this component, and Start skips
    /// initialization once they are set.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public GameObject PresetManagerControllerGO;
    private PresetManagerController presetManagerController;

    /// <summary>
    /// Purchase ids of every preset seen so far. Each id is also the PlayerPrefs key read as a
    /// purchase flag by IsFirstPurchase and RemoveAds.
    /// </summary>
    public static List<string> kProducts = new List<string>();



    /// <summary>
    /// Registers new purchase ids with the store, then refreshes prices. An id enters kProducts
    /// even when the store is not initialized, and later calls then skip it.
    /// </summary>
    public void OnPresetListChanged(List<Preset> presets)
    {
        HashSet<ProductDefinition> definitionList= new HashSet<ProductDefinition>();
        foreach (Preset preset in presets)
        {
            if (!string.IsNullOrEmpty(preset.PurchaseId))
            {
                if (!kProducts.Contains(preset.PurchaseId))
                {
                    kProducts.Add(preset.PurchaseId);
                    var product = new ProductDefinition(preset.PurchaseId, ProductType.NonConsumable);
                    definitionList.Add(product);
                }
            }
        }

        // Nothing is fetched when every id is already known or the store is not ready.
        if (definitionList.Count > 0 && IsInitialized())
        {
            m_StoreController.FetchAdditionalProducts(definitionList, () =>
            {
                Dictionary<int, string> prices = new Dictionary<int, string>();
                // Retrieve the additional product
                foreach (Preset preset in presets)
                {
                    if (!string.IsNullOrEmpty(preset.PurchaseId))
                    {
                        // Reads prices for every preset with a purchase id, not only the newly
                        // fetched ones. A trailing ",00" is dropped, e.g. "2,00" becomes "2" while
                        // "2,99" stays.
                        string price = m_StoreController.products.WithID(preset.PurchaseId).metadata.localizedPriceString;
                        price = price.Replace(",00", string.Empty);
                        // Dictionary.Add throws if two presets share an Id.
                        prices.Add(preset.Id, price);

                        // Cached per preset under "price_" plus the preset Id.
                        PlayerPrefs.SetString("price_" + preset.Id, price);
                    }                    
                }

                PlayerPrefs.Save();
                presetManagerController.RefreshPrices(prices);
            },
            (InitializationFailureReason InitializationFailureReason) =>
            {
            });
        }

        // Runs on every list change, whether or not a fetch happened.
        RemoveAds();
        IsFirstPurchase();
    }

    void Start()
    {
        presetManagerController = PresetManagerControllerGO.GetComponent<PresetManagerController>();
        // A Purchaser in a later scene reuses the static connection instead of initializing again.
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Initialization is asynchronous. Until OnInitialized runs, IsInitialized stays false, and
    /// both OnPresetListChanged and BuyProductID skip store work. Only "preset_test" is registered
    /// here; preset ids are added later through FetchAdditionalProducts.
    /// </summary>
    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized()) {
            return; 
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        // with its store-specific identifiers.
        builder.AddProduct("preset_test", ProductType.NonConsumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Call only after OnInitialized, because m_StoreController is read without a check.
    /// </summary>
    public void PrintDebugInfo() {
        foreach (var item in m_StoreController.products.all)
        {
            Debug.Log("product: "+item.definition.id);
        }
    
    }


    public void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id)); // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);

            }
            else
            {
                // The product is unknown to this store or not purchasable. This is only logged and
                // reported to Flurry.
                Flurry.LogEvent("preset manager. purchase error");
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            Flurry.LogEvent("preset manager. purchaser is not initialized");
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initialization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform ==  RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        else
        {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        List<Preset> backup = ResourceManager.LoadPresetListBackup();
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        
        // A product has been purchased by this user.
        string productId = args.purchasedProduct.definition.id;

        // Only ids registered through OnPresetListChanged count. Any other product is logged and
        // still completed below.
        if (kProducts.Contains(productId))
        {
            Debug.Log("purchased: " + productId);
            Flurry.LogEvent("preset manager. purchased");
            RemoveAds();

            // Runs after RemoveAds and before OnPurchaseSucceed, and reads the per-id PlayerPrefs
            // flags as they stand at this point.
            if (IsFirstPurchase())
            {
                Dictionary<string, string> eventParams = new Dictionary<string, string>();
                // Lifetime play time and launch count from FlurryServiceScript, sent as strings.
                eventParams.Add("time s", FlurryServiceScript.sessionLenSeconds.ToString());
                eventParams.Add("session", FlurryServiceScript.sessionNumber.ToString());

                Flurry.LogEvent("first purchase info", eventParams);
            }

            presetManagerController.OnPurchaseSucceed(productId);
            Debug.Log("OnPurchaseSucceed!!");

        }
        else
        {
            // Or ... an unknown product has been purchased by this user. Fill in additional products here....
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, and when that save is delayed.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// True when no known purchase id has a nonzero PlayerPrefs int. Flags 0 and 1 OR to 1, so the
    /// result is false. An empty kProducts gives true.
    /// </summary>
    public bool IsFirstPurchase() {
        int result = 0;

        foreach (var id in kProducts)
        {            
            result |= PlayerPrefs.GetInt(id, 0);
        }

        return result == 0;
    }

    /// <summary>
    /// Uses the same OR as IsFirstPurchase, and hides ads if any known id is flagged. With an empty
    /// kProducts nothing happens.
    /// </summary>
    public void RemoveAds()
    {
        int result = 0;

        foreach (var id in kProducts)
        {
            result |= PlayerPrefs.GetInt(id, 0);  
        }

        if (result != 0)
        {
            presetManagerController.viewController.RemoveAds();
        }
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
        // OnPurchaseSucceed receives the general id, not the storeSpecificId logged above.
        string productId = product.definition.id;
        

        // A duplicate transaction is treated as already owned: ads are removed and the preset is
        // unlocked as on success. Other failure reasons are only logged.
        if (failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            Flurry.LogEvent("preset manager. purchase restored");
            presetManagerController.viewController.RemoveAds();
            presetManagerController.OnPurchaseSucceed(productId);
        }
    }
}
