/*
 * Defines the abstract store contract that platform stores implement. The contract covers price
 * requests, payments, payment finalization and restore. Subclasses report results back through
 * five events, which they fire via the protected Raise helpers. Each event starts with an empty
 * delegate, so the helpers invoke it without a null check even when nobody has subscribed.
 * LocaleLoaded is the exception to plain forwarding, because its helper fires it at most once per
 * instance.
 */
using System;

namespace Billing
{
    public abstract class IStore : IDisposable
    {
        public event ProductInfoReceivedCallback ProductInfoReceived = delegate { };

        public event ItemPurchasedCallback ItemPurchased = delegate { };

        public event PaymentFailedCallback PaymentFailed = delegate { };

        public event RestorePurchasesFinishedCallback RestorePurchasesFinished = delegate { };

        public event LocaleLoadedCallback LocaleLoaded = delegate { };

        public delegate void ProductInfoReceivedCallback(
            string productId,
            string formattedPrice);

        public delegate void ItemPurchasedCallback(
            string productId,
            string transactionId);

        public delegate void PaymentFailedCallback(
            string productId,
            string transactionId,
            StoreError errorCode
        );

        public delegate void RestorePurchasesFinishedCallback();

        public delegate void LocaleLoadedCallback(string locale);

        /// <summary>
        /// Set by the first RaiseLocaleLoaded call and never reset, so it stays true for the life
        /// of the instance.
        /// </summary>
        private bool localeLoadedFlag;

        /// <summary>
        /// Members take implicit values 0 to 8 in declared order. StoreIOS receives this type by
        /// value from its native payment-failed callback, so reordering changes which member a
        /// given number maps to.
        /// </summary>
        public enum StoreError
        {
            ClientInvalid,
            PaymentCancelled,
            PaymentInvalid,
            PaymentNotAllowed,
            ProductNotAvailable,
            Unknown,
            None,
            ValidationNotAvaialble,
            ValidationFailed
        }

        public abstract void Dispose();

        public abstract void RequestPrices(string[] ids, bool[] consumableTypes);

        public abstract void CancelRequestPrices();

        public abstract bool CanMakePayments();

        public abstract void RequestPayment(string productId);

        /// <summary>
        /// Takes the product and transaction ids that ItemPurchased reported for the payment being
        /// completed.
        /// </summary>
        public abstract void FinalizeSuccessfulPayment(string productId, string transactionId);

        public abstract bool CanRestorePurchases();

        public abstract void RestorePurchases();

        protected void RaiseProductInfoReceived(string productId, string formattedPrice)
        {
            ProductInfoReceived(productId, formattedPrice);
        }

        protected void RaiseItemPurchased(string productId, string transactionId)
        {
            ItemPurchased(productId, transactionId);
        }

        protected void RaisePaymentFailed(string productId, string transactionId, StoreError error)
        {
            PaymentFailed(productId, transactionId, error);
        }

        protected void RaiseRestorePurchasesFinished()
        {
            RestorePurchasesFinished();
        }

        /// <summary>
        /// Only the first call raises the event. For example, calls with "en_US" and then "de_DE"
        /// raise LocaleLoaded once, with "en_US", and the second locale is dropped.
        /// </summary>
        protected void RaiseLocaleLoaded(string locale)
        {
            if (!localeLoadedFlag)
            {
                localeLoadedFlag = true;
                LocaleLoaded(locale);
            }
        }
    }
}
