/*
 * Rescales a monster's health on the server from the players' average arena and from how far
 * players outnumber live monsters. On server start it records the unscaled starting life and the
 * current counts, subscribes to count-change events, and recomputes at once. Each later event
 * updates one count and recomputes. Base life comes from a configured formula with {BASE} and
 * {ARENA} substituted, falling back to a fixed formula on failure, and health keeps its ratio to
 * the new maximum.
 */
using System;
using System.Globalization;
using System.Linq;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Utils;
using Newtonsoft.Json;
using UnityEngine;

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
public class MonsterDynamicLife : UnityEngine.Networking.NetworkBehaviour
{
    [Newtonsoft.Json.JsonProperty]
    [UnityEngine.Range(0f, 2f)]
    [UnityEngine.SerializeField]
    private float _lifePercentAdditionPerArmyUnit = 0.1f;

    private BaseMonster _monster;

    private int _currentPlayerAmount;

    private int _currentMonsterAmount;

    /// <summary>
    /// Unscaled starting life, so every recalculation starts from this value rather than from a
    /// later StartingLife.
    /// </summary>
    private float _originalStartingLife;

    private const string AverageArenaParameter = "{ARENA}";

    private const string BaseMonsterHealthParameter = "{BASE}";

    /// <summary>
    /// Used when the configured formula is null or fails; with base 1000 and arena 4 it reads 1000
    /// × (3 / 10 + 1) = 1300 under ordinary division.
    /// </summary>
    public const string FallbackLifeFormula = "{BASE}* (({ARENA} - 1) / 10 + 1)";

    private static readonly Assets.Scripts.Utils.ExpressionParser Parser = new Assets.Scripts.Utils.ExpressionParser();

	public override void OnStartClient()
    {
        base.OnStartClient();
        // Only a peer that is also the server keeps this component.
        if (!base.isServer)
        {
            UnityEngine.Object.Destroy(this);
        }
    }

    private void OnDestroy()
    {
        if (MonsterSpawnManager.Instance)
        {
            MonsterSpawnManager.Instance.MonsterAmountChanged -= this.OnMonsterAmountChanged;
        }
        if (WelrenexNetworkManager.Instance)
        {
            WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged -= this.OnConnectedPlayerAmountChanged;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        this._monster = base.GetComponent<BaseMonster>();
        // The counts and the base life are stored before subscribing and recomputing, because
        // ChangeMonsterHealth reads them.
        this._originalStartingLife = this._monster.Damageable.StartingLife;
        this._currentPlayerAmount = WelrenexNetworkManager.Instance.ConnectedPlayerAmount;
        this._currentMonsterAmount = MonsterSpawnManager.Instance.CountAliveMonsters();
        MonsterSpawnManager.Instance.MonsterAmountChanged += this.OnMonsterAmountChanged;
        WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged += this.OnConnectedPlayerAmountChanged;
        this.ChangeMonsterHealth();
    }

    [UnityEngine.Networking.ServerAttribute]
    private void OnMonsterAmountChanged(int newMonsterAmount)
    {
        // Server-only guard: on a client the call logs a warning and changes nothing.
        if (!UnityEngine.Networking.NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterDynamicLife::OnMonsterAmountChanged(System.Int32)' called on client");
            return;
        }
        this._currentMonsterAmount = newMonsterAmount;
        this.ChangeMonsterHealth();
    }

    [UnityEngine.Networking.ServerAttribute]
    private void OnConnectedPlayerAmountChanged(int newPlayerAmount)
    {
        if (!UnityEngine.Networking.NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterDynamicLife::OnConnectedPlayerAmountChanged(System.Int32)' called on client");
            return;
        }
        this._currentPlayerAmount = newPlayerAmount;
        this.ChangeMonsterHealth();
    }

    [UnityEngine.Networking.ServerAttribute]
    private void ChangeMonsterHealth()
    {
        if (!UnityEngine.Networking.NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterDynamicLife::ChangeMonsterHealth()' called on client");
            return;
        }
        float baseLife = this.CalculateMonsterBaseLifeByAveragePlayerArena();
        // Surplus is players minus monsters minus one, e.g. 5 players and 1 monster give 3; a
        // negative result is clamped to 0.
        int value = this._currentPlayerAmount - this._currentMonsterAmount - 1;
        int armyUnitCount = UnityEngine.Mathf.Clamp(value, 0, int.MaxValue);
        float lifeMultiplier = 1f + this._lifePercentAdditionPerArmyUnit * (float)armyUnitCount;
        float lifeRatio = this._monster.Damageable.LifeRatio;
        float maxLife = lifeMultiplier * baseLife;
        // Current health keeps its ratio: base 1300, multiplier 1.3 and half health give a maximum
        // of 1690 and health of 845.
        float amount = maxLife * lifeRatio;
        this._monster.Damageable.SetHealth(amount, maxLife);
    }

    private float CalculateMonsterBaseLifeByAveragePlayerArena()
    {
        // With no human players, the unscaled starting life is used directly.
        if (ServerPlayerManager.HumanPlayersCount <= 0)
        {
            return this._originalStartingLife;
        }
        // The arena average is clamped to 1–10, e.g. arenas 2 and 15 average 8.5, while a single
        // arena 12 becomes 10.
        float averageArena = UnityEngine.Mathf.Clamp((float)ServerPlayerManager.AllHumanPlayers.Average((Assets.Scripts.Player.Controller.PlayerControllerServer player) => player.PlayerArena), 1f, 10f);
        return this.CalculateBaseMonsterLife(this._originalStartingLife, averageArena);
    }

    private float CalculateBaseMonsterLife(float baseValue, float averageArena)
    {
        float result = 0f;
        try
        {
            string monsterHealthFormula = MonoSingleton<GlobalConfigManager>.instance.MonsterHealthFormula;
            if (monsterHealthFormula == null)
            {
                UnityEngine.Debug.LogError("Formula is null");
                // A null formula is thrown so that the catch below applies the fallback formula.
                throw new System.NullReferenceException(monsterHealthFormula);
            }
            result = MonsterDynamicLife.CalculateFormula(monsterHealthFormula, baseValue, averageArena, result);
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("Got exception while trying to calculate monster base life, fallbacking to default formula: " + ex);
            result = MonsterDynamicLife.CalculateFormula(FallbackLifeFormula, baseValue, averageArena, result);
        }
        return result;
    }

    private static float CalculateFormula(string formula, float baseValue, float averageArena, float result)
    {
        // Invariant culture keeps '.' as the decimal separator, so the parser always sees 8.5 and
        // not a locale form such as 8,5.
        formula = formula.Replace(AverageArenaParameter, averageArena.ToString(CultureInfo.InvariantCulture));
        // Base life is rounded to two decimals first, e.g. 1234.567 becomes 1234.57.
        formula = formula.Replace(BaseMonsterHealthParameter, System.Math.Round(baseValue, 2).ToString(CultureInfo.InvariantCulture));
        result = MonsterDynamicLife.Parser.Evaluate(formula);
        return result;
    }

    [UnityEngine.Networking.ServerAttribute]
    public void SetRevivedMonsterRelativeHealth(float relativeHealth)
    {
        if (!UnityEngine.Networking.NetworkServer.active)
        {
            UnityEngine.Debug.LogWarning("[Server] function 'System.Void MonsterDynamicLife::SetRevivedMonsterRelativeHealth(System.Single)' called on client");
            return;
        }
        // Health becomes a fraction of StartingLife, e.g. 0.5 of 1690 gives 845; no maximum is
        // passed here.
        this._monster.Damageable.SetHealth(this._monster.Damageable.StartingLife * relativeHealth);
    }

	private void UNetVersion()
	{
	}

	public override bool OnSerialize(UnityEngine.Networking.NetworkWriter writer, bool forceAll)
	{
		bool flag = default(bool);
		// No state is synced, so nothing is written and the object never reports itself dirty.
		return flag;
	}

	public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader, bool initialState)
	{
	}
}
