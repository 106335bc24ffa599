// The game's prefabs, built in code as the editor's prefab files held them: the player and bot proxies and
// controllers, the units with their models and abilities, spawnables and projectiles (this file), the city's
// segments and cells (PrefabsCity.cs). Art is a blank placeholder: an empty object where a mesh was.
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.V2;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using UnityEngine;

namespace Host
{
    internal static partial class GamePrefabs
    {
        /// <summary>Every prefab the server spawns and a client rebuilds (the network manager's spawnPrefabs).</summary>
        internal static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();

        private static readonly Dictionary<string, GameObject> Built = new Dictionary<string, GameObject>();

        internal static GameObject Get(string path) => Built[path];

        /// <summary>Sets a serialized field (public or private, declared on the type or a base) as the prefab file did.</summary>
        internal static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>A prefab registered under <paramref name="path"/>: a root kept out of every scene, so its scripts never wake.</summary>
        internal static GameObject Prefab(string path, params Type[] components)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            var go = new GameObject(name);
            Resources.Register(path, go);
            foreach (Type component in components)
            {
                go.AddComponent(component);
            }
            Built[path] = go;
            return go;
        }

        /// <summary>A network prefab: its name is unique (asset ids derive from it) and clients rebuild it.</summary>
        internal static GameObject NetworkPrefab(string path, params Type[] components)
        {
            GameObject go = Prefab(path, components);
            if (go.GetComponent<UnityEngine.Networking.NetworkIdentity>() == null)
            {
                go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            }
            NetworkPrefabs.Add(go);
            return go;
        }

        internal static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (Type component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        internal static void RegisterAll()
        {
            if (Built.Count > 0)
            {
                return;
            }
            // The project's layer collision matrix: a unit's mount detector meets only turrets and vehicles, an army
            // projectile only what stops the army's bullets (buildings and monsters).
            for (int layer = 0; layer < 32; layer++)
            {
                Physics.IgnoreLayerCollision(Layers.MountableDetector, layer, layer != Layers.Buildings && layer != Layers.Vehicles);
                Physics.IgnoreLayerCollision(Layers.ArmyProjectile, layer, (Masks.BulletCollisions & (1 << layer)) == 0);
            }
            // Units walk on the ground without meeting it, so the bots' path grids keep the ground walkable.
            foreach (int unitLayer in new[] { Layers.Monster, Layers.Army, Layers.AirUnits, Layers.Vehicles, Layers.Minions })
            {
                Physics.IgnoreLayerCollision(unitLayer, Layers.Ground);
            }
            RegisterTerrainParameters();
            RegisterUi();
            RegisterAbilities();
            RegisterSpawnables();
            RegisterUnits();
            RegisterPlayers();
            RegisterCity();
            RegisterEffects();
        }

        /// <summary>The effect manager's pooled effects, one blank effect per effect type.</summary>
        internal static readonly List<EffectManager.EffectContainer> Effects = new List<EffectManager.EffectContainer>();

        private static void RegisterEffects()
        {
            foreach (EffectType type in Enum.GetValues(typeof(EffectType)))
            {
                if (type == EffectType.None || Effects.Exists(effect => effect.Type == type))
                {
                    continue;
                }
                bool shield = type == EffectType.PersonalShield || type == EffectType.PersonalShieldMech || type == EffectType.PersonalShieldMonster;
                GameObject go = Prefab("FX/" + type, shield ? typeof(PersonalShieldEffect) : typeof(Assets.Scripts.FX.BaseEffect));
                if (shield)
                {
                    Set(go.GetComponent<PersonalShieldEffect>(), "_singleParticleParticleSystems", new ParticleSystem[0]);
                    Set(go.GetComponent<PersonalShieldEffect>(), "_durationParticleSystems", new ParticleSystem[0]);
                }
                Set(go.GetComponent<Assets.Scripts.FX.BaseEffect>(), "_maxDuration", 1f);
                Effects.Add(new EffectManager.EffectContainer { Type = type, Prefab = go.GetComponent<Assets.Scripts.FX.BaseEffect>() });
            }
        }

        /// <summary>The human proxy (the network manager's playerPrefab) and the bot proxy, each with its controller.</summary>
        private static void RegisterPlayers()
        {
            GameObject humanController = NetworkPrefab("Players/HumanPlayerController", typeof(PlayerControllerServer), typeof(PlayerControllerClient),
                typeof(PlayerNetworkMountableUnitControls), typeof(UnitSelectionControllerServer), typeof(UnitSelectionControllerClient), typeof(PlayerDamageAccumelator));
            GameObject human = NetworkPrefab("Players/HumanPlayerProxy", typeof(PlayerProxy), typeof(LoginController), typeof(CobraPlayerEntity),
                typeof(CobraNetworkInterface), typeof(JoinSquadHandshakeProcess));
            Set(human.GetComponent<PlayerProxy>(), "_controllerPrefab", humanController);

            GameObject botController = NetworkPrefab("Players/BotPlayerController", typeof(PlayerControllerServer), typeof(BotController), typeof(BotSelectionController));
            GameObject bot = NetworkPrefab("Players/BotPlayerProxy", typeof(PlayerProxy), typeof(LoginController));
            Set(bot.GetComponent<PlayerProxy>(), "_controllerPrefab", botController);
        }
    }
}
