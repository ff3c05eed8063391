/*
 * Adapts the native App Store billing entry points to IStore. The constructor stores the object in
 * a static field and registers six static callbacks with native code. Each callback converts its
 * UTF-8 pointers to managed strings on the calling thread. It then hands the event raising to the
 * injected beginInvokeOnMainThread action. Outgoing calls allocate native UTF-8 copies of their
 * strings, call the native entry point and free the copies afterwards. Price and currency from
 * product info are cached per product id, so a later purchase can be reported through
 * ItemPurchasedIos with those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using AOT;
using Plugins;
using Plugins.Utils;

namespace Billing
{
    public class StoreIOS : IStore
    {
        /// <summary>
        /// The native callbacks are static methods and reach the object only through this field.
        /// The constructor sets it and Dispose clears it, so callbacks go to the most recently
        /// constructed store.
        /// </summary>
        private static StoreIOS instance;

        /// <summary>
        /// Scheduler supplied by the caller. Each native callback posts its event raising through
        /// it instead of raising on the thread native code called from.
        /// </summary>
        private readonly Action<Action> beginInvokeOnMainThread;

        /// <summary>
        /// Native form of the product-info callback. It carries UTF-8 string pointers plus price,
        /// currency and locale, which IStore's managed callback does not have.
        /// </summary>
        public delegate void ProductInfoReceivedCallbackNative(
            IntPtr productId,
            IntPtr formattedPrice,
            IntPtr price,
            IntPtr currency,
            IntPtr locale);

        public delegate void ItemPurchasedCallbackNative(
            IntPtr productId,
            IntPtr transactionId,
            bool isRestored);

        public delegate void PaymentFailedCallbackNative(
            IntPtr productId,
            IntPtr transactionId,
            StoreError error
        );

        public delegate void PromoIAPReceivedCallbackNative(IntPtr productId);

        public delegate void BeforeItemPurchasedCallbackIos();

        public delegate void ItemPurchasedCallbackIos(
            string productId,
            string price,
            string currency,
            string transactionId,
            bool isRestored);

        public delegate void PromoIAPReceivedCallbackIos(string productId);

        public event BeforeItemPurchasedCallbackIos BeforeItemPurchasedIos = delegate { };

        public event ItemPurchasedCallbackIos ItemPurchasedIos = delegate { };

        public event PromoIAPReceivedCallbackIos PromoIAPReceivedIos = delegate { };

        /// <summary>
        /// Filled by OnProductInfoReceived and read by OnItemPurchased, keyed by product id. A
        /// repeated id overwrites the earlier entry. It is touched only inside posted actions.
        /// </summary>
        private readonly Dictionary<string, ProductInfo> productInfos = new Dictionary<string, ProductInfo>();

        public StoreIOS(Action<Action> beginInvokeOnMainThread)
        {
            // Assigned before the native init call so that any callback arriving through the
            // registered delegates finds the instance.
            instance = this;
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
            IOSAppStoreBillingInit(
                OnProductInfoReceived,
                OnBeforeItemPurchased,
                OnItemPurchased,
                OnPaymentFailed,
                OnRestorePurchasesFinished,
                OnPromoIAPReceived);
        }

        private static void IOSAppStoreBillingInit(
            ProductInfoReceivedCallbackNative productInfoReceived,
            BeforeItemPurchasedCallbackIos beforeItemPurchased,
            ItemPurchasedCallbackNative itemPurchased,
            PaymentFailedCallbackNative paymentFailed,
            RestorePurchasesFinishedCallback restorePurchasesFinished,
            PromoIAPReceivedCallbackNative promoIAPReceived
        )
        {
        }

        private static void IOSAppStoreBillingDestroy()
        {
        }

        private static void IOSAppStoreBillingRequestPrices(IntPtr[] productIDs, int size)
        {
        }

        private static void IOSAppStoreBillingCancelRequestPrices()
        {
        }

        private static bool IOSAppStoreBillingCanMakePayments()
        {
            return false;
        }

        private static void IOSAppStoreBillingRequestPayment(IntPtr productID)
        {
        }

        private static void IOSAppStoreBillingFinalizePayment(IntPtr productID, IntPtr transactionId)
        {
        }

        private static void IOSAppStoreBillingRestoreCompletedTransactions()
        {
        }

        public override void Dispose()
        {
            IOSAppStoreBillingDestroy();
            instance = null;
        }

        [MonoPInvokeCallback(typeof(ProductInfoReceivedCallbackNative))]
        private static void OnProductInfoReceived(IntPtr productId, IntPtr formattedPrice, IntPtr price, IntPtr currency, IntPtr locale)
        {
            // Converting here means the posted closure captures managed strings rather than native
            // pointers.
            var productIdStr = StringUtils.GetStringFromNativeUtf8(productId);
            var formattedPriceStr = StringUtils.GetStringFromNativeUtf8(formattedPrice);
            var priceStr = StringUtils.GetStringFromNativeUtf8(price);
            var currencyStr = StringUtils.GetStringFromNativeUtf8(currency);
            var localeStr = StringUtils.GetStringFromNativeUtf8(locale);
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                // Locale is raised first, but IStore passes on only the first locale ever seen.
                // Product info is raised next, and the price and currency are cached last for
                // later purchases.
                instance.RaiseLocaleLoaded(localeStr);
                instance.RaiseProductInfoReceived(productIdStr, formattedPriceStr);
                instance.productInfos[productIdStr] = new ProductInfo(priceStr, currencyStr);
            });
        }

        [MonoPInvokeCallback(typeof(BeforeItemPurchasedCallbackIos))]
        private static void OnBeforeItemPurchased()
        {
            IOSLogger.Log("StoreIOS, OnBeforeItemPurchased");
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                // BeforeItemPurchasedIos starts with an empty delegate, so invoking it needs no
                // null check.
                instance.BeforeItemPurchasedIos.Invoke();
            });
        }

        [MonoPInvokeCallback(typeof(ItemPurchasedCallbackNative))]
        private static void OnItemPurchased(IntPtr productId, IntPtr transactionId, bool isRestored)
        {
            var productIdStr = StringUtils.GetStringFromNativeUtf8(productId);
            var transactionIdStr = StringUtils.GetStringFromNativeUtf8(transactionId);
            IOSLogger.Log(
                $"StoreIOS, OnItemPurchased productId={productIdStr} transactionId={transactionIdStr} restored = {isRestored}");
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                // ItemPurchased is always raised. ItemPurchasedIos follows only when price info
                // for this product was cached earlier, so a product whose price never arrived on
                // this instance produces only the first event. isRestored reaches only the
                // iOS-specific event.
                instance.RaiseItemPurchased(productIdStr, transactionIdStr);
                if (instance.productInfos.TryGetValue(productIdStr, out var productInfo))
                {
                    instance.ItemPurchasedIos.Invoke(productIdStr, productInfo.Price, productInfo.Currency, transactionIdStr, isRestored);
                }
            });
        }

        [MonoPInvokeCallback(typeof(PaymentFailedCallbackNative))]
        private static void OnPaymentFailed(IntPtr productId, IntPtr transactionId, StoreError error)
        {
            var productIdStr = StringUtils.GetStringFromNativeUtf8(productId);
            var transactionIdStr = StringUtils.GetStringFromNativeUtf8(transactionId);
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                // Unlike OnItemPurchased, logging here happens inside the posted action, on the
                // scheduler's thread.
                IOSLogger.Log($"StoreIOS, payment {productIdStr} failed with error: {error.ToString()}");
                instance.RaisePaymentFailed(productIdStr, transactionIdStr, error);
            });
        }

        [MonoPInvokeCallback(typeof(RestorePurchasesFinishedCallback))]
        private static void OnRestorePurchasesFinished()
        {
            instance.beginInvokeOnMainThread.Invoke(() =>
            {
                instance.RaiseRestorePurchasesFinished();
            });
        }

        [MonoPInvokeCallback(typeof(PromoIAPReceivedCallbackNative))]
        private static void OnPromoIAPReceived(IntPtr productId)
        {
            var productIdStr = StringUtils.GetStringFromNativeUtf8(productId);
            instance.beginInvokeOnMainThread.Invoke(() => { instance.PromoIAPReceivedIos.Invoke(productIdStr); });
        }

        public override void RequestPrices(string[] ids, bool[] consumableTypes)
        {
            // Each id is copied to a native UTF-8 buffer. The buffers are freed as soon as the
            // native call returns, so they are valid only during that call.
            var productIDs = ids.Select<string, IntPtr>(StringUtils.AllocNativeUtf8FromString).ToArray();
            // The count passed is ids.Length, which equals the number of buffers just allocated.
            IOSAppStoreBillingRequestPrices(productIDs, ids.Length);
            foreach (var productID in productIDs)
            {
                Marshal.FreeHGlobal(productID);
            }
        }

        public override void CancelRequestPrices()
        {
            IOSAppStoreBillingCancelRequestPrices();
        }

        public override bool CanMakePayments()
        {
            return IOSAppStoreBillingCanMakePayments();
        }

        public override void RequestPayment(string productId)
        {
            // Same allocate, call, free pattern as RequestPrices. The pointer is valid only for
            // the duration of the native call.
            var productIdPtr = StringUtils.AllocNativeUtf8FromString(productId);
            IOSAppStoreBillingRequestPayment(productIdPtr);
            Marshal.FreeHGlobal(productIdPtr);
        }

        public override void FinalizeSuccessfulPayment(string productId, string transactionId)
        {
            var productIdPtr = StringUtils.AllocNativeUtf8FromString(productId);
            // Both buffers are freed after the native call returns.
            var transactionIdPtr = StringUtils.AllocNativeUtf8FromString(transactionId);
            IOSAppStoreBillingFinalizePayment(productIdPtr, transactionIdPtr);
            Marshal.FreeHGlobal(productIdPtr);
            Marshal.FreeHGlobal(transactionIdPtr);
        }

        /// <summary>
        /// Restore is reported as available unconditionally on this platform.
        /// </summary>
        public override bool CanRestorePurchases()
        {
            return true;
        }
        public override void RestorePurchases()
        {
            IOSAppStoreBillingRestoreCompletedTransactions();
        }

        /// <summary>
        /// Immutable pair holding price and currency exactly as the native side formatted them.
        /// Neither value is parsed.
        /// </summary>
        private class ProductInfo
        {
            public ProductInfo(string price, string currency)
            {
                Price = price;
                Currency = currency;
            }

            public string Price { get; private set; }
            public string Currency { get; private set; }
        }
    }
}
