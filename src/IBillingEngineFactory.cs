/*
 * Creates a platform billing engine through one factory method.
 */
using MideRel.Billing.Engines.Interfaces;

public interface IBillingEngineFactory
{
	IBillingEngine CreatePlatformBillingEngine();
}
