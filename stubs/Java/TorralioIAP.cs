/*
 * Stand-in for the game's Java billing plug-in and Google Play's billing behind it: a small
 * catalog of products, each with a price in micros and a currency. It answers unpaid: a purchase
 * is cancelled by the user unless test code sets Paid. No purchase is made for real.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Java
{
    public class TorralioIAP
    {
        private const int ResultOk = 0;
        private const int ResultUserCanceled = 1;
        private const int ResultItemUnavailable = 4;
        private const int ResultItemAlreadyOwned = 7;

        private static readonly TorralioIAP instance = new TorralioIAP();

        private static readonly Dictionary<string, (long micros, string currency)> Catalog = new Dictionary<string, (long, string)>
        {
            { "coins_small", (990000, "USD") },
            { "coins_large", (4990000, "USD") },
            { "no_ads", (1990000, "USD") },
        };

        /// <summary>
        /// The signing key is made new on each run, so purchase signatures verify only against it,
        /// not against the app's Play licensing key as real Google Play signatures do.
        /// </summary>
        private readonly RSA signingKey = RSA.Create(2048);
        private readonly HashSet<string> owned = new HashSet<string>();
        private bool testMode;

        /// <summary>Unpaid unless test code sets it.</summary>
        public bool Paid { get; set; }

        /// <summary>The handler that init was given, dropped by destroy.</summary>
        public AndroidJavaProxy Handler { get; private set; }

        public static TorralioIAP Instance() { return instance; }

        public void init(string key, bool testMode, AndroidJavaProxy handler)
        {
            this.testMode = testMode;
            this.Handler = handler;
        }

        public bool requestPrices(string[] ids)
        {
            foreach (var id in ids)
            {
                if (Catalog.TryGetValue(id, out var price))
                {
                    this.Handler.Invoke("onSkuReceived", new object[] { new SkuDetails(id, price.micros, price.currency) });
                }
            }
            return true;
        }

        public void requestPurchase(string sku, string payload)
        {
            var response = !Catalog.ContainsKey(sku) ? ResultItemUnavailable
                : this.owned.Contains(sku) ? ResultItemAlreadyOwned
                : !this.Paid ? ResultUserCanceled : ResultOk;
            if (response != ResultOk)
            {
                this.Handler.Invoke("onPurchaseFailed", new object[] { new Result(response), null, sku });
                return;
            }
            this.owned.Add(sku);
            var orderId = this.testMode ? string.Empty : "GPA." + Guid.NewGuid();
            var token = Guid.NewGuid().ToString("N");
            var json = JsonSerializer.Serialize(new { orderId, productId = sku, developerPayload = payload, purchaseToken = token });
            var signature = Convert.ToBase64String(this.signingKey.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            this.Handler.Invoke("onPurchase", new object[] { new Purchase(sku, payload, orderId, token, json, signature) });
        }

        public void consume(string sku)
        {
            this.Handler.Invoke("onConsumeComplete", new object[] { this.owned.Remove(sku) });
        }

        public void destroy()
        {
            this.Handler = null;
        }

        public class SkuDetails
        {
            private readonly string sku;
            private readonly long micros;
            private readonly string currency;

            public SkuDetails(string sku, long micros, string currency)
            {
                this.sku = sku;
                this.micros = micros;
                this.currency = currency;
            }

            public string getSku() { return this.sku; }

            /// <summary>
            /// The price is formatted as amount and currency code, for example 990000 micros gives
            /// "0.99 USD". Google Play instead gives a localised price with a currency sign.
            /// </summary>
            public string getPrice() { return $"{this.micros / 1000000m:0.00} {this.currency}"; }

            public long getPriceAmountMicros() { return this.micros; }

            public string getPriceCurrencyCode() { return this.currency; }
        }

        public class Purchase
        {
            private readonly string sku;
            private readonly string payload;
            private readonly string orderId;
            private readonly string token;
            private readonly string originalJson;
            private readonly string signature;

            public Purchase(string sku, string payload, string orderId, string token, string originalJson, string signature)
            {
                this.sku = sku;
                this.payload = payload;
                this.orderId = orderId;
                this.token = token;
                this.originalJson = originalJson;
                this.signature = signature;
            }

            public string getSku() { return this.sku; }

            public string getDeveloperPayload() { return this.payload; }

            public string getOrderId() { return this.orderId; }

            public string getToken() { return this.token; }

            public string getOriginalJson() { return this.originalJson; }

            public string getSignature() { return this.signature; }
        }

        public class Result
        {
            private readonly int response;

            public Result(int response) { this.response = response; }

            public int getResponse() { return this.response; }
        }
    }
}
