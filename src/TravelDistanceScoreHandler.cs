/*
 * Rewards a unit for reaching new ground along x in its set direction. It keeps the farthest
 * whole-unit x reached so far, and on each frame that passes that mark it adds the distance gained
 * times the distance modifier.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TravelDistanceScoreHandler : BaseScoreHandler
{
    // Enums
    public enum TravelDirectionType
    {
        Left,
        Right
    }

    // Fields
    [SerializeField] TravelDirectionType _travelDirection;
    int _maxTravel;

    // Methods
    public override void OnStartServer()
    {
        base.OnStartServer();
        _maxTravel = (int)transform.position.x;
    }

    [Server]
    void Update()
    {
        // The int cast truncates. Example for Right: a start x of 3.7 sets the mark to 3, and
        // moving to 5.2 reads 5, so 2 units are scored and 5 becomes the new mark. Moving back
        // earns nothing until x passes 5 again.
        var xPosition = (int) transform.position.x;

        switch (_travelDirection)
        {
            case TravelDirectionType.Left:
                if (xPosition >= _maxTravel)
                {
                    return;
                }
                break;
            case TravelDirectionType.Right:
                if (xPosition <= _maxTravel)
                {
                    return;
                }
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        var finalDistanceToShow = (uint)Mathf.Abs(xPosition - _maxTravel);
        _maxTravel = xPosition;

        IncreaseScore(finalDistanceToShow * ScoreManager.DistanceTravelledScoreModifier, null);
    }
}
