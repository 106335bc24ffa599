using MideRel.Billing.Engines;
using MideRel.Billing.Engines.Interfaces;

public class IAPBillingEngineFactory : IBillingEngineFactory
{
	/// <summary>
	/// No platform store is reached here: every platform gets the store stand-in, which answers unpaid.
	/// </summary>
	public IBillingEngine CreatePlatformBillingEngine()
	{
		return new UnpaidStoreBillingEngine();
	}
}
