/*
 * Tracks the annual subscription's in-app purchase state and hands results to callers through a
 * single pending slot. With IsSupported false, construction sets State to Error, and purchase or
 * restore requests publish a failed result at once while resume requests do nothing.
 * IapManagerStatic holds one shared instance, created by Init.
 */
using UnityEngine;

namespace Managers.Purchase
{
    public sealed class IapManager
    {
        public enum LoadState
        {
            Loading,
            Loaded,
            Error,
        }

        private enum Operation
        {
            Purchase,
            Restore,
            Resume,
        }

        public static string StoreDisplayName => "Google Play";

        public static bool IsSupported => false;

        public LoadState State { get; private set; }

        public string LocalizedAnnualPrice { get; private set; }

        public bool IsBusy { get; private set; }

        private Account.SubscriptionPurchaseResult pendingResult;

        public IapManager()
        {
            if (!IsSupported)
            {
                State = LoadState.Error;
            }
        }

        /// <summary>
        /// Returns and clears the pending result. While busy, only a user-requested result is
        /// released; otherwise null is returned and the result stays pending.
        /// </summary>
        public Account.SubscriptionPurchaseResult TakeResult()
        {
            if (IsBusy && pendingResult?.IsUserRequested != true)
            {
                return null;
            }

            Account.SubscriptionPurchaseResult result = pendingResult;
            pendingResult = null;
            return result;
        }

        private void Publish(Account.SubscriptionPurchaseResult result, bool userRequested)
        {
            // The user-requested flag carries over: replacing a user-requested result keeps the
            // new one marked, so TakeResult still releases it while busy.
            result.IsUserRequested = userRequested || pendingResult?.IsUserRequested == true;
            pendingResult = result;
        }

        public void Initialize()
        {
        }

        public void PurchaseAnnualSubscription()
        {
            StartOperation(Operation.Purchase);
        }

        public void RestorePurchases()
        {
            StartOperation(Operation.Restore);
        }

        public void ResumePendingPurchases()
        {
            StartOperation(Operation.Resume);
        }

        /// <summary>
        /// Failures on an unsupported platform are published as user-requested, so TakeResult
        /// releases them even while busy.
        /// </summary>
        private void StartOperation(Operation operation)
        {
            if (!IsSupported)
            {
                if (operation != Operation.Resume)
                {
                    Publish(new Account.SubscriptionPurchaseResult(null,
                                                                  Account.SubscriptionPurchaseStatus.Failed,
                                                                  "L'achat d'abonnement n'est pas encore disponible sur cette plateforme.",
                                                                  Utils.SubscriptionState.NONE),
                            true);
                }
                return;
            }
        }
    }

    public static class IapManagerStatic
    {
        public static IapManager IapManager { get; private set; }

        /// <summary>
        /// Reports Loading until Init has created the instance.
        /// </summary>
        public static IapManager.LoadState LoadState => IapManager?.State ?? IapManager.LoadState.Loading;

        public static void Init()
        {
            // Creates the instance only once, but Initialize runs on every call.
            IapManager ??= new IapManager();
            IapManager.Initialize();
        }

        public static void ResumePendingPurchases()
        {
            // Returns before Init while unsupported, so no instance is created here.
            if (!IapManager.IsSupported)
            {
                return;
            }

            Init();
            IapManager.ResumePendingPurchases();
        }
    }
}
