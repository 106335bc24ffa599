/*
 * Groups game states: Intermission, Running and UnitSelection count as running, but only Running
 * and UnitSelection allow selecting a unit.
 */
using Assets.Scripts.Types;

public static class GameStateTypeExtensions
{
    public static bool IsRunningState(this GameStateType gameStateType)
    {
        return gameStateType == GameStateType.Intermission || gameStateType == GameStateType.Running ||
               gameStateType == GameStateType.UnitSelection;
    }

    public static bool IsCanSelectUnitState(this GameStateType gameStateType)
    {
        return gameStateType == GameStateType.Running || gameStateType == GameStateType.UnitSelection;
    }
}
