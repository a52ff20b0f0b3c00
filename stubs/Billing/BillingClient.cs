// Stand-in for Google Play Billing (Android.BillingClient.Api): a store that sells nothing; every purchase flow ends as cancelled by the user.
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3,
        FeatureNotSupported = -2,
        ServiceDisconnected = -1,
        Ok = 0,
        UserCancelled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8,
    }

    public class BillingResult : Java.Lang.Object
    {
        public BillingResult(BillingResponseCode responseCode) { ResponseCode = responseCode; }

        public BillingResponseCode ResponseCode { get; }
    }

    public class Purchase : Java.Lang.Object
    {
        public Purchase(string sku, string purchaseToken, string orderId)
        {
            Skus = new List<string> { sku };
            PurchaseToken = purchaseToken;
            OrderId = orderId;
        }

        public IList<string> Skus { get; }

        public string PurchaseToken { get; }

        public string OrderId { get; }
    }

    public class SkuDetails : Java.Lang.Object
    {
        public SkuDetails(string sku, string type, string title, string description, string price, string introductoryPrice)
        {
            Sku = sku;
            Type = type;
            Title = title;
            Description = description;
            Price = price;
            IntroductoryPrice = introductoryPrice;
        }

        public string Sku { get; }
        public string Type { get; }
        public string Title { get; }
        public string Description { get; }
        public string Price { get; }
        public string IntroductoryPrice { get; }
    }

    public sealed class QueryPurchasesResult
    {
        public QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
        {
            Result = result;
            Purchases = purchases;
        }

        public BillingResult Result { get; }

        public IList<Purchase> Purchases { get; }
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult result, IList<Purchase> purchases);
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult result);

        void OnBillingServiceDisconnected();
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails> skuDetails);
    }

    public interface IConsumeResponseListener
    {
        void OnConsumeResponse(BillingResult result, string purchaseToken);
    }

    /// <summary>
    /// The client: it connects at once, knows every product it is asked about (ids holding "subscription" are subscriptions,
    /// the rest in-app items), owns nothing, and every purchase flow ends with UserCancelled. Callbacks arrive later, through
    /// the main looper, as on Android. Only a test's own call of the Test* members makes a flow end with a purchase.
    /// </summary>
    public class BillingClient : Java.Lang.Object
    {
        private static readonly List<Purchase> testOwnedPurchases = new List<Purchase>();
        private static (string PurchaseToken, string OrderId)? testNextPurchase;

        private readonly IPurchasesUpdatedListener listener;

        private BillingClient(IPurchasesUpdatedListener listener) { this.listener = listener; }

        public static class SkuType
        {
            public const string Inapp = "inapp";
            public const string Subs = "subs";
        }

        /// <summary>Test hook: the next purchase flow ends with Ok and a purchase of its product with this token and order id.</summary>
        public static void TestCompleteNextPurchase(string purchaseToken, string orderId) => testNextPurchase = (purchaseToken, orderId);

        /// <summary>Test hook: a purchase the store reports as owned (until consumed).</summary>
        public static void TestAddOwnedPurchase(Purchase purchase) { lock (testOwnedPurchases) { testOwnedPurchases.Add(purchase); } }

        /// <summary>Back to the unpaid store: nothing owned, no purchase pending.</summary>
        public static void TestReset()
        {
            testNextPurchase = null;
            lock (testOwnedPurchases) { testOwnedPurchases.Clear(); }
        }

        /// <summary>
        /// The context is ignored and building never fails, whatever was set on the builder.
        /// </summary>
        public static Builder NewBuilder(Context context) => new Builder();

        /// <summary>
        /// Setup always finishes with Ok and the disconnect callback is never called, unlike Play
        /// Billing, where setup can fail and the service can drop.
        /// </summary>
        public void StartConnection(IBillingClientStateListener stateListener)
            => Later(() => stateListener.OnBillingSetupFinished(new BillingResult(BillingResponseCode.Ok)));

        public void QuerySkuDetails(SkuDetailsParams @params, ISkuDetailsResponseListener responseListener)
        {
            // Every product asked for is found, priced "$4.99" with an empty description and
            // introductory price, while Play returns only products set up for the app; ids of the
            // other type are dropped, so asking for "com.app.remove_ads" as Subs gives an empty
            // list.
            var details = @params.Skus
                .Where(sku => TypeOf(sku) == @params.Type)
                .Select(sku => new SkuDetails(sku, @params.Type, TitleOf(sku), string.Empty, "$4.99", string.Empty))
                .ToList();
            Later(() => responseListener.OnSkuDetailsResponse(new BillingResult(BillingResponseCode.Ok), details));
        }

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams @params)
        {
            List<Purchase> owned;
            lock (testOwnedPurchases)
            {
                // Only the test-owned list is read, so nothing is owned until
                // TestAddOwnedPurchase, and the task is already complete when returned.
                owned = testOwnedPurchases.Where(p => TypeOf(p.Skus.First()) == @params.ProductType).ToList();
            }
            return Task.FromResult(new QueryPurchasesResult(new BillingResult(BillingResponseCode.Ok), owned));
        }

        /// <summary>
        /// No purchase screen is shown and the account id is ignored; Ok only means the flow
        /// started, and the listener later gets UserCancelled unless TestCompleteNextPurchase was
        /// called, which this call uses up.
        /// </summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            var next = testNextPurchase;
            testNextPurchase = null;
            if (next is { } bought)
            {
                var purchase = new Purchase(@params.SkuDetails.Sku, bought.PurchaseToken, bought.OrderId);
                TestAddOwnedPurchase(purchase);
                Later(() => listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.Ok), new List<Purchase> { purchase }));
            }
            else
            {
                Later(() => listener?.OnPurchasesUpdated(new BillingResult(BillingResponseCode.UserCancelled), new List<Purchase>()));
            }
            return new BillingResult(BillingResponseCode.Ok);
        }

        public void Consume(ConsumeParams @params, IConsumeResponseListener responseListener)
        {
            int removed;
            lock (testOwnedPurchases)
            {
                removed = testOwnedPurchases.RemoveAll(p => p.PurchaseToken == @params.PurchaseToken);
            }
            var code = removed > 0 ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned;
            Later(() => responseListener.OnConsumeResponse(new BillingResult(code), @params.PurchaseToken));
        }

        /// <summary>
        /// A product's type comes from its id alone: any id containing "subscription" is Subs.
        /// </summary>
        private static string TypeOf(string sku) => sku.Contains("subscription") ? SkuType.Subs : SkuType.Inapp;

        /// <summary>
        /// Play takes titles from the store listing; here one is made from the id, so
        /// "com.app.remove_ads" gives "Remove ads", and an id ending in a dot falls back to the
        /// whole id.
        /// </summary>
        private static string TitleOf(string sku)
        {
            var name = sku.Substring(sku.LastIndexOf('.') + 1).Replace('_', ' ');
            return name.Length == 0 ? sku : char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        private static void Later(Action action) => Looper.MainLooper.Post(action);

        public class Builder
        {
            private IPurchasesUpdatedListener listener;

            /// <summary>
            /// Does nothing here, and this stub never produces a pending purchase.
            /// </summary>
            public Builder EnablePendingPurchases() => this;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                this.listener = listener;
                return this;
            }

            public BillingClient Build() => new BillingClient(listener);
        }
    }

    public class SkuDetailsParams
    {
        public string Type { get; private set; }

        public IList<string> Skus { get; private set; } = new List<string>();

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly SkuDetailsParams built = new SkuDetailsParams();

            public Builder SetType(string type) { built.Type = type; return this; }

            public Builder SetSkusList(IList<string> skus) { built.Skus = skus.ToList(); return this; }

            public SkuDetailsParams Build() => built;
        }
    }

    public class QueryPurchasesParams
    {
        public string ProductType { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly QueryPurchasesParams built = new QueryPurchasesParams();

            public Builder SetProductType(string productType) { built.ProductType = productType; return this; }

            public QueryPurchasesParams Build() => built;
        }
    }

    public class BillingFlowParams
    {
        public SkuDetails SkuDetails { get; private set; }

        public string ObfuscatedAccountId { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly BillingFlowParams built = new BillingFlowParams();

            public Builder SetSkuDetails(SkuDetails skuDetails) { built.SkuDetails = skuDetails; return this; }

            public Builder SetObfuscatedAccountId(string obfuscatedAccountId) { built.ObfuscatedAccountId = obfuscatedAccountId; return this; }

            public BillingFlowParams Build() => built;
        }
    }

    public class ConsumeParams
    {
        public string PurchaseToken { get; private set; }

        public static Builder NewBuilder() => new Builder();

        public class Builder
        {
            private readonly ConsumeParams built = new ConsumeParams();

            public Builder SetPurchaseToken(string purchaseToken) { built.PurchaseToken = purchaseToken; return this; }

            public ConsumeParams Build() => built;
        }
    }
}
