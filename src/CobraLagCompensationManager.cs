using System.Collections.Generic;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Types;
using UnityEngine;


/// <summary>
/// Holds the data related to lag compensation in the game.
/// Mainly allows for the changing of the scene state to reflect persisted information in time.
/// </summary>
public static class CobraLagCompensationManager
{
    public delegate void LagCompensationLogicDelegate(bool didLagCompensate);

    /// <summary>
    /// Executes the given lagCompensatedLogic, inside the lagCompensatedLogic all objects that have a <see cref="CobraLagCompensationEntity"/>
    /// attached to them, and are of the requested team are rewound to their position in time according to the client's
    /// render frame and frame lerp.
    /// </summary>
    /// <param name="unitMetaTypeToRewind">The team the unit to rewind needs to belong to.</param>
    /// <param name="input">The object that holds the client render frame and frame interpolation information.</param>
    /// <param name="lagCompensatedLogic">The code that will be executed for the lag compensated time, it receives a
    /// flag that tells if actually a lag compensation was executed or was not possible because of a missing input.</param>
    /// <param name="addedDelay">Delay to compensate on top of the client side interpolation</param>
    /// <seealso cref="Assets.Scripts.Networking.V2.Player.PlayerInputCommandInput"/>
    public static void ApplyLagCompensation(UnitMetaType unitMetaTypeToRewind, PlayerInputCommandInput input, LagCompensationLogicDelegate lagCompensatedLogic, float addedDelay = 0f)
    {
        if (lagCompensatedLogic == null)
        {
            Debug.LogWarning("ApplyLagCompensation called with null logic");
            return;
        }

        if (input == null)
        {
            lagCompensatedLogic(false);
            return;
        }

        int clientRenderFrame = input.ClientRenderFrame;
        // The added delay is turned into frames; for example interpolation 0.5 plus 0.03 s at a
        // 0.02 s step gives 2.0.
        var lerpPercent = input.ClientFrameInterpolationAmount + addedDelay/Time.fixedDeltaTime;
        // Whole frames carry into the render frame, so 2.0 becomes frame plus two with a lerp of
        // 0.
        while (lerpPercent >= 1f)
        {
            lerpPercent -= 1f;
            clientRenderFrame++;
        }

        // The lerp is clamped to 0 to 1 later inside the entity.
        lerpPercent += addedDelay;

        var lagCompensations = new List<LagCompensationToken>();
        foreach (var unit in UnitManager.AllUnits)
        {
            // Human rewinds only army units and Monster rewinds only non-army units; any other
            // type rewinds both.
            if ((unitMetaTypeToRewind == UnitMetaType.Human && !unit.IsArmy) || (unitMetaTypeToRewind == UnitMetaType.Monster && unit.IsArmy))
            {
                continue;
            }

            if (unit.LagCompensationEntity == null)
            {
                continue;
            }

            var lagCompensation = unit.LagCompensationEntity.TryLagCompensateToClientTime(clientRenderFrame, lerpPercent);
            if (lagCompensation == null)
            {
                continue;
            }

            lagCompensations.Add(lagCompensation);
        }

        // Logic runs with true even when no unit could be rewound; false is passed only when the
        // input is missing.
        lagCompensatedLogic(true);

        // Every rewound unit is restored after the logic, so the logic must not keep those rewound
        // positions.
        foreach (var lagCompensation in lagCompensations)
        {
            lagCompensation.Revert();
        }
    }
}
