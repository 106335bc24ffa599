/*
 * Keeps an artillery unit in artillery mode once its abilities are registered. On the server the
 * all-abilities event is hooked when the unit starts with a player controller. On a client that
 * flags the unit as player-owned, the same handler runs at once if abilities are already synced,
 * or waits for the event otherwise.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Networking;
using Beebyte.Obfuscator;
using Newtonsoft.Json;
using UnityEngine.Networking;

[JsonObject(MemberSerialization.OptIn)][Skip]
public class Artillery : BaseUnit
{
    protected override bool ShouldArtilleryModeMoveToClosestMonster { get { return false; } }

    public override void FlagAsPlayerOwnedUnit()
    {
        base.FlagAsPlayerOwnedUnit();

        // The server does its hookup in OnStartServerWithPlayerController, so only clients
        // continue past this point.
        if (WelrenexNetworkManager.IsServer)
        {
            return;
        }

        // If abilities are already synced the handler is called directly; otherwise it runs when
        // the event fires.
        if (AreAbilitiesSynced())
        {
            OnAllAbilitiesRegistered();
        }
        else
        {
            AllAbilitiesRegistered += OnAllAbilitiesRegistered;
        }
    }

    private void TrySetArtilleryMode()
    {
        AbilityRegisteredHandler((ability, i) =>
            {
                if (ability.GetComponentsInChildren<IArtilleryWeapon>() == null)
                {
                    return;
                }
                SetArtilleryMode(true);
            });
    }

    protected override void OnStartServerWithPlayerController()
    {
        base.OnStartServerWithPlayerController();
        AllAbilitiesRegistered += OnAllAbilitiesRegistered;
    }

    private void OnAllAbilitiesRegistered()
    {
        TrySetArtilleryMode();
    }

    public override void SetArtilleryMode(bool isArtilleryMode)
    {
        // The argument is ignored and true is always passed on, so this call cannot take the unit
        // out of artillery mode.
        base.SetArtilleryMode(true);
    }
    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        var dirty = false;
        var retVal = base.OnSerialize(writer, forceAll);

        return dirty | retVal;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);

    }
}
