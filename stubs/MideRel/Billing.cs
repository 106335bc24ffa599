// Stand-in for the maker's billing library (MideRel.Billing), written from this project's callers: the
// manager walks a purchase through the store engine, the game's verifier and the consume step, and
// reports each step. The only engine here is a store stand-in that answers unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using MideRel.Billing.BillingEventArgs;
using MideRel.Billing.Engines.Interfaces;
using MideRel.Billing.Misc;
using MideRel.Billing.ProductObject;
using MideRel.Billing.Verification;
using MideRel.Billing.Verification.Interfaces;

namespace MideRel.Billing.Misc
{
    public enum PurchaseProgressStateType
    {
        InitiatePurchase,
        PurchaseAuth,
        PurchaseStart,
        PurchaseSuccessful,
        PurchaseCanceled,
        PurchaseError,
        PurchaseConsumeSuccess,
        PurchaseConsumeError,
        VerificationSuccess,
        VerificationError,
        VerificationFailed,
        FinishedWithError
    }
}

namespace MideRel.Billing.ProductObject
{
    /// <summary>One purchase: the store's product and transaction, its receipt, and the game's transaction id (ExtraInfo).</summary>
    public class TransactionProduct
    {
        public string ProductId { get; set; }
        public string TransactionId { get; set; }
        public string ExtraInfo { get; set; }
        public string ReceiptData { get; set; }
        public string ReceiptSignature { get; set; }
    }

    public class StoreProductDetails
    {
        public string ProductId { get; set; }
        public decimal Price { get; set; }
        public string PriceCurrencyCode { get; set; }
        public string FormattedPrice { get; set; }
    }
}

namespace MideRel.Billing.BillingEventArgs
{
    public class InitializationCompleteEventArgs
    {
    }

    public class ProductListUpdatedEventArgs
    {
        public ProductListUpdatedEventArgs(List<StoreProductDetails> storeProductDetailList)
        {
            StoreProductDetailList = storeProductDetailList;
        }

        public List<StoreProductDetails> StoreProductDetailList { get; private set; }
    }

    public class PurchaseProgressEventArgs
    {
        public PurchaseProgressEventArgs(PurchaseProgressStateType progressState, TransactionProduct transactionProduct, string errorMessage)
        {
            ProgressState = progressState;
            TransactionProduct = transactionProduct;
            ErrorMessage = errorMessage;
        }

        public PurchaseProgressStateType ProgressState { get; private set; }
        public TransactionProduct TransactionProduct { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}

namespace MideRel.Billing.Verification
{
    public class VerificationResult
    {
        public VerificationResult(TransactionProduct transactionProduct, PurchaseProgressStateType state, string message)
        {
            TransactionProduct = transactionProduct;
            State = state;
            Message = message;
        }

        public TransactionProduct TransactionProduct { get; private set; }
        public PurchaseProgressStateType State { get; private set; }
        public string Message { get; private set; }
    }
}

namespace MideRel.Billing.Verification.Interfaces
{
    /// <summary>Decides whether a paid purchase is genuine before it is consumed.</summary>
    public interface IVerifier
    {
        void Verify(TransactionProduct transactionProduct, Action<VerificationResult> verificationCallback);
    }
}

namespace MideRel.Billing.Engines.Interfaces
{
    /// <summary>A platform store.</summary>
    public interface IBillingEngine
    {
        List<StoreProductDetails> GetProducts(List<string> productIds);

        /// <summary>Asks the store to charge the player; PurchaseSuccessful (with the receipt filled in), PurchaseCanceled or PurchaseError.</summary>
        PurchaseProgressStateType Purchase(TransactionProduct product);

        /// <summary>Tells the store the purchase was delivered; false if it refused.</summary>
        bool Consume(TransactionProduct product);
    }
}

namespace MideRel.Billing.Engines
{
    /// <summary>
    /// The store stand-in: it lists each product at no price and answers every purchase with
    /// PurchaseOutcome, which stays PurchaseCanceled unless a test sets it.
    /// </summary>
    public class UnpaidStoreBillingEngine : IBillingEngine
    {
        public static PurchaseProgressStateType PurchaseOutcome = PurchaseProgressStateType.PurchaseCanceled;

        public List<StoreProductDetails> GetProducts(List<string> productIds)
        {
            return productIds.Select(id => new StoreProductDetails { ProductId = id, PriceCurrencyCode = "USD", FormattedPrice = "$0.00" }).ToList();
        }

        public PurchaseProgressStateType Purchase(TransactionProduct product)
        {
            if (PurchaseOutcome == PurchaseProgressStateType.PurchaseSuccessful)
            {
                product.TransactionId = Guid.NewGuid().ToString();
                product.ReceiptData = product.ProductId + ":" + product.TransactionId;
            }
            return PurchaseOutcome;
        }

        public bool Consume(TransactionProduct product)
        {
            return PurchaseOutcome == PurchaseProgressStateType.PurchaseSuccessful;
        }
    }
}

namespace MideRel.Billing
{
    public class PurchaseRequest
    {
        public PurchaseRequest(string productId, string transactionId)
        {
            ProductId = productId;
            TransactionId = transactionId;
        }

        public string ProductId { get; private set; }

        /// <summary>The game's own transaction id; it comes back as TransactionProduct.ExtraInfo.</summary>
        public string TransactionId { get; private set; }
    }

    public class BillingManager
    {
        private IVerifier _verifier;
        private IBillingEngine _engine;

        public event Action<PurchaseProgressEventArgs> ProductProgressUpdatedEvent;
        public event Action<ProductListUpdatedEventArgs> ProductListUpdatedEvent;

        public bool IsBillingInitialized { get; private set; }

        public List<StoreProductDetails> AvailableProducts { get; private set; } = new List<StoreProductDetails>();

        public void Initialize(IVerifier verifier, Action<InitializationCompleteEventArgs> initializationComplete, IBillingEngine engine)
        {
            _verifier = verifier;
            _engine = engine;
            IsBillingInitialized = true;
            initializationComplete?.Invoke(new InitializationCompleteEventArgs());
        }

        public void UpdateProductList(List<string> productIds)
        {
            AvailableProducts = _engine.GetProducts(productIds);
            ProductListUpdatedEvent?.Invoke(new ProductListUpdatedEventArgs(AvailableProducts));
        }

        /// <summary>
        /// Store purchase, then the verifier, then consume. A verifier's FinishedWithError closes the
        /// store transaction and is reported as PurchaseConsumeError.
        /// </summary>
        public void PurchaseProduct(PurchaseRequest request)
        {
            var product = new TransactionProduct { ProductId = request.ProductId, ExtraInfo = request.TransactionId };
            Report(PurchaseProgressStateType.InitiatePurchase, product, string.Empty);
            Report(PurchaseProgressStateType.PurchaseStart, product, string.Empty);
            var purchaseState = _engine.Purchase(product);
            Report(purchaseState, product, string.Empty);
            if (purchaseState != PurchaseProgressStateType.PurchaseSuccessful)
            {
                return;
            }
            _verifier.Verify(product, result =>
            {
                if (result.State == PurchaseProgressStateType.FinishedWithError)
                {
                    _engine.Consume(product);
                    Report(PurchaseProgressStateType.PurchaseConsumeError, product, result.Message);
                    return;
                }
                Report(result.State, product, result.Message);
                if (result.State == PurchaseProgressStateType.VerificationSuccess)
                {
                    Report(_engine.Consume(product) ? PurchaseProgressStateType.PurchaseConsumeSuccess : PurchaseProgressStateType.PurchaseConsumeError, product, string.Empty);
                }
            });
        }

        private void Report(PurchaseProgressStateType state, TransactionProduct product, string errorMessage)
        {
            ProductProgressUpdatedEvent?.Invoke(new PurchaseProgressEventArgs(state, product, errorMessage));
        }
    }
}
