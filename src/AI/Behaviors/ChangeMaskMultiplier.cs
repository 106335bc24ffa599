/*
 * Pushes configured influence-mask multipliers into the unit's InfluenceMapDirectives on each
 * tick. Entries equal to ORIGINAL_VALUE (-1) restore the multiplier recorded in OnAwake.
 * _originalMultipliers is index-aligned with MaskMultipliers, so that array must keep its length
 * after awake.
 */
using Assets.Scripts.AI;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace AI.Behaviors
{
    public class ChangeMaskMultiplier : Action
    {
        public SharedMaskMultiplayerArray MaskMultipliers;
        public SharedBool ContinueRunningOnSuccess;
	    
	    public const float ORIGINAL_VALUE = -1;

	    private float[] _originalMultipliers;
	    private InfluenceMapDirectives _directives;

	    public override void OnAwake()
	    {
		    _directives = GetComponent<InfluenceMapDirectives>();

		    _directives.UpdateMultiplier(Assets.Scripts.AI.Influence_Maps.MaskType.DefensePointPosition, 0);
		    
		    // These values are recorded after the zeroing above, so a DefensePointPosition entry
		    // set to ORIGINAL_VALUE restores 0.
		    _originalMultipliers = new float[MaskMultipliers.Value.Length];
		    for (var i=0; i<MaskMultipliers.Value.Length; i++)
		    {
			    _originalMultipliers[i] = _directives.GetMultiplier(MaskMultipliers.Value[i].Type);
		    }
	    }

	    public override TaskStatus OnUpdate()
	    {
		    for (var i = 0; i < MaskMultipliers.Value.Length; i++)
		    {
			    _directives.UpdateMultiplier(MaskMultipliers.Value[i].Type,
				    MaskMultipliers.Value[i].Multiplier == ORIGINAL_VALUE ? _originalMultipliers[i] : MaskMultipliers.Value[i].Multiplier);
		    }

		    // Returning Running makes the multipliers get re-applied every tick.
		    return ContinueRunningOnSuccess.Value ? TaskStatus.Running : TaskStatus.Success;
	    }
    }
}
