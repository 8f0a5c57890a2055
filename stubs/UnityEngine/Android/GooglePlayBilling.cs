// Stand-in for com.renranix.common.GooglePlayBilling: prices from billing-prices.json; a purchase is unpaid (cancelled) unless a test sets TestPaid.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.common.GooglePlayBilling")]
    public class GooglePlayBilling
    {
        private const int Purchased = 0;
        private const int UserCancelled = 1;
        private const int AlreadyOwned = 7;

        // Set only by code among the tests: purchases are then paid.
        public static bool TestPaid;

        private static GooglePlayBilling instance;
        private Dictionary<string, string> prices;
        private readonly HashSet<string> consumable = new HashSet<string>();
        private readonly List<string> owned = new List<string>();
        private readonly List<string> subscriptions = new List<string>();
        private string[] detailsCallback;
        private string[] purchaseCallback;
        private string[] restoreCallback;

        public static GooglePlayBilling getInstance()
        {
            if (instance == null)
            {
                instance = new GooglePlayBilling();
            }
            return instance;
        }

        public void SetDetailsCallback(string gameObjectName, string methodName)
        {
            detailsCallback = new string[] { gameObjectName, methodName };
        }

        public void SetPurchaseCallback(string gameObjectName, string methodName)
        {
            purchaseCallback = new string[] { gameObjectName, methodName };
        }

        public void SetRestoreCallback(string gameObjectName, string methodName)
        {
            restoreCallback = new string[] { gameObjectName, methodName };
        }

        public void Init(object activity, string base64PublicKey)
        {
            Debug.Log("Billing: connected with key " + base64PublicKey);
        }

        public void queryDetailsForItem(string itemIDs)
        {
            if (prices == null)
            {
                string file = Path.Combine(Path.GetDirectoryName(typeof(GooglePlayBilling).Assembly.Location), "billing-prices.json");
                prices = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
            }
            foreach (string id in itemIDs.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                string price;
                if (prices.TryGetValue(id, out price))
                {
                    Answer(detailsCallback, Field(id) + " " + Field(price));
                }
            }
        }

        public void queryDetailsForSubscription(string itemIDs)
        {
            queryDetailsForItem(itemIDs);
        }

        public void purchaseItem(string itemID)
        {
            Purchase(itemID, owned);
        }

        public void purchaseSubscription(string itemID)
        {
            Purchase(itemID, subscriptions);
        }

        // Answers what was paid in this run: nothing unless a test set TestPaid.
        public void restoreItems()
        {
            Answer(restoreCallback, string.Join(" ", owned.Concat(subscriptions).Select(Field)));
        }

        public void setItemsConsumable(string itemIDs)
        {
            consumable.UnionWith(itemIDs.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
        }

        public string[] getRenewableItems()
        {
            return subscriptions.ToArray();
        }

        private void Purchase(string itemID, List<string> bought)
        {
            int result = UserCancelled;
            if (owned.Contains(itemID) || subscriptions.Contains(itemID))
            {
                result = AlreadyOwned;
            }
            else if (TestPaid)
            {
                result = Purchased;
                if (!consumable.Contains(itemID))
                {
                    bought.Add(itemID);
                }
            }
            // The answer is sent before the call returns, with no purchase screen, where on a
            // phone Google Play answers only after the user has acted on its purchase sheet.
            Answer(purchaseCallback, Field(itemID) + " " + Field(result.ToString()));
        }

        // A field of the plug-in's messages: its word count, then its words.
        private static string Field(string text)
        {
            string[] words = text.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            return words.Length + " " + string.Join(" ", words);
        }

        private static void Answer(string[] callback, string message)
        {
            if (callback != null)
            {
                UnityPlayer.UnitySendMessage(callback[0], callback[1], message);
            }
        }
    }
}
