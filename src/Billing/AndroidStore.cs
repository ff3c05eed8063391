/*
 * Runs in-app purchases through a Java billing singleton and turns its callbacks into store
 * events. The constructor registers a proxy handler and publishes itself in a static field, which
 * the handler uses to reach the store. RequestPrices records which ids are consumable and asks for
 * prices; each price arrives in onSkuReceived and is cached. RequestPayment sends a per-sku hash
 * as developer payload; onPurchase checks that hash, passes the purchase to the validator, and
 * raises success or failure. Java callbacks hop to the main thread through the supplied delegate
 * before touching shared state or raising events.
 */
namespace Billing
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using UnityEngine;

    public class AndroidStore : IStore
    {
        private const string PublicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
        private const string RandomString1 = "YOUR_PAYLOAD_SALT_1";
        private const string RandomString2 = "YOUR_PAYLOAD_SALT_2";
        /// <summary>
        /// Set by the most recently constructed store; every CallbackHandler method routes through
        /// it, so a second store replaces the first as the target of all callbacks.
        /// </summary>
        private static AndroidStore instance;
        /// <summary>
        /// Filled only by RequestPrices; FinalizeSuccessfulPayment consumes a product only if its
        /// id is here, so prices must be requested before purchases are finalized.
        /// </summary>
        private List<string> consumable;
        private IAndroidStoreValidator validator;
        private AndroidJavaObject instanceObject;
        private CallbackHandler callbackHandler;
        /// <summary>
        /// Keyed by product id and written only on the main thread from onSkuReceived; a missing
        /// entry makes the Android purchase event report empty price and currency.
        /// </summary>
        private Dictionary<string, PriceDetails> priceDetails = new Dictionary<string, PriceDetails>();
        /// <summary>
        /// Supplied by the caller to queue work on the main thread; every Java callback path below
        /// funnels its state changes and events through it.
        /// </summary>
        private Action<Action> beginInvokeOnMainThread;

        public AndroidStore(Action<Action> beginInvokeOnMainThread, IAndroidStoreValidator validator, bool testMode)
        {
            instance = this;
            this.beginInvokeOnMainThread = beginInvokeOnMainThread;
            this.validator = validator;
            this.consumable = new List<string>();
            this.callbackHandler = new CallbackHandler();
            // The Java class exposes a singleton; its init receives the key, the test flag and the
            // proxy that will receive all billing callbacks.
            using (AndroidJavaClass iapClass = new AndroidJavaClass("com.torralio.DeadAheadTactics.billing.TorralioIAP"))
            {
                this.instanceObject = iapClass.CallStatic<AndroidJavaObject>("Instance", new object[0]);
                this.instanceObject.Call("init", new object[] { PublicKey, testMode, this.callbackHandler });
            }
        }

        public override void CancelRequestPrices()
        {
        }

        public override bool CanMakePayments()
        {
            return true;
        }

        public override bool CanRestorePurchases()
        {
            return false;
        }

        public override void Dispose()
        {
            this.instanceObject.Call("destroy", new object[0]);
        }

        /// <summary>
        /// Non-consumable products are left untouched; consumables are handed back to Java for
        /// consumption, whose result reaches onConsumeComplete, which ignores it.
        /// </summary>
        public override void FinalizeSuccessfulPayment(string productId, string transactionId)
        {
            if (this.consumable.Contains(productId))
            {
                this.instanceObject.Call("consume", new object[] { productId });
            }
        }

        /// <summary>
        /// Builds the developer payload: UTF-8 bytes of salt1 + sku + salt2, MD5-hashed and written
        /// as lowercase hex. The same sku always yields the same string, which is how onPurchase
        /// recognises purchases it started.
        /// </summary>
        private string GetPayload(string sku)
        {
            byte[] bytes = Encoding.UTF8.GetBytes($"{RandomString1}{sku}{RandomString2}");
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            byte[] hash = provider.ComputeHash(bytes);
            string hex = string.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                // Convert.ToString drops leading zeros, so a byte 0x0A becomes "a" and PadLeft
                // restores it to "0a"; each of the 16 bytes thus contributes exactly two
                // characters.
                hex = hex + Convert.ToString(hash[i], 0x10).PadLeft(2, '0');
            }
            // The hash is 16 bytes, giving exactly 32 characters already, so this padding leaves
            // the string unchanged.
            return hex.PadLeft(0x20, '0');
        }

        public override void RequestPayment(string productId)
        {
            this.instanceObject.Call("requestPurchase", new object[] { productId, this.GetPayload(productId) });
        }

        public override void RequestPrices(string[] ids, bool[] consumableTypes)
        {
            // Arrays of different lengths are ignored entirely: the previous consumable list is
            // kept and no price request is sent.
            if (ids.Length == consumableTypes.Length)
            {
                // Clearing first means only ids from the latest call count as consumable; for ids
                // {a, b} and flags {true, false} the list becomes {a}.
                this.consumable.Clear();
                for (int i = 0; i < ids.Length; i++)
                {
                    if (consumableTypes[i])
                    {
                        this.consumable.Add(ids[i]);
                    }
                }
                // The returned bool is discarded; prices come back one product at a time through
                // onSkuReceived.
                this.instanceObject.Call<bool>("requestPrices", new object[] { ids });
            }
        }

        public override void RestorePurchases()
        {
        }

        /// <summary>
        /// Raised after RaiseItemPurchased for validated purchases, adding price, currency and the
        /// sandbox flag; the empty default handler lets it be invoked without a null check.
        /// </summary>
        public event OnItemPurchasedAndroidDelegate OnItemPurchasedAndroid = delegate { };

        public delegate void OnItemPurchasedAndroidDelegate(string productId, string transactionId, string price, string currency, bool isSandbox);

        private class CallbackHandler : AndroidJavaProxy
        {
            public CallbackHandler() : base("com.torralio.DeadAheadTactics.billing.IBillingCallbackHandler")
            {
            }

            public void onConsumeComplete(bool succeed)
            {
            }

            /// <summary>
            /// Reads every field from the Java purchase before disposing it, so the main-thread
            /// closure captures only plain strings.
            /// </summary>
            public void onPurchase(AndroidJavaObject purchase)
            {
                if (purchase == null)
                {
                    Debug.LogError("Null pointer to purchase at onPurchase");
                }
                else
                {
                    string sku = purchase.Call<string>("getSku", new object[0]);
                    string payload = purchase.Call<string>("getDeveloperPayload", new object[0]);
                    string orderId = purchase.Call<string>("getOrderId", new object[0]);
                    string tokenId = purchase.Call<string>("getToken", new object[0]);
                    string originalJson = purchase.Call<string>("getOriginalJson", new object[0]);
                    string signature = purchase.Call<string>("getSignature", new object[0]);
                    purchase.Dispose();
                    bool isSandbox = false;
                    // A purchase without an order id falls back to its token as transaction id and
                    // is flagged as sandbox.
                    if (string.IsNullOrEmpty(orderId))
                    {
                        orderId = tokenId;
                        isSandbox = true;
                    }
                    AndroidStore.instance.beginInvokeOnMainThread(delegate ()
                    {
                        // Recomputing the payload from the sku and comparing ordinally rejects any
                        // purchase whose payload was not produced by GetPayload with the same
                        // salts.
                        if (AndroidStore.instance.GetPayload(sku).Equals(payload, StringComparison.Ordinal))
                        {
                            // The validator calls back with whether a check could be run and
                            // whether it passed; AddNewTransactionCallback maps that pair to
                            // events.
                            AndroidStore.instance.validator.AddNewTransaction(orderId, sku, tokenId, payload, originalJson, signature, delegate (bool isChecked, bool isValid) {
                                this.AddNewTransactionCallback(isChecked, isValid, sku, orderId, isSandbox);
                            });
                        }
                        else
                        {
                            Debug.Log("Payload validation failed!");
                            AndroidStore.instance.RaisePaymentFailed(sku, orderId, IStore.StoreError.ValidationFailed);
                        }
                    });
                }
            }

            /// <summary>
            /// Outcomes: checked and valid raises success plus the Android event; checked but
            /// invalid fails with ValidationFailed; unchecked fails with ValidationNotAvaialble.
            /// </summary>
            private void AddNewTransactionCallback(bool isChecked, bool isValid, string sku, string orderId, bool isSandbox)
            {
                if (isChecked)
                {
                    if (isValid)
                    {
                        AndroidStore.instance.RaiseItemPurchased(sku, orderId);
                        if (AndroidStore.instance.priceDetails.ContainsKey(sku))
                        {
                            AndroidStore.PriceDetails details = AndroidStore.instance.priceDetails[sku];
                            AndroidStore.instance.OnItemPurchasedAndroid(sku, orderId, details.Price, details.Currency, isSandbox);
                        }
                        else
                        {
                            AndroidStore.instance.OnItemPurchasedAndroid(sku, orderId, string.Empty, string.Empty, isSandbox);
                        }
                    }
                    else
                    {
                        AndroidStore.instance.RaisePaymentFailed(sku, orderId, IStore.StoreError.ValidationFailed);
                    }
                }
                else
                {
                    AndroidStore.instance.RaisePaymentFailed(sku, orderId, IStore.StoreError.ValidationNotAvaialble);
                }
            }

            /// <summary>
            /// The Java objects are disposed on every path; when sku is empty no failure event is
            /// raised at all.
            /// </summary>
            public void onPurchaseFailed(AndroidJavaObject result, AndroidJavaObject purchase, string sku)
            {
                if (string.IsNullOrEmpty(sku))
                {
                    Debug.LogError("Null pointer to sku at onPurchaseFailed");
                    if (result != null)
                    {
                        result.Dispose();
                    }
                    if (purchase != null)
                    {
                        purchase.Dispose();
                    }
                }
                else
                {
                    // Stays -1 when result is null, which the switch below maps to Unknown.
                    int ret = -1;
                    if (result == null)
                    {
                        Debug.LogError("Null pointer to result at onPurchaseFailed");
                    }
                    else
                    {
                        ret = result.Call<int>("getResponse", new object[0]);
                    }
                    AndroidStore.instance.beginInvokeOnMainThread(delegate ()
                    {
                        IStore.StoreError error;
                        // Response codes are mapped as 1 to cancelled, 2, 3 and 7 to not allowed,
                        // 4 to product unavailable, anything else to Unknown; failures carry an
                        // empty transaction id.
                        switch (ret)
                        {
                            case 1:
                                error = IStore.StoreError.PaymentCancelled;
                                break;

                            case 2:
                            case 3:
                            case 7:
                                error = IStore.StoreError.PaymentNotAllowed;
                                break;

                            case 4:
                                error = IStore.StoreError.ProductNotAvailable;
                                break;

                            default:
                                error = IStore.StoreError.Unknown;
                                break;
                        }
                        AndroidStore.instance.RaisePaymentFailed(sku, string.Empty, error);
                    });
                    // Disposal happens right away on the calling thread; the queued closure uses
                    // only ret and sku, which were already copied out.
                    if (result != null)
                    {
                        result.Dispose();
                    }
                    if (purchase != null)
                    {
                        purchase.Dispose();
                    }
                }
            }

            /// <summary>
            /// Caches the price for the later purchase event and reports the display price string
            /// to listeners.
            /// </summary>
            public void onSkuReceived(AndroidJavaObject skuDetails)
            {
                if (skuDetails == null)
                {
                    Debug.LogError("Null pointer to skuDetails at onSkuReceived");
                }
                else
                {
                    string productId = skuDetails.Call<string>("getSku", new object[0]);
                    string price = skuDetails.Call<string>("getPrice", new object[0]);
                    long microPrice = skuDetails.Call<long>("getPriceAmountMicros", new object[0]);
                    string currency = skuDetails.Call<string>("getPriceCurrencyCode", new object[0]);
                    skuDetails.Dispose();
                    AndroidStore.instance.beginInvokeOnMainThread(delegate ()
                    {
                        AndroidStore.PriceDetails details = new AndroidStore.PriceDetails(microPrice, currency);
                        AndroidStore.instance.priceDetails[productId] = details;
                        AndroidStore.instance.RaiseProductInfoReceived(productId, price);
                    });
                }
            }
        }

        private class PriceDetails
        {
            public PriceDetails(long price, string currency)
            {
                // Micros are divided by a million and printed with six decimals, so 1990000
                // becomes "1.990000".
                this.Price = $"{price / 1000000f:0.000000}";
                this.Currency = currency;
            }

            public string Price { get; private set; }

            public string Currency { get; private set; }
        }
    }
}
