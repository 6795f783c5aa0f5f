using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;

public class IAPManager : MonoBehaviour, IStoreListener
{
    private static IAPManager instance;
    public static string kProductID_EquipTired = "equip_tired";
    public static string kProductID_EquipSpd = "equip_spd";
    public static string kProductID_EquipWind = "equip_mantle_wind";
    public static string kProductID_EquipThnder = "equip_mantle_thunder";
    public static string kProductID_EquipIce = "equip_mantle_ice";
    public static string kProductID_EquipHoly = "equip_mantle_holy";
    public static string kProductID_EquipFire = "equip_mantle_fire";
    public static string kProductID_EquipDark = "equip_mantle_dark";
    public static string kProductID_EquipMag = "equip_mag";
    public static string kProductID_EquipGood = "equip_good_wing";
    public static string kProductID_EquipFairy = "equip_fairy_wing";
    public static string kProductID_EquipExp = "equip_exp";
    public static string kProductID_EquipEco = "equip_eco_mp";
    public static string kProductID_EquipDrop = "equip_drop";
    public static string kProductID_EquipDemon = "equip_demon_wing";
    public static string kProductID_EquipDef = "equip_def";
    public static string kProductID_EquipAtk = "equip_atk";

    public static IAPManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = (IAPManager)FindObjectOfType(typeof(IAPManager));

                if (null == instance)
                {
                    Debug.Log(" IAPManager Instance Error ");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("IAPManager");

        if (1 < objs.Length)
        {
            Destroy(this.gameObject);
        }

        else
        {
            DontDestroyOnLoad(this.gameObject);
        }
    }


    void Start()
    {
        resultIAPAction = null;
        failedIAPAction = null;
        if (m_StoreController == null)
        {
            InitializePurchasing();
        }
    }

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    public UnityAction<bool> resultInitAction;
    public UnityAction<Product> resultIAPAction;
    public UnityAction<PurchaseFailureReason> failedIAPAction;
    public void InitializePurchasing(UnityAction<bool> resultInitAction = null)
    {
        if (IsInitialized())
        {
            return;
        }

        this.resultInitAction = resultInitAction;
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        builder.AddProduct(kProductID_EquipTired, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipSpd, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipWind, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipThnder, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipIce, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipHoly, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipFire, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipDark, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipMag, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipGood, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipFairy, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipExp, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipEco, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipDrop, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipDemon, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipDef, ProductType.Consumable);
        builder.AddProduct(kProductID_EquipAtk, ProductType.Consumable);

        UnityPurchasing.Initialize(this, builder);

    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    public void purchase(string productId, UnityAction<Product> resultIAPAction, UnityAction<PurchaseFailureReason> failedIAPAction)
    {
        this.resultIAPAction = resultIAPAction;
        this.failedIAPAction = failedIAPAction;

        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }

    public void RestorePurchases(Action<bool> callback)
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
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases.
            apple.RestoreTransactions(callback);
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

        if (resultInitAction != null)
        {
            resultInitAction(true);
        }

    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        if (resultInitAction != null)
        {
            resultInitAction(false);
        }
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        var validPurchase = true; // Presume valid for platforms with no R.V.                                                                                                         

#if (UNITY_ANDROID || UNITY_IOS || UNITY_STANDALONE_OSX) && !UNITY_EDITOR

        // Prepare the validator with the secrets we prepared in the Editor
        // obfuscation window.
        var validator = new CrossPlatformValidator(
            GooglePlayTangle.Data(), AppleTangle.Data(),
            Application.bundleIdentifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, result is always empty.
            var result = validator.Validate(args.purchasedProduct.receipt);

            // For informational purposes, we list the receipt(s)
            Debug.Log("Receipt is valid. Contents:");
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

#endif

        if (validPurchase)
        {
            List<ItemTable> iabList = ItemTable.getIABShopItemList();
            foreach (ItemTable item in iabList)
            {
                if (string.Equals(item.productId, args.purchasedProduct.definition.storeSpecificId))
                {
                    ItemModel hasItem = GameManager.Instance.loadItem(item.id);
                    if (hasItem == null || hasItem.haveCount == 0)
                    {
                        GameManager.Instance.addItem(item.id, 1);
                    }
                }
            }

            if (resultIAPAction != null)
            {
                resultIAPAction(args.purchasedProduct);
                resultIAPAction = null;
                failedIAPAction = null;
            }
            return PurchaseProcessingResult.Complete;
        }
        return PurchaseProcessingResult.Pending;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        if (failedIAPAction != null)
        {
            failedIAPAction(failureReason);
        }
        resultIAPAction = null;
        failedIAPAction = null;
    }

    /// <param name="productId">Product identifier</param>
    public bool IsProductPurchased(string productId)
    {
        var p = m_StoreController.products.WithStoreSpecificID(productId);
        return p.hasReceipt;
    }

    public Product product(string productId)
    {
        return m_StoreController.products.WithStoreSpecificID(productId);
    }
}
