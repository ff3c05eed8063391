/*
 * Declares validation of an Android store transaction from its purchase data, reporting two
 * boolean results through a callback.
 */
using System;

namespace Billing
{
	public interface IAndroidStoreValidator {
		void AddNewTransaction(string transactionId, string product, string token, string payload, string originalJson, string signature, Action<bool, bool> callback);
	}
}
