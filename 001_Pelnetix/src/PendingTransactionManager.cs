/*
 * Keeps a per-user list of in-app purchases that are waiting for upload, stored in the settings
 * store as an array of strings joined by a delimiter. GetPendingPurchases reads and parses that
 * array, and SetPendingPurchases encodes and overwrites it. Add, Has and Remove are
 * read-modify-write helpers that match entries only by purchase token. Every call rereads the
 * store, and every write replaces the whole array for that user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelbeBex.Xplat;
using Android.App;
using Android.BillingClient.Api;

namespace Pelnetix
{
    public static class PendingTransactionManager
    {
        /// <summary>
        /// Encoded form of one pending purchase; LevelOrQuestIdentifier is optional and null when
        /// the stored entry has no fourth field.
        /// </summary>
        public class PurchaseStub
        {
            public readonly string ProductIdentifier;
            public readonly string PurchaseToken;
            public readonly string OrderIdentifier;
            public readonly string LevelOrQuestIdentifier;

            public PurchaseStub(string productIdentifier, string purchaseToken, string orderIdentifier, string levelOrQuestIdentifier)
            {
                ProductIdentifier = productIdentifier;
                PurchaseToken = purchaseToken;
                OrderIdentifier = orderIdentifier;
                LevelOrQuestIdentifier = levelOrQuestIdentifier;
            }
        }
        #region Fields

        private static readonly ISettingsStore SettingsStore = Bootstrapper.SettingsStore;

        /// <summary>
        /// Separates the fields within one stored string. A field that contains this sequence would
        /// split into extra parts, and that entry would be dropped as invalid on read.
        /// </summary>
        private const string delimiter = "######";

        /// <summary>
        /// The user ID, or "guest" when it is null, is appended so each user's list sits under its
        /// own key; for example, user "42" uses pendingUploadTransactionIDs_42.
        /// </summary>
        private const string userDefaultsKey = "pendingUploadTransactionIDs_";

        #endregion

        #region Public methods

        public static PurchaseStub[] GetPendingPurchases(string userID)
        {
            // A null userID maps to the shared "guest" key.
            string userIDSafe = userID?.ToString() ?? "guest";
            return SettingsStore.GetStringArray(userDefaultsKey + userIDSafe, new string[] { }).Where(id => id != null)
                .Select(id =>
                {
                    // Three parts means an entry with no level or quest ID, and four parts means
                    // one is present; for example, "sku######tok######ord" splits into three. Any
                    // other count is logged and dropped from the result, but the entry stays in
                    // the store until the next Set rewrites the list without it.
                    var parts = id.Split(delimiter, StringSplitOptions.None);
                    if (parts.Length == 3)
                    {
                        return new PurchaseStub(parts[0], parts[1], parts[2], null);
                    }
                    if (parts.Length == 4)
                    {
                        return new PurchaseStub(parts[0], parts[1], parts[2], parts[3]);
                    }
                    Log.Error($"Encountered an invalid pending upload transaction string '{id}'.");
                    return null;

                })
                .Where(stub => stub != null)
                .ToArray();
        }

        public static void SetPendingPurchases(IEnumerable<PurchaseStub> purchases, string userID)
        {
            string userIDSafe = userID?.ToString() ?? "guest";
            // A null LevelOrQuestIdentifier writes the three-field form, so it reads back as null.
            // An empty string instead writes an empty fourth field, which reads back as an empty
            // string rather than null.
            var ids = purchases.Select(stub => stub.LevelOrQuestIdentifier != null ? $"{stub.ProductIdentifier}{delimiter}{stub.PurchaseToken}{delimiter}{stub.OrderIdentifier}{delimiter}{stub.LevelOrQuestIdentifier}" : $"{stub.ProductIdentifier}{delimiter}{stub.PurchaseToken}{delimiter}{stub.OrderIdentifier}")
                .ToArray();
            SettingsStore.SetStringArray(userDefaultsKey + userIDSafe, ids, true);
            // Both log lines reread the store, so they report what was persisted rather than the
            // input.
            Log.Debug($"Setting pending purchases for {userIDSafe} with count {GetPendingPurchases(userID).Length}");
            Log.Debug(String.Join(",", GetPendingPurchases(userID).Select(p => p.ProductIdentifier)) ?? "");
        }

        public static bool Has(Purchase purchase, string userID)
        {
            // Returns false for an empty list; otherwise only PurchaseToken is compared, and
            // product and order IDs are ignored.
            if (GetPendingPurchases(userID).Length == 0)
            {
                return false;
            }

            return GetPendingPurchases(userID).Any(stub => stub.PurchaseToken == purchase.PurchaseToken);
        }

        public static bool Has(PurchaseStub purchase, string userID)
        {
            if (GetPendingPurchases(userID).Length == 0)
            {
                return false;
            }

            return GetPendingPurchases(userID).Any(stub => stub.PurchaseToken == purchase.PurchaseToken);
        }

        public static void Add(Purchase purchase, string userID, string levelID)
        {
            // A purchase whose token is already stored is ignored, so repeated Adds keep a single
            // entry.
            if (Has(purchase, userID))
            {
                return;
            }
            var gpUserDefaults = GetPendingPurchases(userID).ToList();
            // Only the first SKU is recorded; a purchase with several SKUs keeps just that one,
            // and one with no SKUs makes First throw.
            gpUserDefaults.Add(new PurchaseStub(purchase.Skus.First(), purchase.PurchaseToken, purchase.OrderId, levelID));
            SetPendingPurchases(gpUserDefaults, userID);
        }

        public static void Add(PurchaseStub purchase, string userID)
        {
            if (Has(purchase, userID))
            {
                return;
            }
            var gpUserDefaults = GetPendingPurchases(userID).ToList();
            // Copies the stub field by field into a new instance before storing it.
            gpUserDefaults.Add(new PurchaseStub(purchase.ProductIdentifier, purchase.PurchaseToken, purchase.OrderIdentifier, purchase.LevelOrQuestIdentifier));
            SetPendingPurchases(gpUserDefaults, userID);
        }

        public static void Remove(Purchase purchase, string userID)
        {

            var gpUserDefaults = GetPendingPurchases(userID).ToList();
            // Removes only the first entry with a matching token, and rewrites the store only when
            // a match exists, so removing an unknown token writes nothing.
            var index = gpUserDefaults.FindIndex(stub => stub.PurchaseToken == purchase.PurchaseToken);
            if (index >= 0)
            {
                gpUserDefaults.RemoveAt(index);
                SetPendingPurchases(gpUserDefaults, userID);
            }
        }
        /// <summary>
        /// Same as the Purchase overload, matching on the stub's token.
        /// </summary>
        public static void Remove(PurchaseStub purchase, string userID)
        {

            var gpUserDefaults = GetPendingPurchases(userID).ToList();
            var index = gpUserDefaults.FindIndex(stub => stub.PurchaseToken == purchase.PurchaseToken);
            if (index >= 0)
            {
                gpUserDefaults.RemoveAt(index);
                SetPendingPurchases(gpUserDefaults, userID);
            }
        }

        #endregion
    }
}
