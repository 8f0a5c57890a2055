/*
 * Contract for a store backend: query, buy and restore items.
 */
using UnityEngine;

public interface IBillingPlatform {
    void getItemDetail(string itemID);
    void purchaseItem(string itemID);
    void restoreItems();
}
