/*
 * Verifies store purchases by sending each transaction to the meta server through
 * MetaServerWrapper.ProcessTransaction and turning the reply into a VerificationResult. Verify and
 * VerifyMultiple both build on InternalVerify, which wraps one server call in an RSG promise.
 * VerifyMultiple starts every call at once and waits for all of them with Promise.All. Failures
 * reported by the server resolve with an error state instead of rejecting, and a successful reply
 * raises OnProcessTransactionResponseSuccess before its result resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification;
using MideRel.Billing.Verification.Interfaces;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;

namespace Assets.Scripts.Billing
{
	public class CobraBillingVerifier : IVerifier
	{
		/// <summary>
		/// Logs an exception to the Unity console and is shared by every Catch in this class.
		/// </summary>
		private static readonly Action<Exception> Exception = (exception) =>
		{
			UnityEngine.Debug.LogException(exception);
		};

		#region Public events

		/// <summary>
		/// Receives the server response data whenever both the request and the server's own status
		/// succeed.
		/// </summary>
		public event Action<ProcessTransactionResponse> OnProcessTransactionResponseSuccess;

		#endregion

		public void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback)
		{
			InternalVerify(transactionProduct)
				.Then(result =>
				{
					verificationCallback.SafeInvoke(result);
				})
				.Catch(exception =>
				{
					// On a rejected promise the caller still receives a result, marked
					// VerificationError and tagged with ExtraInfo as the transaction id.
					var errorMessage = string.Format("Promise Exception, TransactionId: {0}", transactionProduct.ExtraInfo);
					verificationCallback.SafeInvoke(new VerificationResult(transactionProduct, MideRel.Billing.Misc.PurchaseProgressStateType.VerificationError, errorMessage));
					Exception(exception);
				});
		}

		public void VerifyMultiple(List<TransactionProduct> transactionProducts, Action<List<VerificationResult>> verificationCallback)
		{
			RSG.Promise<VerificationResult>
				.All(transactionProducts.Select(product => InternalVerify(product)).ToArray())
				.Then(results =>
				{
					verificationCallback.SafeInvoke(results.ToList());
				})
				.Catch(exception =>
				{
					// A single rejection makes every product in the batch report
					// VerificationError, including products whose server call succeeded.
					var results = new List<VerificationResult>();
					foreach (var product in transactionProducts)
					{
						var errorMessage = string.Format("Promise Exception, TransactionId: {0}", product.ExtraInfo);
						results.Add(new VerificationResult(product, MideRel.Billing.Misc.PurchaseProgressStateType.VerificationError, errorMessage));
					}
					verificationCallback.SafeInvoke(results);
					Exception(exception);
				});
		}

		private RSG.IPromise<VerificationResult> InternalVerify(TransactionProduct transactionProduct)
		{
			return new RSG.Promise<VerificationResult>((resolve, reject) =>
			{


				// Without a transaction id the server is never contacted, and the product resolves
				// as VerificationError so that batches still complete.
				if (string.IsNullOrEmpty(transactionProduct.ExtraInfo))
				{
					resolve(new MideRel.Billing.Verification.VerificationResult(transactionProduct, MideRel.Billing.Misc.PurchaseProgressStateType.VerificationError, "InfraTransactionID is null or empty"));
					UnityEngine.Debug.LogErrorFormat("InfraTransactionID is null or empty, Unable to ProcessTransaction, ProductId: {0}", transactionProduct.ProductId);
					return;
				}

				MetaServerWrapper.ProcessTransaction(transactionProduct, (Response<ProcessTransactionResponse> response) =>
				{
					if (!response.IsOk || !response.ResponseData.IsOk)
					{
						UnityEngine.Debug.LogErrorFormat("TransactionId: {0}, StatusCode: {1}, Error: {2}", response.ResponseData.TransactionId, response.ResponseData.StatusCode, response.ResponseData.Error);
						// Only an IapFailed status becomes FinishedWithError, and any other
						// failure, including a transport error, becomes VerificationError.
						var purchaseProgressStateType = response.ResponseData.StatusCode == StatusCodeType.IapFailed ?
							MideRel.Billing.Misc.PurchaseProgressStateType.FinishedWithError
							: MideRel.Billing.Misc.PurchaseProgressStateType.VerificationError;
						resolve(new MideRel.Billing.Verification.VerificationResult(transactionProduct, purchaseProgressStateType, response.ResponseData.Error));
					}
					else
					{
						// Listeners run before resolve, so they see the server data before the
						// verification callback does.
						OnProcessTransactionResponseSuccess.SafeInvoke(response.ResponseData);
						resolve(new MideRel.Billing.Verification.VerificationResult(transactionProduct, MideRel.Billing.Misc.PurchaseProgressStateType.VerificationSuccess, string.Empty));
					}
				});

			}).Catch(exception =>
			{
				Exception(exception);
			});
		}
	}
}
