/*
 * Buys and restores Google Play products through BillingClient, then sends each receipt to the
 * app's API server. A purchase runs from Purchase (health check) to PurchaseNative (find the
 * product, launch the billing flow), then OnPurchasesUpdated and FinishTransaction, and ends in
 * UploadReceipt. UploadReceipt records a pending stub, submits the receipt by product type,
 * refreshes the user data and consumes the token. RestorePurchases and
 * ProcessUnfinishedTransactions also end in UploadReceipt. A single field holds the level or quest
 * being unlocked from launch until UploadReceipt finishes, and outcomes reach callers only through
 * the events.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Android.App;
using Android.BillingClient.Api;

using Java.Security;

using Microsoft.Extensions.Logging;

using XPlat = WelbeBex.Xplat;
using Pelnetix.Services;
using Pelnetix.Models;

using AndroidPurchase = Android.BillingClient.Api.Purchase;
using XPlatProduct = Pelnetix.Services.IIAPManager.Product;
using System;

namespace Pelnetix
{
    public class IAPManager : Java.Lang.Object, IPurchasesUpdatedListener, IIAPManager
    {
        #region Static Properties

        /// <summary>
        /// Both the in-app and the subscription queries in GetAvailableProductsNative use this
        /// list. UploadReceipt switches on the same literal strings, so a new product must be added
        /// in both places.
        /// </summary>
        public static readonly string[] ProductIdentifiers = new string[]
        {
            "au.com.pelnetix.consumable.level_unlock",
            "au.com.pelnetix.consumable.miniquest_unlock",
            "au.com.pelnetix.subscription.monthly",
            "au.com.pelnetix.subscription.annual",
            "au.com.pelnetix.consumable.via_survey"
        };

        #endregion

        #region Properties

        /// <summary>
        /// Null when no user data or no user is loaded. In that case PurchaseNative feeds nothing
        /// to the digest, and InitNative processes the transactions pending under a null user.
        /// </summary>
        private static string CurrentUserId => App.UserData?.User?.Id;

        // IIAPManager.
        public event EventHandler<IIAPManager.PurchaseEventArgs> PurchaseSuccessful;
        public event EventHandler<Exception> PurchaseFailed;
        public event EventHandler PurchaseCancelled;
        public event EventHandler<Exception> TransactionFailed;
        /// <summary>
        /// Raised with true and a stage text ("Preparing...", "Processing...", "Validating...") as
        /// a purchase moves on. It is raised with false and null on cancellation or on one of the
        /// failure codes listed in OnPurchasesUpdated.
        /// </summary>
        public event EventHandler<IIAPManager.PurchaseProgressEventArgs> PurchaseInProgress;

        private ILogger Log { get; }
        private IAPIClient APIClient { get; }
        private ISettings Settings { get; }
        private IAppData AppData { get; }

        #endregion

        #region Private Fields

        private BillingClient billingClient;
        /// <summary>
        /// Only the connection listener callbacks change this flag.
        /// ConnectToServiceAndExecuteHandler reads it to decide whether a new connection must be
        /// started.
        /// </summary>
        private bool isServiceConnected;

        /// <summary>
        /// PurchaseNative sets this just before launching the billing flow, and UploadReceipt and
        /// RefreshAccountStatus read it. It is reset to null at the end of every UploadReceipt, on
        /// success or failure. Restored and pending uploads use whatever value it holds at that
        /// moment.
        /// </summary>
        private string currentlyPurchasingLevelOrQuestIdentifier;

        #endregion

        #region Initialisation and Disposal

        public IAPManager(ILogger<CoreLog> log, IAPIClient apiClient, ISettings settings, IAppData appData)
        {
            this.Log = log;

            this.APIClient = apiClient;
            this.Settings = settings;
            this.AppData = appData;

            this.InitNative();
        }

        private void InitNative()
        {
            // This instance is registered as the listener, so the store's purchase results arrive
            // in OnPurchasesUpdated.
            this.billingClient = BillingClient
                .NewBuilder(Application.Context)
                .EnablePendingPurchases()
                .SetListener(this)
                .Build();

            this.StartServiceConnection(() =>
            {
                // With no signed-in user, transactions pending under a null user are resubmitted
                // once the service connects. A signed-in user's pending stubs wait for a caller of
                // ProcessUnfinishedTransactions.
                if (IAPManager.CurrentUserId == null)
                    ProcessUnfinishedTransactions(null);
            });
        }

        #endregion

        #region Purchase

        private void PurchaseNative(string productIdentifier, string levelOrQuestIdentifier = null)
        {
            // Connect to billing service (if not already), and continue.
            this.ConnectToServiceAndExecuteHandler(async () =>
            {
                try
                {
                    // The identifier's product type is not known here, so both queries run and
                    // their results are merged. For example, a subscription id gives an empty
                    // in-app list and one subscription entry.
                    var consumableDetails = await this.GetSKUDetails(BillingClient.SkuType.Inapp, new[] { productIdentifier });
                    var subsDetails = await this.GetSKUDetails(BillingClient.SkuType.Subs, new[] { productIdentifier });

                    var details = consumableDetails.ToList();
                    details.AddRange(subsDetails);

                    var productDetails = details.FirstOrDefault(d => d.Sku == productIdentifier) ?? throw new Exception($"Unable to retrieve details for product identifier '{productIdentifier}'.");

                    // The purchase result comes later, through OnPurchasesUpdated, so the level or
                    // quest to unlock is stored now for UploadReceipt to read.
                    this.currentlyPurchasingLevelOrQuestIdentifier = levelOrQuestIdentifier;

                    // The account id passed to the flow is the Base64 form of the SHA-1 digest of
                    // the user id's ASCII bytes. The 20 digest bytes become a 28-character string.
                    var digester = MessageDigest.GetInstance("SHA-1");
                    if (IAPManager.CurrentUserId != null)
                        digester.Update(System.Text.Encoding.ASCII.GetBytes(IAPManager.CurrentUserId));

                    var flowParams = BillingFlowParams
                        .NewBuilder()
                        .SetSkuDetails(productDetails)
                        .SetObfuscatedAccountId(Convert.ToBase64String(digester.Digest()))
                        .Build();

                    this.billingClient.LaunchBillingFlow(App.Activity, flowParams);
                }
                catch (Exception ex)
                {
                    // Any failure is logged and raised through PurchaseFailed, including the
                    // exception thrown when the product details are missing.
                    this.Log.Error("Failed purchase of product.", ex);
                    PurchaseFailed?.Invoke(this, ex);
                }
            });
        }

        #endregion

        #region Restore Purchases

        private void RestorePurchasesNative()
        {
            this.ConnectToServiceAndExecuteHandler(async () =>
            {
                // Records whether either query returned purchases. An exception raised after
                // purchases were passed on is then only logged and does not also raise
                // PurchaseFailed.
                bool foundPriorPurchases = false;

                try
                {
                    var inappPurchases = await this.billingClient.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.SkuType.Inapp).Build());

                    // A non-Ok response or an empty list counts as no purchases of that type. Each
                    // purchase found is resubmitted with isRestoring set to true.
                    if (inappPurchases.Result.ResponseCode == BillingResponseCode.Ok && inappPurchases.Purchases.Any())
                    {
                        foundPriorPurchases = true;

                        foreach (var purchase in inappPurchases.Purchases)
                            FinishTransaction(purchase, IAPManager.CurrentUserId, true);
                    }

                    var subsPurchases = await this.billingClient.QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.SkuType.Subs).Build());

                    if (subsPurchases.Result.ResponseCode == BillingResponseCode.Ok && subsPurchases.Purchases.Any())
                    {
                        foundPriorPurchases = true;

                        foreach (var purchase in subsPurchases.Purchases)
                            FinishTransaction(purchase, IAPManager.CurrentUserId, true);
                    }

                    if (!foundPriorPurchases)
                        PurchaseFailed?.Invoke(this, new Exception("There are no prior purchases to be restored."));
                }
                catch (Exception ex)
                {
                    this.Log.Error("Encountered an exception while attempting to get prior purchases.", ex);

                    if (!foundPriorPurchases)
                        PurchaseFailed?.Invoke(this, ex);
                }
            });
        }

        #endregion

        #region Android Billing Interactions

        /// <summary>
        /// The flag is set and the callback runs whenever setup finishes. A later disconnect clears
        /// the flag, so the next request starts a new connection with a new listener.
        /// </summary>
        private void StartServiceConnection(Action connected)
        {
            var client = new BillingClientStateListener
            {
                SetupFinished = result =>
                {
                    this.isServiceConnected = true;
                    connected?.Invoke();
                },
                Disconnected = () =>
                {
                    this.isServiceConnected = false;
                }
            };

            this.billingClient.StartConnection(client);
        }

        /// <summary>
        /// Runs the request at once when connected, or hands it to a new connection so it runs
        /// after setup. Async lambdas passed here become async void, so they must catch their own
        /// exceptions, as PurchaseNative and RestorePurchasesNative do.
        /// </summary>
        private void ConnectToServiceAndExecuteHandler(Action request)
        {
            if (this.isServiceConnected)
                request?.Invoke();
            else
                this.StartServiceConnection(request);
        }

        /// <summary>
        /// Resubmits each stub that PendingTransactionManager holds for the user as a non-restoring
        /// upload. A null userID selects the stubs recorded without a user.
        /// </summary>
        public void ProcessUnfinishedTransactions(string userID)
        {
            var pendingPurchases = PendingTransactionManager.GetPendingPurchases(userID);

            foreach (var pendingPurchase in pendingPurchases)
                this.FinishPendingTransaction(pendingPurchase, userID);
        }

        /// <summary>
        /// Both queries cover the whole identifier list. If neither returns details, the exception
        /// thrown here faults the task returned by GetAvailableProducts.
        /// </summary>
        private async Task<XPlatProduct[]> GetAvailableProductsNative()
        {
            // Grab product details for product identifiers.
            var consumableDetails = await this.GetSKUDetails(BillingClient.SkuType.Inapp, ProductIdentifiers);
            var subsDetails = await this.GetSKUDetails(BillingClient.SkuType.Subs, ProductIdentifiers);

            var details = consumableDetails.ToList();
            details.AddRange(subsDetails);

            if (details.Count == 0)
                throw new Exception($"No available products found for the following product identifiers:\n\n{string.Join("\n", ProductIdentifiers)} .");

            // Identify and map data to products.
            return details
                .Select(detail =>
                {
                    // The store appends the app name in parentheses to product titles, and this
                    // drops one trailing parenthesised group, e.g. "Monthly (Pelnetix)" becomes
                    // "Monthly". The atomic group stops the lazy match from spreading, so "A (b)
                    // (c)" becomes "A (b)".
                    var productTitle = Regex.Replace(detail.Title, @"(?> \(.+?\))$", string.Empty);
                    return new XPlatProduct(detail.Sku, productTitle, detail.Description, detail.Price, detail.IntroductoryPrice);
                })
                .ToArray();
        }

        /// <summary>
        /// Wraps the callback-based QuerySkuDetails in an awaitable task, which the listener
        /// completes through a TaskCompletionSource. The billing result code is not checked: a null
        /// or empty list, whatever the cause, completes the task with a new empty list.
        /// </summary>
        private async Task<IList<SkuDetails>> GetSKUDetails(string skuType, string[] productIdentifiers)
        {
            var source = new TaskCompletionSource<IList<SkuDetails>>();

            var @params = SkuDetailsParams
                .NewBuilder()
                .SetType(skuType)
                .SetSkusList(productIdentifiers)
                .Build();

            var skuDetailsResponseListener = new SkuDetailsResponseListener
            {
                Response = (result, details) =>
                {
                    if (details == null)
                        source.SetResult(new List<SkuDetails>());
                    else if (details.Count == 0)
                        source.SetResult(new List<SkuDetails>());
                    else
                        source.SetResult(details);
                }
            };

            this.billingClient.QuerySkuDetails(@params, skuDetailsResponseListener);

            return await source.Task;
        }

        /// <summary>
        /// Uploads the identifiers saved in the stub as a new, non-restoring purchase.
        /// </summary>
        private void FinishPendingTransaction(PendingTransactionManager.PurchaseStub purchaseStub, string userID)
            => UploadReceipt(purchaseStub.ProductIdentifier, purchaseStub.PurchaseToken, purchaseStub.OrderIdentifier, userID, false);

        /// <summary>
        /// Only the first SKU of the store's purchase is uploaded, together with its token and
        /// order id.
        /// </summary>
        private void FinishTransaction(AndroidPurchase purchase, string userID, bool isRestoring)
            => UploadReceipt(purchase.Skus.First(), purchase.PurchaseToken, purchase.OrderId, userID, isRestoring);

        /// <summary>
        /// Uploads the Google receipt to the server.
        /// If data is successfully uploaded, the account status is refreshed and the purchase is consumed.
        /// </summary>
        /// <param name="productIdentifier">The purchased product's identifier.</param>
        /// <param name="purchaseToken">The purchase token issued by Google Play.</param>
        /// <param name="orderID">The order identifier issued by Google Play.</param>
        /// <param name="userID">The user the purchase belongs to.</param>
        /// <param name="isRestoring">Whether or not this is a restored purchase. If true, will not display a message telling the user they have been subscribed.</param>
        private async void UploadReceipt(string productIdentifier, string purchaseToken, string orderID, string userID, bool isRestoring)
        {
            PurchaseInProgress?.Invoke(this, new IIAPManager.PurchaseProgressEventArgs(true, "Validating..."));

            // Store this transaction details in case the upload operation is interrupted and we need to resume.
            var purchase = new PendingTransactionManager.PurchaseStub(productIdentifier, purchaseToken, orderID, this.currentlyPurchasingLevelOrQuestIdentifier);
            PendingTransactionManager.Add(purchase, userID);

            // Removal of the stub comes only after the server call returns. An exception skips the
            // removal, so the stub stays for ProcessUnfinishedTransactions.
            try
            {
                // Subscriptions and survey purchases send only the product, token and order id.
                // Level and quest unlocks also send the shared identifier. Any other identifier
                // submits nothing but still goes on to removal, refresh and consume.
                switch (productIdentifier)
                {
                    case "au.com.pelnetix.subscription.monthly":
                    case "au.com.pelnetix.subscription.annual":
                        await this.APIClient.SubmitGoogleSubscription(productIdentifier, purchaseToken, orderID);
                        break;
                    
                    case "au.com.pelnetix.consumable.level_unlock":
                        await this.APIClient.SubmitGoogleLevelUnlock(productIdentifier, purchaseToken, orderID, currentlyPurchasingLevelOrQuestIdentifier);
                        break;
                    
                    case "au.com.pelnetix.consumable.miniquest_unlock":
                        await this.APIClient.SubmitGoogleQuestUnlock(productIdentifier, purchaseToken, orderID, currentlyPurchasingLevelOrQuestIdentifier);
                        break;
                    
                    case "au.com.pelnetix.consumable.via_survey":
                        await this.APIClient.SubmitGoogleTransaction(productIdentifier, purchaseToken, orderID);
                        break;
                    
                    default:
                        break;
                }

                this.Log.Debug("Successfully uploaded receipt to server.");

                // Transaction successful, remove PendingTransaction for it.
                PendingTransactionManager.Remove(purchase, userID);


                await Task.Delay(TimeSpan.FromMilliseconds(500));
                // A failed refresh does not fail the purchase. It reaches subscribers as
                // accountRefreshed = false, which tells them App.UserData was not updated.
                var accountRefreshed = await this.RefreshAccountStatus();

                PurchaseSuccessful?.Invoke(this, new IIAPManager.PurchaseEventArgs(productIdentifier, isRestoring, accountRefreshed, currentlyPurchasingLevelOrQuestIdentifier));
                // The token is consumed only after the server accepted the receipt and subscribers
                // were told, and the consume result is not examined.
                this.ConsumePurchase(purchaseToken);
            }
            catch (Exception ex)
            {
                this.Log.Error("Failed uploading receipt data to server.", ex);
                PurchaseFailed?.Invoke(this, ex);
            }

            // Reached after both success and failure, so the next purchase starts with no level or
            // quest set.
            this.currentlyPurchasingLevelOrQuestIdentifier = null;
        }

        /// <summary>
        /// Shows "Preparing..." and awaits the API client's TransactionHealthCheck before opening
        /// the store. A failed check raises PurchaseFailed, and the billing flow is then never
        /// launched.
        /// </summary>
        public async void Purchase(string productIdentifier, string levelIdentifier = null)
        {
            PurchaseInProgress?.Invoke(this, new IIAPManager.PurchaseProgressEventArgs(true, "Preparing..."));

            try
            {
                await APIClient.TransactionHealthCheck();
                // 0.25s delay to show the above text before transition to purchase UI.
                await Task.Delay(TimeSpan.FromSeconds(0.25));

                // Returns once the request is queued. Failures inside PurchaseNative are reported
                // there, not by this catch.
                this.PurchaseNative(productIdentifier, levelIdentifier);
            }
            catch (Exception ex)
            {
                PurchaseFailed?.Invoke(this, ex);
            }
        }

        public Task<XPlatProduct[]> GetAvailableProducts() => this.GetAvailableProductsNative();
        public void RestorePurchases() => this.RestorePurchasesNative();
        #endregion

        #region Consumable Purchases

        /// <summary>
        /// Fetches fresh user data, stores it in App.UserData and returns true. An error carried in
        /// the result is thrown, so it takes the same path as any exception: logged, false
        /// returned, and App.UserData left unchanged.
        /// </summary>
        public async Task<bool> RefreshAccountStatus()
        {
            try
            {
                this.Log.Debug("About to refresh account status");

                var refreshedAppData = (await this.APIClient.GetUserData(System.Threading.CancellationToken.None));
                
                if (refreshedAppData.Error is { } err)
                    throw err;

                // For a level or quest unlock in progress, the id is parsed as an integer and
                // looked up in QuestLevels only to log its new status.
                if (this.currentlyPurchasingLevelOrQuestIdentifier is { } unlockedLevelOrQuestID)
                {
                    Log.Debug($"Account status updated... checking status of level {unlockedLevelOrQuestID}");
                    Log.Debug($"Level {unlockedLevelOrQuestID} status now: {refreshedAppData.Value.QuestLevels.FirstOrDefault(l => l.ID == int.Parse(unlockedLevelOrQuestID))?.Status}");
                }

                App.UserData = refreshedAppData.Value;
                return true;
            }
            catch (Exception ex)
            {
                this.Log.Error("Failed refreshing latest account/product data after transaction completed.", ex);
                return false;
            }
        }
        
        private void ConsumePurchase(string purchaseToken)
        {
            var @params = ConsumeParams
                .NewBuilder()
                .SetPurchaseToken(purchaseToken)
                .Build();

            var consumeResponseListener = new ConsumeResponseListener()
            {
                Response = result => { }
            };

            this.billingClient.Consume(@params, consumeResponseListener);
        }
        #endregion

        #region Android Event Handlers

        /// <summary>
        /// These adapters turn Java billing callbacks into C# delegates. Deriving from
        /// Java.Lang.Object lets them be handed to the Java BillingClient.
        /// </summary>
        private class BillingClientStateListener : Java.Lang.Object, IBillingClientStateListener
        {
            public Action<BillingResult> SetupFinished { get; set; }
            public Action Disconnected { get; set; }

            public void OnBillingSetupFinished(BillingResult result)
                => this.SetupFinished?.Invoke(result);

            public void OnBillingServiceDisconnected()
                => this.Disconnected?.Invoke();
        }

        private class SkuDetailsResponseListener : Java.Lang.Object, ISkuDetailsResponseListener
        {
            public Action<BillingResult, IList<SkuDetails>> Response { get; set; }

            public void OnSkuDetailsResponse(BillingResult p0, IList<SkuDetails> p1)
                => Response?.Invoke(p0, p1);
        }

        private class ConsumeResponseListener : Java.Lang.Object, IConsumeResponseListener
        {
            public Action<BillingResult> Response { get; set; }

            public void OnConsumeResponse(BillingResult p0, string p1)
                => Response?.Invoke(p0);
        }
        
        #endregion

        #region Handler for Billing Events

        /// <summary>
        /// On Ok, progress switches to "Processing..." and each purchase is uploaded for the
        /// current user. Cancellation raises PurchaseCancelled and hides progress. The listed
        /// failure codes only hide progress and raise no failure event, and any other code does
        /// nothing.
        /// </summary>
        public void OnPurchasesUpdated(BillingResult result, IList<AndroidPurchase> purchases)
        {
            switch (result.ResponseCode)
            {
                case BillingResponseCode.Ok:
                    PurchaseInProgress?.Invoke(this, new IIAPManager.PurchaseProgressEventArgs(true, "Processing..."));

                    foreach (var purchase in purchases)
                        this.FinishTransaction(purchase, CurrentUserId, false);

                    break;

                case BillingResponseCode.UserCancelled:
                    PurchaseCancelled?.Invoke(this, EventArgs.Empty);
                    // As for the failures below, the progress shown since "Preparing..." ends.
                    PurchaseInProgress?.Invoke(this, new IIAPManager.PurchaseProgressEventArgs(false, null));
                    break;

                case BillingResponseCode.FeatureNotSupported:
                case BillingResponseCode.ServiceDisconnected:
                case BillingResponseCode.ServiceUnavailable:
                case BillingResponseCode.BillingUnavailable:
                case BillingResponseCode.ItemUnavailable:
                case BillingResponseCode.DeveloperError:
                case BillingResponseCode.Error:
                case BillingResponseCode.ItemAlreadyOwned:
                case BillingResponseCode.ItemNotOwned:
                case BillingResponseCode.ServiceTimeout:
                    PurchaseInProgress?.Invoke(this, new IIAPManager.PurchaseProgressEventArgs(false, null));
                    break;
            }
        }

        #endregion
    }
}
