// The shop's in-app purchase component: it asks Unity IAP for the products and starts a purchase for ShopModal.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class IapPurchase : MonoBehaviour, IStoreListener
{
    private IStoreController controller;
    private UnityAction<Dictionary<string, Product>> initializedAction;

    /// <summary>
    /// Asks the store for the products and hands back the purchasable ones keyed by identifier.
    /// </summary>
    public void InitializeIAP(List<string> productIds, UnityAction<Dictionary<string, Product>> initializedAction)
    {
        this.initializedAction = initializedAction;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (string id in productIds)
        {
            builder.AddProduct(id, ProductType.Consumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller)
    {
        this.controller = controller;
        Dictionary<string, Product> products = new Dictionary<string, Product>();
        foreach (Product product in controller.products.all)
        {
            if (product.availableToPurchase)
            {
                products[product.definition.id] = product;
            }
        }
        initializedAction(products);
    }

    public void PurchaseButtonClick(string productId)
    {
        controller.InitiatePurchase(productId);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.Log("Purchase complete: " + e.purchasedProduct.definition.id);
        EndPurchase();
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        Debug.Log("Purchase failed: " + (product != null ? product.definition.id : "") + " " + reason);
        EndPurchase();
    }

    /// <summary>
    /// ShopModal shows its Blocker for the purchase; the store's answer takes it down again.
    /// </summary>
    private void EndPurchase()
    {
        transform.Find("Blocker").gameObject.SetActive(false);
    }
}
