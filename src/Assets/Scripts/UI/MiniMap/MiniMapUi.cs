/*
 * Builds the client's minimap and keeps its indicators in step with the current segment and with
 * visible units. Segment spawn and reconnect events call InitializeMap, which destroys the
 * previous segment's building, spawn-area and capture-point indicators, loads the segment's map
 * sprite (which sets the map size), computes the segment's world rect, creates new segment
 * indicators and passes the new size and rect to the unit indicators, which persist across
 * segments. Unit indicators are created on demand when a unit becomes visible. List-tracked
 * indicators leave their list through their Destroyed event; disconnect destroys all indicators
 * and hides the map, and a process that is not a client destroys this object when the server
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Bonus;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using UI.MiniMap;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.MiniMap
{
    public class MiniMapUi : MonoBehaviour
    {
        /// <summary>
        /// Resources path format; {0} is replaced by the segment name in LoadMapSprite.
        /// </summary>
        private const string SEGMENT_MAP_SPRITE_PATH = "UI/MiniMap/Maps/{0}";

        [SerializeField]
        private CanvasGroup _canvasGroup;
        [Tooltip("The container holding all of the unit indicators")]
        [SerializeField]
        private RectTransform _unitIndicatorsContainer;
        [Tooltip("The target image to which we load the segment map image")]
        [SerializeField]
        private Image _segmentMapImage;

        /// <summary>
        /// World rect of the active segment, computed by UpdateSegmentRect and handed to each
        /// indicator's Setup along with the map size.
        /// </summary>
        private Rect _activeSegmentRect;
        /// <summary>
        /// Unit indicators are cleared only by Cleanup, not by TryCleanupPreviousSegment, so they
        /// survive segment changes.
        /// </summary>
        private readonly List<MiniMapUnitIndicator> _miniMapUnitIndicators = new List<MiniMapUnitIndicator>();
        private readonly List<MiniMapBuildingIndicator> _miniMapBuildingIndicators = new List<MiniMapBuildingIndicator>();
        private readonly List<MiniMapSpawnAreaIndicator> _miniMapSpawnAreaIndicators = new List<MiniMapSpawnAreaIndicator>();
        private readonly List<MiniMapCapturePointIndicator> _miniMapCapturePointIndicators = new List<MiniMapCapturePointIndicator>();

        /// <summary>
        /// The map size is the container's sizeDelta; setting it resizes the container that holds
        /// every indicator.
        /// </summary>
        protected Vector2 MiniMapSize
        {
            get { return _unitIndicatorsContainer.sizeDelta; }
            set { _unitIndicatorsContainer.sizeDelta = value; }
        }

        private void Awake()
        {
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
        }

        private void Start()
        {
            UnitManager.UnitVisibilityChanged += OnUnitVisibilityChanged;
            NetworkedSegmentManager.PostSegmentSpawnClient += OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer += OnPostSegmentSpawnServer;
            NetworkedSegmentManager.ClientReconnectedDuringSameRound += OnClientReconnectedDuringSameRound;
            WelrenexNetworkManager.ClientDisconnectedFromServer += OnClientDisconnectedFromServer;
        }

        public MiniMapUnitIndicator GetUnitMiniMapIndicator(UnitType unitType)
        {
            // Returns the first indicator whose unit has this type, or null when there is none.
            return _miniMapUnitIndicators.FirstOrDefault(x => x.BaseUnit.Type == unitType);
        }

        public void SetVisibility(bool isActive)
        {
            // Changes only the canvas alpha; indicators keep existing and updating.
            _canvasGroup.alpha = isActive ? 1 : 0;
        }

        private void OnClientReconnectedDuringSameRound()
        {
            // A mid-round reconnect rebuilds the map from the current segment name.
            InitializeMap(SegmentManager.CurrentSegmentName);
        }

        private void OnPostSegmentSpawnServer()
        {
            // Only a server that is also a client builds the map here; a pure server returns.
            if (!WelrenexNetworkManager.IsClient)
            {
                return;
            }

            InitializeMap(SegmentManager.CurrentSegmentName);
        }

        private void OnPostSegmentSpawnClient(string segmentName, Vector3 center, Vector3 extents)
        {
            InitializeMap(segmentName);
        }

        private void OnClientDisconnectedFromServer()
        {
            Cleanup();
        }

        /// <summary>
        /// Unsubscribes the static events so a destroyed minimap receives no further calls.
        /// </summary>
        private void OnDestroy()
        {
            ClearEventListeners();
        }

        private void OnServerStarted()
        {
            // A host keeps the minimap; only a process that is not a client destroys it.
            if (WelrenexNetworkManager.IsClient)
            {
                return;
            }

            //This is not meant to destroy itself only run on the client
            Destroy(gameObject);
        }

        private void OnUnitVisibilityChanged(BaseUnit baseUnit, bool isVisible)
        {
            // Returns for hide events, minions, dead units, and army units while the local player
            // controls a monster; && binds tighter than ||, so the last three lines form one
            // condition.
            if (!isVisible ||
                baseUnit.IsMinion ||
                !baseUnit.Damageable.IsAlive ||
                PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null &&
                PlayerControllerClient.Me.Unit.Type.IsUnitTypeMonster() && baseUnit.Type.IsArmyUnitType())
            {
                return;
            }

            // A unit that becomes visible again reuses its existing indicator instead of getting a
            // second one.
            MiniMapUnitIndicator miniMapUnitIndicator = _miniMapUnitIndicators.FirstOrDefault(x => x.BaseUnit == baseUnit);
            if (miniMapUnitIndicator != null)
            {
                miniMapUnitIndicator.Show();
                return;
            }

            // Defaults to Army; a monster becomes Monster if it is an Aztec or DummyMonster,
            // otherwise MiniMonster; the local player's unit overrides this with Player, and any
            // other unit with a known friend status becomes Friend or Enemy. For example, a remote
            // Aztec with status Enemy ends up as Enemy, not Monster.
            MiniMapUnitType type = MiniMapUnitType.Army;
            if (baseUnit.Type.IsUnitTypeMonster())
            {
                type = baseUnit.Type == UnitType.Aztec || baseUnit.Type == UnitType.DummyMonster ? MiniMapUnitType.Monster : MiniMapUnitType.MiniMonster;
            }

            if (baseUnit.IsMine)
            {
                type = MiniMapUnitType.Player;
                if (baseUnit.Type == UnitType.Artillery)
                {
                    // For the local Artillery unit, a crosshair indicator is added each time an
                    // artillery weapon ability is registered.
                    baseUnit.AbilityRegisteredHandler(OnArtilleryAbilityRegisteredHandler);
                }
            }
            else if (baseUnit.FriendStatusToLocalPlayer != null)
            {
                type = baseUnit.FriendStatusToLocalPlayer.Value == InSessionFriendType.Friend ? MiniMapUnitType.Friend : MiniMapUnitType.Enemy;
            }
            CreateUnitIndicator(type, baseUnit);
        }

        private void OnArtilleryAbilityRegisteredHandler(Abilities.BaseAbility baseAbility, int i)
        {
            // Only abilities implementing IArtilleryWeapon add a crosshair, and only when the
            // local unit and its crosshair exist.
            Abilities.IArtilleryWeapon artilleryWeapon = baseAbility as Abilities.IArtilleryWeapon;
            if (artilleryWeapon == null || PlayerControllerClient.Me.Unit == null || PlayerControllerClient.Me.Unit.Crosshair == null)
            {
                return;
            }

            MiniMapUnitIndicator playerCrosshairIndicator = CreateUnitIndicator(MiniMapUnitType.PlayerCrosshair, PlayerControllerClient.Me.Unit);
            // The indicator is set up with the player's unit and then re-targeted to the crosshair
            // transform, so it follows the aim point instead of the unit.
            playerCrosshairIndicator.OverrideFollowTarget(PlayerControllerClient.Me.Unit.Crosshair.transform);
        }

        private void LoadMapSprite(string mapName)
        {
            if (_canvasGroup == null)
            {
                Debug.LogError("Can't load map sprite, canvasGroup is null");
                return;
            }
            if (_segmentMapImage == null)
            {
                Debug.LogError("Can't load map sprite, segmentMapImage is null");
                return;
            }
            // For example, a segment named Desert loads UI/MiniMap/Maps/Desert.
            string mapSpritePath = string.Format(SEGMENT_MAP_SPRITE_PATH, mapName);
            Sprite mapSegmentSprite = Resources.Load<Sprite>(mapSpritePath);
            // A missing sprite leaves the image, alpha and MiniMapSize as they were.
            if (mapSegmentSprite == null)
            {
                Debug.LogWarningFormat("Tried to load map sprite for {0} but no such sprite exists", mapName);
                return;
            }

            _canvasGroup.alpha = 1;
            _segmentMapImage.sprite = mapSegmentSprite;
            // SetNativeSize sizes the image to the sprite; copying that size to the container
            // gives indicators the same space as the map art.
            _segmentMapImage.SetNativeSize();
            _segmentMapImage.enabled = true;
            MiniMapSize = _segmentMapImage.GetComponent<RectTransform>().sizeDelta;
        }

        private void UpdateSegmentRect()
        {
            SegmentManager.Block? firstBlock = SegmentManager.GetActiveSegmentFirstBlock();
            SegmentManager.Block? lastBlock = SegmentManager.GetActiveSegmentLastBlock();
            if (!firstBlock.HasValue || !lastBlock.HasValue)
            {
                Debug.LogError("First or Last blocks are not assigned");
                // On failure, _activeSegmentRect keeps its previous value and the later
                // InitializeMap steps use that.
                return;
            }
            // The x range runs from the first block's left edge to the last block's right edge,
            // and the y range is centered on zero. Example: first block at x 0 with width 10, last
            // at x 40 with width 10, depth 20 gives Rect.MinMaxRect(-5, -10, 45, 10).
            float x = firstBlock.Value.Position.x - (firstBlock.Value.Width / 2);
            float maxX = lastBlock.Value.Position.x + (lastBlock.Value.Width / 2);
            float y = -(SegmentManager.GetSegmentDepth() / 2);
            float maxY = SegmentManager.GetSegmentDepth() / 2;
            _activeSegmentRect = Rect.MinMaxRect(x, y, maxX, maxY);
        }

        private void UpdateUnitIndicatorsOfSegmentChange()
        {
            foreach (MiniMapUnitIndicator unitIndicator in _miniMapUnitIndicators)
            {
                // Unit indicators are not recreated on a segment change; they only receive the new
                // size and rect.
                unitIndicator.UpdateActiveSegmentMapData(MiniMapSize, _activeSegmentRect);
            }
        }

        private void InitializeMap(string segmentName)
        {
            // Order matters: the sprite sets MiniMapSize and UpdateSegmentRect sets the rect
            // before any indicator is created, because each Setup reads both values.
            TryCleanupPreviousSegment();
            LoadMapSprite(segmentName);
            UpdateSegmentRect();
            CreateDefensePointIndicator();
            CreateHealthBuildingsIndicators();
            CreateBarricadeIndicators();
            CreateGatlingGunIndicators();
            CreateSpawnAreaIndicator();
            CreateCapturePointIndicators();
            UpdateUnitIndicatorsOfSegmentChange();
        }

        private void TryCleanupPreviousSegment()
        {
            // Counts are read before each loop and the lists are cleared afterwards, so each loop
            // walks only the entries present at the start.
            int miniMapBuildingIndicatorCount = _miniMapBuildingIndicators.Count;
            for (int i = 0; i < miniMapBuildingIndicatorCount; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so these objects still
                // exist while the new segment's indicators are created.
                Destroy(_miniMapBuildingIndicators[i].gameObject);
            }
            int miniMapSpawnAreaIndicatorCount = _miniMapSpawnAreaIndicators.Count;
            for (int i = 0; i < miniMapSpawnAreaIndicatorCount; i++)
            {
                Destroy(_miniMapSpawnAreaIndicators[i].gameObject);
            }
            int miniMapCapturePointIndicatorCount = _miniMapCapturePointIndicators.Count;
            for (int i = 0; i < miniMapCapturePointIndicatorCount; i++)
            {
                Destroy(_miniMapCapturePointIndicators[i].gameObject);
            }
            _miniMapCapturePointIndicators.Clear();

            _miniMapBuildingIndicators.Clear();
            _miniMapSpawnAreaIndicators.Clear();
        }

        private void CreateHealthBuildingsIndicators()
        {
            // Health buildings appear only when the local player's selection is a monster
            // selection; with no local player none are shown.
            if (PlayerControllerClient.Me == null || !PlayerControllerClient.Me.UnitSelectionControllerClient.IsMonsterSelection)
            {
                return;
            }
            HealthBonus[] healthBonuses = FindObjectsOfType<HealthBonus>();
            foreach (HealthBonus healthBonus in healthBonuses)
            {
                Building building = healthBonus.GetComponent<Building>();
                // Skips objects without a Building, without a Damageable, or already dead;
                // barricades and gatling turrets use the same filter.
                if (building == null || building.Damageable == null || !building.Damageable.IsAlive)
                {
                    continue;
                }
                CreateBuildingIndicator(MiniMapUnitType.HealthBuilding, building);
            }
        }

        /// <summary>
        /// Shared by the health, barricade and gatling paths; logs and returns null when the prefab
        /// for the type is not a MiniMapBuildingIndicator.
        /// </summary>
        private MiniMapBuildingIndicator CreateBuildingIndicator(MiniMapUnitType unitType, Building building)
        {
            MiniMapBaseIndicator miniMapBaseIndicatorPrefab = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(unitType);
            MiniMapBuildingIndicator miniMapUnitIndicatorInstance = Instantiate(miniMapBaseIndicatorPrefab) as MiniMapBuildingIndicator;
            if (miniMapUnitIndicatorInstance == null)
            {
                Debug.LogError("Tried to CreateBuildingIndiactor but no MiniMapBuildingIndicator component was found");
                return null;
            }

            // The indicator is parented under the container before Setup and added to the list
            // after it, and its Destroyed handler keeps the list in step.
            miniMapUnitIndicatorInstance.transform.SetParent(_unitIndicatorsContainer);
            miniMapUnitIndicatorInstance.Setup(building, MiniMapSize, _activeSegmentRect);
            miniMapUnitIndicatorInstance.Destroyed += OnBuildingIndicatorDestroyed;
            _miniMapBuildingIndicators.Add(miniMapUnitIndicatorInstance);
            return miniMapUnitIndicatorInstance;
        }

        private void CreateSpawnAreaIndicator()
        {
            // InitializeMap creates one spawn area indicator each time it runs.
            MiniMapBaseIndicator miniMapBaseIndicatorPrefab = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.SpawnArea);
            MiniMapSpawnAreaIndicator miniMapUnitIndicatorInstance = Instantiate(miniMapBaseIndicatorPrefab) as MiniMapSpawnAreaIndicator;
            if (miniMapUnitIndicatorInstance == null)
            {
                Debug.LogError("Tried to CreateBuildingIndiactor but no MiniMapBuildingIndicator component was found");
                return;
            }

            miniMapUnitIndicatorInstance.transform.SetParent(_unitIndicatorsContainer);
            miniMapUnitIndicatorInstance.Setup(MiniMapSize, _activeSegmentRect);
            miniMapUnitIndicatorInstance.Destroyed += OnSpawnAreaIndicatorDestroyed;
            _miniMapSpawnAreaIndicators.Add(miniMapUnitIndicatorInstance);
        }

        private void CreateCapturePointIndicator(CapturePoint capturePoint)
        {
            MiniMapBaseIndicator miniMapBaseIndicatorPrefab = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.CapturePoint);
            MiniMapCapturePointIndicator miniMapUnitIndicatorInstance = Instantiate(miniMapBaseIndicatorPrefab) as MiniMapCapturePointIndicator;
            if (miniMapUnitIndicatorInstance == null)
            {
                Debug.LogError("Tried to CreateCapturePointIndicator but no MiniMapCapturePointIndicator component was found");
                return;
            }

            miniMapUnitIndicatorInstance.transform.SetParent(_unitIndicatorsContainer);
            miniMapUnitIndicatorInstance.Setup(capturePoint, MiniMapSize, _activeSegmentRect);
            miniMapUnitIndicatorInstance.Destroyed += CapturePointIndicatorOnDestroyed;
            _miniMapCapturePointIndicators.Add(miniMapUnitIndicatorInstance);
        }

        private void CreateCapturePointIndicators()
        {
            // Creates one indicator for each capture point that the manager lists.
            foreach (var capturePoint in CapturePointManager.CapturePoints)
            {
                CreateCapturePointIndicator(capturePoint);
            }
        }

        private void CreateBarricadeIndicators()
        {
            Barricade[] barricades = FindObjectsOfType<Barricade>();
            foreach (Barricade barricade in barricades)
            {
                Building building = barricade.GetComponent<Building>();
                if (building == null || building.Damageable == null || !building.Damageable.IsAlive)
                {
                    continue;
                }
                CreateBuildingIndicator(MiniMapUnitType.Barricade, building);
            }
        }

        private void CreateGatlingGunIndicators()
        {
            GatlingTurret[] barricades = FindObjectsOfType<GatlingTurret>();
            foreach (GatlingTurret barricade in barricades)
            {
                Building building = barricade.GetComponent<Building>();
                if (building == null ||
                    building.Damageable == null ||
                    !building.Damageable.IsAlive)
                {
                    continue;
                }
                CreateBuildingIndicator(MiniMapUnitType.GatlingGun, building);
            }
        }

        private MiniMapDefensePointIndicator CreateDefensePointIndicator()
        {
            // No indicator is created when there is no defense point or it is already dead.
            if (DefensePoint.Instance == null || DefensePoint.Instance.Damageable == null || !DefensePoint.Instance.Damageable.IsAlive)
            {
                return null;
            }
            MiniMapBaseIndicator miniMapBaseIndicatorPrefab = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(MiniMapUnitType.DefensePoint);
            MiniMapDefensePointIndicator miniMapUnitIndicatorInstance = Instantiate(miniMapBaseIndicatorPrefab) as MiniMapDefensePointIndicator;
            if (miniMapUnitIndicatorInstance == null)
            {
                Debug.LogError("Tried to CreateDefensePointIndiactor but no MiniMapDefensePointIndicator component was found");
                return null;
            }

            // This indicator is kept in no list and gets no Destroyed handler; Cleanup reaches it
            // through the container's children.
            miniMapUnitIndicatorInstance.transform.SetParent(_unitIndicatorsContainer);
            miniMapUnitIndicatorInstance.Setup(DefensePoint.Instance, MiniMapSize, _activeSegmentRect);
            return miniMapUnitIndicatorInstance;
        }

        private MiniMapUnitIndicator CreateUnitIndicator(MiniMapUnitType type, BaseUnit baseUnit)
        {
            // The prefab is chosen by minimap type, so Player, Friend, Enemy and crosshair
            // indicators all come through this method.
            MiniMapBaseIndicator miniMapBaseIndicatorPrefab = GameResourceManager.MiniMapIndicatorsResourceManager.GetPrefab(type);
            MiniMapUnitIndicator miniMapUnitIndicatorInstance = Instantiate(miniMapBaseIndicatorPrefab) as MiniMapUnitIndicator;
            if (miniMapUnitIndicatorInstance == null)
            {
                Debug.LogErrorFormat("Tried to CreateUnitIndicator but no MiniMapUnitIndicator component was found with Type: {0}", type);
                return null;
            }

            miniMapUnitIndicatorInstance.transform.SetParent(_unitIndicatorsContainer);
            miniMapUnitIndicatorInstance.Setup(baseUnit, MiniMapSize, _activeSegmentRect);
            miniMapUnitIndicatorInstance.Destroyed += OnUnitIndicatorDestroyed;
            _miniMapUnitIndicators.Add(miniMapUnitIndicatorInstance);
            return miniMapUnitIndicatorInstance;
        }

        /// <summary>
        /// Each Destroyed handler removes its indicator from the matching list; an argument of the
        /// wrong type is logged and ignored.
        /// </summary>
        private void CapturePointIndicatorOnDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            MiniMapCapturePointIndicator miniMapCapturePointIndicator = miniMapBaseIndicator as MiniMapCapturePointIndicator;
            if (miniMapCapturePointIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapCapturePointIndicator but it's null");
                return;
            }
            _miniMapCapturePointIndicators.Remove(miniMapCapturePointIndicator);
        }

        private void OnBuildingIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            MiniMapBuildingIndicator miniMapBuildingIndicator = miniMapBaseIndicator as MiniMapBuildingIndicator;
            if (miniMapBuildingIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapBuildingIndicator but it's null");
                return;
            }
            _miniMapBuildingIndicators.Remove(miniMapBuildingIndicator);
        }

        private void OnSpawnAreaIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            MiniMapSpawnAreaIndicator miniMapSpawnAreaIndicator = miniMapBaseIndicator as MiniMapSpawnAreaIndicator;
            if (miniMapSpawnAreaIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapSpawnAreaIndicator but it's null");
                return;
            }
            _miniMapSpawnAreaIndicators.Remove(miniMapSpawnAreaIndicator);
        }

        private void OnUnitIndicatorDestroyed(MiniMapBaseIndicator miniMapBaseIndicator)
        {
            MiniMapUnitIndicator miniMapUnitIndicator = miniMapBaseIndicator as MiniMapUnitIndicator;
            if (miniMapUnitIndicator == null)
            {
                Debug.LogError("Tried to remove MiniMapUnitIndicator but it's null");
                return;
            }
            _miniMapUnitIndicators.Remove(miniMapUnitIndicator);
        }

        private void ClearEventListeners()
        {
            NetworkedSegmentManager.PostSegmentSpawnClient -= OnPostSegmentSpawnClient;
            NetworkedSegmentManager.PostSegmentSpawnServer -= OnPostSegmentSpawnServer;
            NetworkedSegmentManager.ClientReconnectedDuringSameRound -= OnClientReconnectedDuringSameRound;
            UnitManager.UnitVisibilityChanged -= OnUnitVisibilityChanged;
            WelrenexNetworkManager.ClientDisconnectedFromServer -= OnClientDisconnectedFromServer;
        }

        private void Cleanup()
        {
            // Calling GetComponentsInChildren with no argument collects only active child
            // indicators, including ones kept in no list.
            MiniMapBaseIndicator[] miniMapBaseIndicators = _unitIndicatorsContainer.GetComponentsInChildren<MiniMapBaseIndicator>();
            foreach (MiniMapBaseIndicator miniMapBaseIndicator in miniMapBaseIndicators)
            {
                Destroy(miniMapBaseIndicator.gameObject);
            }
            _miniMapCapturePointIndicators.Clear();
            _miniMapUnitIndicators.Clear();
            _miniMapBuildingIndicators.Clear();
            _miniMapSpawnAreaIndicators.Clear();

            // Hides the map image and the whole canvas; the next successful LoadMapSprite sets the
            // alpha back to 1.
            _segmentMapImage.sprite = null;
            _segmentMapImage.enabled = false;
            _canvasGroup.alpha = 0;
        }
    }
}
