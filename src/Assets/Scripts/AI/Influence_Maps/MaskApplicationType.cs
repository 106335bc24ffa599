/*
 * Ways a mask is applied; Penalty is 2, so MulFinal is 3 and MinCombine 4.
 */
namespace Assets.Scripts.AI.Influence_Maps
{
	public enum MaskApplicationType
	{
		Min,
		Penalty = 2,
		MulFinal,
		MinCombine
	}
}
