namespace Cobra.Scripts.UI.Store
{
    /// <summary>
    /// What a store item is paid with: coins (cash), gems, or real money through the platform store (iap).
    /// </summary>
    public enum StoreItemCurrencyType
    {
        Cash,
        Gems,
        Iap
    }
}
