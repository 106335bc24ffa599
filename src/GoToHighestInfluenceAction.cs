/*
 * Whenever the seeker is idle, seeks the highest-influence node of the directives' map and moves
 * through GoToTarget; a null node keeps any existing path.
 */
using Assets.Scripts.AI.Influence_Maps;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class GoToHighestInfluenceAction : GoToTarget
{
    public override TaskStatus OnUpdate()
    {
        if (PathSeeker.IsDone())
        {
            var highestNode = Directives.InfluenceMap.GetNodeWithHighestInfluence();
            if (highestNode != null)
            {
                SeekTarget((Vector3) highestNode.position);
            }
        }

        return base.OnUpdate();
    }
}
