/*
 * Holds a match's timing and bot settings in one scene-wide singleton. Inspector values give the
 * defaults, and UpdateConfig or UpdatePlayerRespawnTime overwrite some of them at run time.
 * InternalInit turns on per-objective respawn deduction and sets a default monster health formula
 * before any server values arrive. PlayerRespawnTime combines the stored base time with the
 * deduction held by GameProgressionManager, so its result can change as the game progresses even
 * when no setter is called.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Objects;
using UnityEngine;

public class GlobalConfigManager : MonoSingleton<GlobalConfigManager>
{
    [SerializeField] private bool _isSegmentTestMode;
    [SerializeField] private float _networkViewAreaRefreshRate = 0.05f;
    [Tooltip("The time in seconds to wait before spawning initial units")]
    [SerializeField] private int _initialUnitSelectionTime = 10;
    [Tooltip("The amount of seconds it takes for a dead player to respawn")]
    [Range(0, 20)]
    [SerializeField] private int _playerRespawnTime = 10;
    [Tooltip("The amount of seconds before showing unit selection to army, after defense point is destroyed")]
    [Range(0, 20)]
    [SerializeField] private float _defensePointDestructionAnimationDelay = 10f;
    [Tooltip("The amount of seconds to delay spawning an army unit (as opposed to monster unit). this is used to show army units the monster spawning")]
    [Range(0, 20)]
    [SerializeField] private float _armyUnitSpawnDelay = 2.0f;
    [Tooltip("The random percentage to apply to the above spawn delay")]
    [Range(0, 1)]
    [SerializeField] private float _armyUnitSpawnDelayRandomPercentage = 0.2f;

    [Range(10, 600)]
    [Tooltip("Round time in seconds (also amount of time to add each additional segment if any)")]
    [SerializeField] private int _roundTime = 60;

    [Tooltip("The time in seconds to wait after the monster has died before continuing the game")]
    [SerializeField] private int _roundOverTime = 10;

    [Tooltip("The time in seconds to delay the round over screen (and the start of a new round) when monsters win")]
    [SerializeField] private float _roundOverDelayMonstersWon = 10f;

    [Tooltip("The time in seconds to delay the round over screen (and the start of a new round) when army wins")]
    [SerializeField] private float _roundOverDelayArmyWon = 10f;

    [Range(0, 8)]
    [Tooltip("The time in seconds to give army units invulnerability when spawning")]
    [SerializeField] private int _armySpawnInvulnerabilityTime = 3;
    
    public float NetworkViewAreaRefreshRate { get { return _networkViewAreaRefreshRate; } }

    /// <summary>
    /// When deduction is on and a progression manager exists, the base time is reduced by that
    /// manager's current deduction (for example, 10 minus 3 gives 7); otherwise the base time is
    /// returned unchanged.
    /// </summary>
    public int PlayerRespawnTime
    {
        get
        {
            if (DeductRespawnTimePerObjectiveDestroyed && GameProgressionManager.Instance != null)
            {
                return _playerRespawnTime - GameProgressionManager.Instance.RespawnTimeDeduction;
            }
           
            return _playerRespawnTime;
        }
    }

    public float ArmyUnitSpawnDelay { get { return _armyUnitSpawnDelay; } }
    
    public float ArmyUnitSpawnDelayRandomPercentage { get { return _armyUnitSpawnDelayRandomPercentage; } }
    
    public int InitialUnitSelectionTime
    {
        get { return _initialUnitSelectionTime; }
        set { _initialUnitSelectionTime = value; }
    }

    public float DefensePointDestructionAnimationDelay { get { return _defensePointDestructionAnimationDelay; } }
    
    public string MonsterHealthFormula { get; private set; }

    public int ArmySpawnInvulnerabilityTime { get { return _armySpawnInvulnerabilityTime; } }

    /// <summary>
    /// Set to true in InternalInit, then replaced by UpdateConfig or UpdatePlayerRespawnTime; only
    /// PlayerRespawnTime reads it.
    /// </summary>
    private bool DeductRespawnTimePerObjectiveDestroyed { get; set; }

    public int RoundOverTime
    {
        get { return _roundOverTime; }
        set { _roundOverTime = value; }
    }
    
    public float RoundOverDelayMonstersWon { get { return _roundOverDelayMonstersWon; } }

    public float RoundOverDelayArmyWon { get { return _roundOverDelayArmyWon; } }

    public int RoundTime
    {
        get { return _roundTime; }
        set { _roundTime = value; }
    }

    public bool IsSegmentTestMode
    {
        get { return _isSegmentTestMode; }
    }

    /// <summary>
    /// Keyed by string; UpdateConfig fills it from the server parameters, or from
    /// ServerParams.Fallback whenever the server sends none.
    /// </summary>
    public Dictionary<string, BotParameters[]> BotParameters { get; set; }

    /// <summary>
    /// With null parameters, or when the game server configuration asks for local meta variables,
    /// only the bot table is set, from the fallback, and all timings and the formula keep their
    /// current values.
    /// </summary>
    public void UpdateConfig(ServerParams parameters)
    {
        if (parameters == null || StaticConfigurationManager.GameServerConfiguration.UseLocalMetaVariables)
        {
            BotParameters = ServerParams.Fallback.BotParameters;
            return;
        }

        RoundTime = parameters.RoundTime;
        InitialUnitSelectionTime = parameters.UnitSelectionTime;
        RoundOverTime = parameters.RoundOverTime;
        // Writes the field directly, and the deduction flag set two lines below decides how
        // PlayerRespawnTime later adjusts it.
        _playerRespawnTime = parameters.PlayerRespawnTime;
        MonsterHealthFormula = parameters.MonsterLifeFormula;
        DeductRespawnTimePerObjectiveDestroyed = parameters.DeductRespawnTimePerObjectiveDestroyed;
        this.BotParameters = parameters.BotParameters ?? ServerParams.Fallback.BotParameters;
    }

    /// <summary>
    /// The deduction flag defaults to false here, so a call that omits it turns off the
    /// per-objective reduction even if InternalInit or UpdateConfig had turned it on.
    /// </summary>
    public void UpdatePlayerRespawnTime(int playerRespawnTime, bool deductRespawnTimePerObjectiveDestroyed = false)
    {
        DeductRespawnTimePerObjectiveDestroyed = deductRespawnTimePerObjectiveDestroyed;
        _playerRespawnTime = playerRespawnTime;
    }

    protected override void InternalInit()
    {
        DeductRespawnTimePerObjectiveDestroyed = true;
        // Default template used until UpdateConfig supplies the server's formula.
        MonsterHealthFormula = "{BASE}* (({ARENA} - 1) / 10 + 1)";
    }

    protected override void InternalOnDestroy() { }
}
