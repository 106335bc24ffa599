/*
 * Plain data holder that pairs an in-progress purchase's transaction id with its store package and
 * with what triggered the purchase.
 */
using Analytics.Events.Objects;
using Assets.Scripts.Networking.Meta.Objects.Store;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Billing
{
	[Skip]
	public class InprogressIAPTransactionData
	{
		public string TransactionId { get; set; }

		public IapStorePackageData IapStorePackageData { get; set; }

		public TriggeredByData TriggeredByData { get; set; }
	}
}
