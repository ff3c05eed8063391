/*
 * Tests AndroidStore against the TorralioIAP instance and a validator that records its calls. The
 * store gets an inline dispatcher, so each event is in the list before the call that caused it
 * returns. Whether a purchase is paid or cancelled depends on the billing Paid flag, which Dispose
 * resets. Paid results pass through the validator, and its Answer tuple picks success,
 * ValidationFailed or ValidationNotAvaialble.
 */
using System;
using System.Collections.Generic;
using Billing;
using Java;
using Xunit;

public class AndroidStoreTests : IDisposable
{
    private readonly TorralioIAP billing = TorralioIAP.Instance();
    private readonly Validator validator = new Validator();
    private readonly AndroidStore store;
    private readonly List<string> events = new List<string>();

    public AndroidStoreTests()
    {
        this.store = new AndroidStore(action => action(), this.validator, true);
        this.store.ProductInfoReceived += (id, price) => this.events.Add($"price {id} {price}");
        this.store.ItemPurchased += (id, transaction) => this.events.Add($"purchased {id} {transaction}");
        this.store.PaymentFailed += (id, transaction, error) => this.events.Add($"failed {id} {transaction} {error}");
        this.store.OnItemPurchasedAndroid += (id, transaction, price, currency, sandbox) => this.events.Add($"android {id} {transaction} {price} {currency} {sandbox}");
    }

    public void Dispose()
    {
        // Some tests set Paid, so it is cleared here and the next test starts unpaid.
        this.billing.Paid = false;
        this.store.Dispose();
    }

    [Fact]
    public void PricesArriveForCatalogIdsOnly()
    {
        // Flags pair with ids by position. "unknown" gets no price event, so only two prices are
        // raised.
        this.store.RequestPrices(new[] { "no_ads", "unknown", "coins_small" }, new[] { false, false, true });
        Assert.Equal(new[] { "price no_ads 1.99 USD", "price coins_small 0.99 USD" }, this.events);

        this.events.Clear();
        // When the flags array is longer than the ids array, no events are raised at all.
        this.store.RequestPrices(new[] { "no_ads" }, new[] { false, true });
        Assert.Empty(this.events);
    }

    [Fact]
    public void UnpaidPurchaseIsCancelledAndUnknownProductUnavailable()
    {
        this.store.RequestPayment("no_ads");
        this.store.RequestPayment("unknown");

        // Failed events carry an empty transaction id, which is why the text has a double space.
        Assert.Equal(new[] { "failed no_ads  PaymentCancelled", "failed unknown  ProductNotAvailable" }, this.events);
    }

    [Fact]
    public void PaidPurchaseIsValidatedThenRaised()
    {
        this.billing.Paid = true;
        // Prices are requested first and their event is cleared. The android purchase event below
        // carries the price 1.990000 USD.
        this.store.RequestPrices(new[] { "no_ads" }, new[] { true });
        this.events.Clear();

        this.validator.Answer = (true, true);
        this.store.RequestPayment("no_ads");
        // Validator arguments arrive as transactionId, product, token, payload, originalJson and
        // signature. Here the transaction id equals the token, and the payload is 32 lowercase hex
        // digits that also appear inside the original JSON.
        var call = this.validator.Calls[0];
        var token = call[2];
        Assert.Equal(token, call[0]);
        Assert.Equal("no_ads", call[1]);
        Assert.Matches("^[0-9a-f]{32}$", call[3]);
        Assert.Contains(call[3], call[4]);
        Assert.NotEmpty(call[5]);
        // Success raises ItemPurchased and then OnItemPurchasedAndroid, with the price in six
        // decimals and a final flag of true.
        Assert.Equal(new[] { $"purchased no_ads {token}", $"android no_ads {token} 1.990000 USD True" }, this.events);
        this.store.FinalizeSuccessfulPayment("no_ads", token);

        // Answer (true, false) gives ValidationFailed and (false, true) gives
        // ValidationNotAvaialble. These become events 2 and 3, after the two success events at 0
        // and 1.
        this.validator.Answer = (true, false);
        this.store.RequestPayment("no_ads");
        this.store.FinalizeSuccessfulPayment("no_ads", null);
        this.validator.Answer = (false, true);
        this.store.RequestPayment("no_ads");
        this.store.FinalizeSuccessfulPayment("no_ads", null);
        Assert.Equal($"failed no_ads {this.validator.Calls[1][0]} ValidationFailed", this.events[2]);
        Assert.Equal($"failed no_ads {this.validator.Calls[2][0]} ValidationNotAvaialble", this.events[3]);

        // A purchase pushed straight into the billing handler fails with its own transaction id
        // GPA.1, and the validator call count stays at 3.
        this.billing.Handler.Invoke("onPurchase", new object[] { new TorralioIAP.Purchase("no_ads", "forged", "GPA.1", "token", "{}", "signature") });
        Assert.Equal("failed no_ads GPA.1 ValidationFailed", this.events[4]);
        Assert.Equal(3, this.validator.Calls.Count);
    }

    [Fact]
    public void FinalizeConsumesOnlyConsumables()
    {
        this.billing.Paid = true;
        this.validator.Answer = (true, true);
        this.store.RequestPrices(new[] { "coins_small", "no_ads" }, new[] { true, false });
        this.events.Clear();

        // A consumable can be bought again once it is finalized. After no_ads is finalized, a
        // second purchase fails with PaymentNotAllowed without reaching the validator, so the
        // count stays at 3.
        this.store.RequestPayment("coins_small");
        this.store.FinalizeSuccessfulPayment("coins_small", null);
        this.store.RequestPayment("coins_small");
        this.store.FinalizeSuccessfulPayment("coins_small", null);
        this.store.RequestPayment("no_ads");
        this.store.FinalizeSuccessfulPayment("no_ads", null);
        this.store.RequestPayment("no_ads");

        Assert.Equal(3, this.validator.Calls.Count);
        Assert.Equal("failed no_ads  PaymentNotAllowed", this.events[this.events.Count - 1]);

        this.store.RequestPrices(new[] { "no_ads" }, new[] { true });
        this.store.FinalizeSuccessfulPayment("no_ads", null);
    }

    [Fact]
    public void FailuresMapResponseCodes()
    {
        var codes = new Dictionary<int, IStore.StoreError>
        {
            { 1, IStore.StoreError.PaymentCancelled },
            { 2, IStore.StoreError.PaymentNotAllowed },
            { 3, IStore.StoreError.PaymentNotAllowed },
            { 7, IStore.StoreError.PaymentNotAllowed },
            { 4, IStore.StoreError.ProductNotAvailable },
            { 6, IStore.StoreError.Unknown },
        };
        // Each onPurchaseFailed call passes a result, null and the product id, and it must add
        // exactly one failed event with an empty transaction id.
        foreach (var code in codes)
        {
            this.billing.Handler.Invoke("onPurchaseFailed", new object[] { new TorralioIAP.Result(code.Key), null, "no_ads" });
            Assert.Equal($"failed no_ads  {code.Value}", this.events[this.events.Count - 1]);
        }

        // A null result maps to Unknown. An empty product id adds no event, so the total is one
        // more than the number of codes.
        this.billing.Handler.Invoke("onPurchaseFailed", new object[] { null, null, "no_ads" });
        this.billing.Handler.Invoke("onPurchaseFailed", new object[] { new TorralioIAP.Result(1), null, string.Empty });
        Assert.Equal("failed no_ads  Unknown", this.events[this.events.Count - 1]);
        Assert.Equal(codes.Count + 1, this.events.Count);
    }

    /// <summary>
    /// Records each call's six arguments in order and answers synchronously with Answer, so a test
    /// can steer validation and inspect what was passed.
    /// </summary>
    private class Validator : IAndroidStoreValidator
    {
        public (bool isChecked, bool isValid) Answer;

        public List<string[]> Calls { get; } = new List<string[]>();

        public void AddNewTransaction(string transactionId, string product, string token, string payload, string originalJson, string signature, Action<bool, bool> callback)
        {
            this.Calls.Add(new[] { transactionId, product, token, payload, originalJson, signature });
            callback(this.Answer.isChecked, this.Answer.isValid);
        }
    }
}
