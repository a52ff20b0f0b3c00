/*
 * Defines the in-app purchase service contract: callers start purchases, restore or reprocess
 * transactions and fetch products. They learn outcomes through success, failure, cancel and
 * progress events. Inner types carry event data and product details, and Product maps its store
 * identifier to an Item kind.
 */
using System;
using System.Threading.Tasks;

namespace Pelnetix.Services
{
    public interface IIAPManager
    {
        event EventHandler<PurchaseEventArgs> PurchaseSuccessful;
        event EventHandler<Exception> PurchaseFailed;
        event EventHandler PurchaseCancelled;

        event EventHandler<Exception> TransactionFailed;

        event EventHandler<PurchaseProgressEventArgs> PurchaseInProgress;

        void Purchase(string productIdentifier, string levelIdentifier = null);

        void ProcessUnfinishedTransactions(string userID);

        Task<Product[]> GetAvailableProducts();

        void RestorePurchases();

        Task<bool> RefreshAccountStatus();

        #region Inner types

        public class PurchaseEventArgs : EventArgs
        {
            public readonly string ProductID;
            public readonly bool IsRestore;
            public readonly bool DidRefreshSucceed;
            public readonly string LevelOrQuestID;

            /// <summary>
            /// Every field is readonly and set only here, so the arguments cannot change after the
            /// event is raised.
            /// </summary>
            public PurchaseEventArgs(string productID, bool isRestore, bool didRefreshSucceed, string levelOrQuestID)
            {
                this.ProductID = productID;
                this.IsRestore = isRestore;
                this.DidRefreshSucceed = didRefreshSucceed;
                this.LevelOrQuestID = levelOrQuestID;
            }
        }

        /// <summary>
        /// Readonly like PurchaseEventArgs; Status is free text passed in by whoever raises the
        /// event.
        /// </summary>
        public class PurchaseProgressEventArgs : EventArgs
        {
            public readonly bool IsInProgress;
            public readonly string Status;

            public PurchaseProgressEventArgs(bool isInProgress, string status)
            {
                this.IsInProgress = isInProgress;
                this.Status = status;
            }
        }

        public class Product
        {
            /// <summary>
            /// Kinds a product resolves to; there is no kind for the survey identifier.
            /// </summary>
            public enum Item { MiniQuestUnlock, LevelUnlock, MonthlySub, AnnualSub }

            #region Inner Types


            public const string LevelUnlockIdentifier = "au.com.pelnetix.consumable.level_unlock";
            public const string MiniQuestUnlockIdentifier = "au.com.pelnetix.consumable.miniquest_unlock";
            public const string SurveyInAppUnlockIdentifier = "au.com.pelnetix.consumable.via_survey";
            public const string MonthlyIdentifier = "au.com.pelnetix.subscription.monthly"; //Monthly id
            public const string AnnualIdentifier = "au.com.pelnetix.subscription.annual"; //Annual id

            //Help to determin if the purchase is the consumable Level, MiniQuest or the monthly or annual subs
            #endregion

            public readonly string Identifier;
            public readonly string Title;
            public readonly string Description;
            public readonly string Price;
            public readonly string IntroductoryPrice;

            /// <summary>
            /// Stores the strings as given; Price and IntroductoryPrice are text, so no arithmetic
            /// is done on them here.
            /// </summary>
            public Product(string identifier, string title, string description, string price, string introductoryPrice)
            {
                this.Identifier = identifier;
                this.Title = title;
                this.Description = description;
                this.Price = price;
                this.IntroductoryPrice = introductoryPrice;
            }

            /// <summary>
            /// Matches Identifier against the constants with ordinal, case-sensitive string
            /// equality; any other value, including the survey identifier or null, gives null. For
            /// example, the monthly identifier returns Item.MonthlySub.
            /// </summary>
            public Item? GetItem()
            {
                return Identifier switch
                {
                    LevelUnlockIdentifier => Item.LevelUnlock,
                    MiniQuestUnlockIdentifier => Item.MiniQuestUnlock,
                    MonthlyIdentifier => Item.MonthlySub,
                    AnnualIdentifier => Item.AnnualSub,
                    _ => null
                };
            }
        }

        #endregion
    }
}
