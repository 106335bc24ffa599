/*
 * Builds and tears down a level from SegmentData assets loaded out of Resources, laying blocks end
 * to end along the X axis and filling each one with terrain meshes and cell prefabs. Spawning runs
 * as nested coroutines, from SpawnSegment through SpawnBlock or SpawnBoundsBlock down to
 * SpawnTerrain and SpawnCells. These share one per-frame element counter, so a large segment is
 * spread across frames. Init must run first: it picks which spawn authorities apply on this
 * machine and creates the container that every block is parented to. Blocks are later removed
 * oldest first or by index, and LastDestroyedBlockIndex lets SpawnClientSegments rebuild only the
 * blocks that still exist. All state is static and is reset by DestroyAllSegments, or partly when
 * leaving the scene with build index 2.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.LevelDesign;
using Assets.Scripts.LevelDesign.Interfaces;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Weapons;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Managers
{
    public static class SegmentManager
    {
        /// <summary>
        /// One placed strip of the level. Because it is a struct, copies share the same Holder and
        /// BlockGameobjects references, so objects added to the list through a copy passed to
        /// SpawnTerrain or SpawnCell also appear in the copy stored in _activeBlocks.
        /// </summary>
        public struct Block
        {
            /// <summary>
            /// Order of the block across all segments since the last full reset, starting at 1;
            /// bounds blocks use 0. As a byte it wraps from 255 back to 0.
            /// </summary>
            public byte Index;
            public GameObject Holder;
            /// <summary>
            /// World-space centre of the block; X is the block's horizontal midpoint.
            /// </summary>
            public Vector3 Position;
            public List<GameObject> BlockGameobjects;
            /// <summary>
            /// Depth and Width are already scaled by 0.1 from the BlockData values.
            /// </summary>
            public float Depth;
            public float Width;
            /// <summary>
            /// Building index read from BuildingManager when the block was created; it becomes
            /// BuildingIndexOffset once the earlier blocks are destroyed.
            /// </summary>
            public ushort BuildingIndexOffset;
            /// <summary>
            /// Also true for default(Block), which List.Find returns when nothing matches, and,
            /// through Unity's overloaded ==, once the holder has been destroyed.
            /// </summary>
            public bool IsNull => Holder == null;
        }

        /// <summary>
        /// Groups the blocks spawned for one SegmentData. Destroying a block never removes it from
        /// these lists, so they keep the full layout until DestroyAllSegments.
        /// </summary>
        public struct Segment
        {
            public List<Block> blocks;
            /// <summary>
            /// True both for a default Segment whose list is null and for one with no blocks.
            /// </summary>
            public bool IsNull => blocks.IsNullOrEmpty();
        }

        public static GameObject BuildingContainer => _buildingContainer;
        private static GameObject _buildingContainer;
        /// <summary>
        /// Largest Difficulty among the loaded segment assets, set by Init.
        /// </summary>
        public static int HighestSegmentLevel { get; private set; }
        public static string CurrentSegmentName { get; private set; }
        /// <summary>
        /// High-water mark of block depth, raised only inside GetSegmentDepth.
        /// </summary>
        public static float HighestSegmentDepth { get; private set; }
        /// <summary>
        /// X where the most recently started segment begins; the left bounds block is placed
        /// against it.
        /// </summary>
        public static float SegmentStartXPosition { get; private set; }
        public static List<string> ActiveSegmentsNames => _activeSegmentsNames;

        /// <summary>
        /// One entry per SpawnSegment call, in spawn order; the last entry is the segment being
        /// built or most recently built.
        /// </summary>
        private static readonly List<Segment> _spawnedSegments = new List<Segment>();
        /// <summary>
        /// Blocks not yet destroyed, oldest first; every destroy call takes its block from here.
        /// </summary>
        private static readonly List<Block> _activeBlocks = new List<Block>();
        /// <summary>
        /// Bounds blocks of the newest segment only; they are destroyed at the start of each
        /// SpawnSegment.
        /// </summary>
        private static readonly List<Block> _activeBoundBlocks = new List<Block>();
        private static readonly List<string> _activeSegmentsNames = new List<string>();
        private static List<SegmentData> _segmentDataList = new List<SegmentData>();


        /// <summary>
        /// Running right-edge X of the last laid block. SpawnBlock adds its scaled width before
        /// placing the block, so the next block starts where this one ends.
        /// </summary>
        private static float _currentBlockSpawnPosition;
        /// <summary>
        /// Elements spawned since the last yield, and the count that triggers a yield; with a
        /// target of 0 every element yields.
        /// </summary>
        private static int _numberOfElementsPerFrameCounter;
        private static int _numberOfElementsPerFrameTarget;

        /// <summary>
        /// Incremented for every block of every segment, skipped ones included, so a block gets the
        /// same index whether it is built or skipped.
        /// </summary>
        private static byte _currentBlockIndex;

        /// <summary>
        /// Index of the most recently destroyed block; SpawnBlock skips any block whose index is
        /// not above it.
        /// </summary>
        public static byte LastDestroyedBlockIndex { get; private set; }
        public static ushort BuildingIndexOffset { get; private set; }

        /// <summary>
        /// Authorities this machine builds for; Init fills it with ServerOnly or ClientOnly, plus
        /// ServerAndClient.
        /// </summary>
        private static readonly List<SpawnAuthorityType> _spawnAuthorityTypes = new List<SpawnAuthorityType>();
        /// <summary>
        /// Original shared materials of each renderer, saved when white city mode turns on and used
        /// to restore them when it turns off.
        /// </summary>
        private static readonly Dictionary<MeshRenderer, Material[]> _defaultRendererMaterialsDictionary = new Dictionary<MeshRenderer, Material[]>();


        private static bool _whiteCityEnabled;
        private static Material _whiteCityMaterial;


        /// <summary>
        /// Runs once before the class is first used. It hooks scene changes and loads the white
        /// city material and every SegmentData asset, so the segment list exists before Init or any
        /// spawn call.
        /// </summary>
        static SegmentManager()
        {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;

            _whiteCityMaterial = Resources.Load<Material>("LevelDesign/Test Mode Material");
            LoadSegmentsData();
        }

        /// <summary>
        /// Resets the layout state only when the scene being left has build index 2.
        /// _currentBlockIndex is not touched here; DestroyAllSegments resets it.
        /// </summary>
        private static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene activeScene)
        {
            if (previousScene.buildIndex != 2)
                return;
            HighestSegmentLevel = 0;
            BuildingIndexOffset = 0;
            LastDestroyedBlockIndex = 0;
            _activeSegmentsNames.Clear();
            SegmentStartXPosition = 0;
            HighestSegmentDepth = 0;
            CurrentSegmentName = null;

            _buildingContainer = null;

            _spawnedSegments.Clear();
            _activeBlocks.Clear();
            _activeBoundBlocks.Clear();


            _currentBlockSpawnPosition = 0;
            _numberOfElementsPerFrameCounter = 0;
            _numberOfElementsPerFrameTarget = 0;
        }

        /// <summary>
        /// True only when the index exists and that segment has at least one recorded block; blocks
        /// stay recorded after being destroyed.
        /// </summary>
        private static bool IsSegmentActive(int segmentIndex)
        {
            if (segmentIndex >= _spawnedSegments.Count || _spawnedSegments[segmentIndex].IsNull)
                return false;

            return _spawnedSegments[segmentIndex].blocks.Count > 0;
        }

        private static bool IsSegmentActive(Segment segment)
        {
            if (segment.IsNull)
                return false;

            return segment.blocks.Count > 0;
        }

        private static bool IsSegmentSpawnAuthority(SpawnAuthorityType spawnAuthority)
        {
            return _spawnAuthorityTypes.Contains(spawnAuthority);
        }

        /// <summary>
        /// Duplicates are allowed; IsSegmentSpawnAuthority only checks presence.
        /// </summary>
        public static void AddSpawnAuthority(SpawnAuthorityType spawnAuthority)
        {
            _spawnAuthorityTypes.Add(spawnAuthority);
        }

        /// <summary>
        /// Must run before spawning. It clears earlier authorities, adds ServerOnly on a server or
        /// ClientOnly otherwise, adds ServerAndClient in both cases, and creates the container
        /// every block is parented under. A numberOfElementsPerFrame of 0 makes spawning yield
        /// after every element.
        /// </summary>
        public static void Init(bool isServer, int numberOfElementsPerFrame = 0)
        {
            _spawnAuthorityTypes.Clear();
            AddSpawnAuthority(isServer ? SpawnAuthorityType.ServerOnly : SpawnAuthorityType.ClientOnly);
            AddSpawnAuthority(SpawnAuthorityType.ServerAndClient);

            HighestSegmentLevel = GetHighestSegmentLevel();
            _buildingContainer = new GameObject("Segment Buildings");
            _numberOfElementsPerFrameTarget = numberOfElementsPerFrame;
        }

        /// <summary>
        /// Returns the highest Difficulty among loaded segments, or 0 when none is above 0.
        /// </summary>
        public static int GetHighestSegmentLevel()
        {
            var highestSegmentLevel = 0;
            foreach (SegmentData segment in _segmentDataList)
            {
                if (segment.Difficulty > highestSegmentLevel)
                    highestSegmentLevel = segment.Difficulty;
            }

            return highestSegmentLevel;
        }


        private static void LoadSegmentsData()
        {
            //Load all the segments data from Resources folder
            _segmentDataList = Resources.LoadAll<SegmentData>("Segments").ToList();
        }

        /// <summary>
        /// Looks up a segment asset by name and spawns it; an unknown name is logged and nothing is
        /// spawned.
        /// </summary>
        public static IEnumerator SpawnClientSegment(string segmentName)
        {
            SegmentData segmentToSpawn = _segmentDataList.Find(x => x.name == segmentName);
            if (segmentToSpawn == null)
            {
                Debug.LogErrorFormat("No segment was found with name: {0}", segmentName);
                yield break;
            }

            yield return SpawnSegment(segmentToSpawn);
        }

        /// <summary>
        /// Rebuilds a list of segments in order. LastDestroyedBlockIndex is set first, so
        /// SpawnBlock skips blocks that were already destroyed while still advancing X and the
        /// block index for them. For example, with index 3, blocks 1 to 3 are skipped and block 4
        /// is built at the same X it would otherwise have had.
        /// </summary>
        public static IEnumerator SpawnClientSegments(string[] activeSegmentsNames, byte lastDestroyedBlockIndex, ushort buildingIndexOffset)
        {
            var segmentsToSpawn = new List<SegmentData>();

            LastDestroyedBlockIndex = lastDestroyedBlockIndex;
            // The offset goes to BuildingManager; this class's BuildingIndexOffset is left
            // unchanged.
            BuildingManager.Instance.SetClientBuildingIndexOffset(buildingIndexOffset);


            // All names are resolved before any spawning starts.
            foreach (string activeSegmentName in activeSegmentsNames)
            {
                var segmentToSpawn = _segmentDataList.Find(x => x.name == activeSegmentName);
                segmentsToSpawn.Add(segmentToSpawn);
            }

            foreach (SegmentData segmentToSpawn in segmentsToSpawn)
            {
                yield return SpawnSegment(segmentToSpawn);
            }
        }

        /// <summary>
        /// Lays out one segment after the previous one: the monster block, the city blocks in
        /// order, then the army block, each advancing the shared X position. It yields nested
        /// coroutines, so it must be started with StartCoroutine or yielded from another coroutine.
        /// </summary>
        public static IEnumerator SpawnSegment(SegmentData segmentToSpawn)
        {
            // Bounds from the previous segment are removed first, so bounds only ever surround the
            // newest segment.
            TryDestroyBoundsBlocks();

            CurrentSegmentName = segmentToSpawn.name;
            _activeSegmentsNames.Add(CurrentSegmentName);
            // Captured before any block moves _currentBlockSpawnPosition, so it marks the left
            // edge of this segment.
            SegmentStartXPosition = _currentBlockSpawnPosition;
            // Each segment starts a fresh per-frame count.
            _numberOfElementsPerFrameCounter = 0;

            var segment = new Segment
            {
                blocks = new List<Block>()
            };

            // Added before validation, so a segment rejected below still leaves an empty entry
            // here and its name in the active list.
            _spawnedSegments.Add(segment);

            if (segmentToSpawn.BlockDataList.Count == 0 || segmentToSpawn.BlockDataList.Contains(null))
            {
                Debug.LogError("Could not locate all required blocks to create a segment. Please check the segment data object.");
                yield break;
            }

            if (segmentToSpawn.MonsterBlockData != null)
                yield return SpawnBlock(segmentToSpawn.MonsterBlockData);

            foreach (BlockData cityBlockData in segmentToSpawn.BlockDataList)
            {
                yield return SpawnBlock(cityBlockData);
            }

            if (segmentToSpawn.ArmyBlockData != null)
                yield return SpawnBlock(segmentToSpawn.ArmyBlockData);

            // Bounds blocks are only built where ClientOnly is an authority, which Init adds when
            // isServer is false. The segment can be empty when every block was skipped by
            // LastDestroyedBlockIndex, and then no bounds are made.
            if (IsSegmentSpawnAuthority(SpawnAuthorityType.ClientOnly))
            {
                if (IsSegmentActive(segment))
                {
                    if (segmentToSpawn.TopBoundsBlockData != null)
                        yield return SpawnBoundsBlock(segmentToSpawn.TopBoundsBlockData, BoundsBlockPositionType.Top);
                    if (segmentToSpawn.BottomBoundsBlockData != null)
                        yield return SpawnBoundsBlock(segmentToSpawn.BottomBoundsBlockData, BoundsBlockPositionType.Bottom);
                    if (segmentToSpawn.LeftBoundsBlockData != null)
                        yield return SpawnBoundsBlock(segmentToSpawn.LeftBoundsBlockData, BoundsBlockPositionType.Left);
                    if (segmentToSpawn.RightBoundsBlockData != null)
                        yield return SpawnBoundsBlock(segmentToSpawn.RightBoundsBlockData, BoundsBlockPositionType.Right);
                }
            }

            // When not running as a client and the server configuration disables models, every
            // Renderer under the container is destroyed, not only this segment's.
            if (WelrenexNetworkManager.IsClient == false)
            {
                if (StaticConfigurationManager.GameServerConfiguration.ModelsDisabled)
                {
                   DestroySegmentRenderers();
                }
            }
        }

        /// <summary>
        /// Enables or disables every Renderer under the container, inactive ones included.
        /// </summary>
        private static void SetSegmentVisibility(bool isVisible)
        {


            var renderers = BuildingContainer.GetComponentsInChildren<Renderer>(true);
            foreach (var segmentRenderer in renderers)
            {
                segmentRenderer.enabled = isVisible;
            }
        }

        private static void DestroySegmentRenderers()
        {
            var renderers = BuildingContainer.GetComponentsInChildren<Renderer>(true);
            foreach (var segmentRenderer in renderers)
            {
                Object.Destroy(segmentRenderer);
            }
        }

        /// <summary>
        /// Picks one asset of the given difficulty at random. Random.Range with ints excludes the
        /// upper bound, so with 3 matches the index is 0, 1 or 2. Returns null and logs when none
        /// match.
        /// </summary>
        public static SegmentData GetSegment(int difficulty)
        {
            List<SegmentData> segments = _segmentDataList.FindAll(x => x.Difficulty == difficulty);
            if (segments.Count == 0)
            {
                Debug.LogErrorFormat("No segments found with difficulty: {0}", difficulty);
                return null;
            }

            return segments[Random.Range(0, segments.Count)];
        }

        /// <summary>
        /// Returns the first asset with the given name, or null with an error log.
        /// </summary>
        public static SegmentData GetSegment(string segmentName)
        {
            SegmentData segmentData = _segmentDataList.FirstOrDefault(segment => segment.name == segmentName);
            if (segmentData == null)
            {
                Debug.LogErrorFormat("No segment found with name: {0}", segmentName);
                return null;
            }

            return segmentData;
        }

        /// <summary>
        /// Chooses a random segment of the given difficulty, as GetSegment(int) does, and spawns
        /// it.
        /// </summary>
        public static IEnumerator SpawnSegment(int difficulty)
        {
            List<SegmentData> optionalSegmentsToSpawn = _segmentDataList.FindAll(x => x.Difficulty == difficulty);
            if (optionalSegmentsToSpawn.Count == 0)
            {
                Debug.LogErrorFormat("No segments found with difficulty: {0}", difficulty);
                yield break;
            }

            SegmentData segmentToSpawn = optionalSegmentsToSpawn[Random.Range(0, optionalSegmentsToSpawn.Count)];
            yield return SpawnSegment(segmentToSpawn);
        }

        /// <summary>
        /// Builds the cells of a block in data order. The holder check on each pass stops the loop
        /// if the block was destroyed while an earlier yield was pending. Cells whose authority is
        /// not held here are skipped and do not count toward the per-frame budget.
        /// </summary>
        private static IEnumerator SpawnCells(BlockData currentBlockData, Block currentBlock)
        {
            foreach (CellData cell in currentBlockData.CellDataArray)
            {
                if (currentBlock.Holder == null)
                    yield break;

                SpawnAuthorityType cellSpawnAuthority = CellData.GetSpawnAuthority(cell);

                if (!IsSegmentSpawnAuthority(cellSpawnAuthority))
                    continue;

                // Only Zone and Single layouts create objects, but a cell with any other layout is
                // still counted.
                if (cell.CellLayout == CellLayout.Zone)
                    SpawnZoneCell(cell, currentBlock);
                else if (cell.CellLayout == CellLayout.Single)
                    SpawnSingleCell(cell, currentBlock);

                _numberOfElementsPerFrameCounter++;
                if (ShouldResetCounterAndMoveToNextFrame())
                    yield return null;
            }
        }

        /// <summary>
        /// Places a bounds block around the current segment without moving
        /// _currentBlockSpawnPosition or the block index. Top and Bottom sit at the segment's
        /// middle X and are pushed out on Z by half the largest depth plus half their own depth.
        /// For example, depth 30 and bounds depth 10 give Z = 20 for Top and -20 for Bottom. Left
        /// ends at SegmentStartXPosition, and Right begins at the current right edge.
        /// </summary>
        private static IEnumerator SpawnBoundsBlock(BlockData blockData, BoundsBlockPositionType boundsBlockPositionType)
        {
            // BlockData sizes are scaled by 0.1 to world units, as in SpawnBlock.
            var scaledBlockWidth = blockData.Width * 0.1f;
            var scaledBlockDepth = blockData.Depth * 0.1f;
            var boundsBlockZPosition = 0f;
            var boundsBlockXPosition = 0f;

            switch (boundsBlockPositionType)
            {
                case BoundsBlockPositionType.Top:
                case BoundsBlockPositionType.Bottom:
                    boundsBlockXPosition = GetLastSegmentMiddlePosition();
                    // GetSegmentDepth returns the largest depth ever seen, so a shallower segment
                    // still gets bounds spaced for an earlier, deeper one.
                    boundsBlockZPosition = (GetSegmentDepth() + scaledBlockDepth) / 2;
                    boundsBlockZPosition *= boundsBlockPositionType == BoundsBlockPositionType.Top ? 1 : -1;
                    break;
                case BoundsBlockPositionType.Left:
                    boundsBlockXPosition = SegmentStartXPosition - scaledBlockWidth / 2;
                    break;
                case BoundsBlockPositionType.Right:
                    boundsBlockXPosition = _currentBlockSpawnPosition + scaledBlockWidth / 2;
                    break;
            }

            // Bounds blocks all get index 0 and are kept out of _spawnedSegments, so they affect
            // neither segment depth nor segment length.
            var currentBoundsBlock = new Block
            {
                Index = 0,
                BlockGameobjects = new List<GameObject>(),
                Position = new Vector3(boundsBlockXPosition, 0f, boundsBlockZPosition),
                Depth = scaledBlockDepth,
                Width = scaledBlockWidth,
                Holder = new GameObject(blockData.Name),
                BuildingIndexOffset = BuildingManager.Instance.CurrentBuildingIndex
            };
            _activeBoundBlocks.Add(currentBoundsBlock);

            if (currentBoundsBlock.Holder == null)
            {
                Debug.LogErrorFormat("Error spawning block because holder gameObject is Null, Block Index: {0}", currentBoundsBlock.Index);
                yield break;
            }

            if (_buildingContainer == null)
            {
                Debug.LogErrorFormat("Error spawning block because building container gameObject is null, Block Index: {0}", currentBoundsBlock.Index);
                yield break;
            }

            currentBoundsBlock.Holder.transform.position = currentBoundsBlock.Position;
            currentBoundsBlock.Holder.transform.SetParent(_buildingContainer.transform);

            yield return SpawnTerrain(blockData.TerrainDataArray, currentBoundsBlock);
            yield return SpawnCells(blockData, currentBoundsBlock);
        }

        /// <summary>
        /// Lays one block to the right of the previous one. For example, starting at X 0, a block
        /// of width 200 scales to 20, moves the right edge to 20 and is centred at 10. A following
        /// block of width 100 scales to 10, moves the edge to 30 and is centred at 25.
        /// </summary>
        private static IEnumerator SpawnBlock(BlockData blockData)
        {
            var scaledBlockWidth = blockData.Width * 0.1f;
            var scaledBlockDepth = blockData.Depth * 0.1f;

            // Position and index advance before the skip check, so skipped blocks still take up
            // their space and their number.
            _currentBlockSpawnPosition += scaledBlockWidth;
            _currentBlockIndex++;

            // Blocks at or below the last destroyed index were already removed, so they are not
            // rebuilt.
            if (LastDestroyedBlockIndex >= _currentBlockIndex)
                yield break;

            var currentBlock = new Block
            {
                Index = _currentBlockIndex,
                BlockGameobjects = new List<GameObject>(),
                Position = new Vector3(_currentBlockSpawnPosition - scaledBlockWidth / 2, 0),
                Depth = scaledBlockDepth,
                Width = scaledBlockWidth,
                Holder = new GameObject(blockData.Name),
                BuildingIndexOffset = BuildingManager.Instance.CurrentBuildingIndex
            };
            // The same Block is stored in both lists. _spawnedSegments.Last() is the segment
            // SpawnSegment just added, and because blocks is a reference list, the add reaches the
            // stored segment even though Segment is a struct.
            _activeBlocks.Add(currentBlock);
            _spawnedSegments.Last().blocks.Add(currentBlock);

            if (currentBlock.Holder == null)
            {
                Debug.LogErrorFormat("Error spawning block because holder gameObject is Null, Block Index: {0}", currentBlock.Index);
                yield break;
            }

            if (_buildingContainer == null)
            {
                Debug.LogErrorFormat("Error spawning block because building container gameObject is null, Block Index: {0}", currentBlock.Index);
                yield break;
            }

            // The holder is positioned before parenting, and SetParent keeps world position by
            // default.
            currentBlock.Holder.transform.position = currentBlock.Position;
            currentBlock.Holder.transform.SetParent(_buildingContainer.transform);


            yield return SpawnTerrain(blockData.TerrainDataArray, currentBlock);
            yield return SpawnCells(blockData, currentBlock);
        }

        /// <summary>
        /// Chooses the prefab source by cell type. City props, buildings, bounds props and rifts
        /// each use their own resource manager keyed by a subtype, and any other type is looked up
        /// in the general cells manager by the type itself. A missing prefab is logged and the cell
        /// is skipped.
        /// </summary>
        private static void SpawnSingleCell(CellData cell, Block currentBlock)
        {
            Vector3 currentCellPosition = cell.LocalPosition;
            GameObject prefabToSpawn;

            // Asset Switch for City Props
            if (cell.Type == CellType.CityProp)
            {
                prefabToSpawn = GameResourceManager.CityPropsResourceManager.GetPrefab(cell.CityPropType)?.gameObject;
            }
            else if (Equals(cell.Type, CellType.Building))
            {
                prefabToSpawn = GameResourceManager.BuildingResourceManager.GetPrefab(cell.BuildingType)?.gameObject;
            }
            else if (cell.Type == CellType.BoundsProp)
            {
                prefabToSpawn = GameResourceManager.BoundsPropModelsResourceManager.GetPrefab(cell.BoundsPropType)?.gameObject;
            }
            else if (cell.Type == CellType.Rift)
            {
                prefabToSpawn = GameResourceManager.RiftResourceManager.GetPrefab(cell.RiftType)?.gameObject;
            }
            else
            {
                prefabToSpawn = GameResourceManager.CellsResourceManager.GetPrefab(cell.Type)?.gameObject;
            }

            if (prefabToSpawn == null)
            {
                Debug.LogErrorFormat("No prefab found with provided type: {0}", cell.Type);
                return;
            }

            SpawnCell(currentCellPosition, cell, prefabToSpawn, currentBlock);
        }

        /// <summary>
        /// Builds each terrain piece of a block. The piece's TerrainLogic prefab is instantiated
        /// when set, otherwise an empty object is created, and a MeshFilter and MeshRenderer are
        /// added to it. Pieces whose authority is not held here are skipped and not counted.
        /// </summary>
        private static IEnumerator SpawnTerrain(CobraTerrainData[] terrainDataArray, Block currentBlock)
        {
            if (terrainDataArray == null || terrainDataArray.Length == 0)
                yield break;

            foreach (CobraTerrainData meshVerticesData in terrainDataArray)
            {
                if (currentBlock.Holder == null)
                    yield break;

                if (!IsSegmentSpawnAuthority(meshVerticesData.SpawnAuthorityType))
                    continue;

                GameObject terrainGameobject = meshVerticesData.TerrainLogic ? Object.Instantiate(meshVerticesData.TerrainLogic.gameObject) : new GameObject("TerrainGameobject");
                var meshFilter = terrainGameobject.AddComponent<MeshFilter>();
                var meshRenderer = terrainGameobject.AddComponent<MeshRenderer>();

                terrainGameobject.transform.SetParent(currentBlock.Holder.transform);
                terrainGameobject.transform.localPosition = meshVerticesData.Position;
                terrainGameobject.transform.rotation = meshVerticesData.Rotation;

                // The mesh is instantiated so each terrain piece owns its own copy, while
                // materials stay shared with the data asset.
                meshFilter.sharedMesh = Object.Instantiate(meshVerticesData.MeshVerticesData.SharedMesh);
                meshRenderer.sharedMaterials = meshVerticesData.MeshVerticesData.SharedMaterials;

                // Init runs after the mesh and materials are assigned and the object is placed
                // under the block.
                var terrainLogic = terrainGameobject.GetComponent<CobraTerrainLogic>();
                if (terrainLogic)
                    terrainLogic.Init();

                currentBlock.BlockGameobjects.Add(terrainGameobject);

                _numberOfElementsPerFrameCounter++;
                if (ShouldResetCounterAndMoveToNextFrame())
                    yield return null;
            }
        }

        /// <summary>
        /// Creates a zone parent at the cell's local transform under the block and lets
        /// ZoneDataDummy generate and spawn the zone's cells from the zone settings. Scale uses the
        /// same 0.1 factor as other cells.
        /// </summary>
        private static void SpawnZoneCell(CellData cellData, Block block)
        {
            var zoneParent = new GameObject("ZoneGO");
            zoneParent.transform.SetParent(block.Holder.transform);
            zoneParent.transform.localPosition = cellData.LocalPosition;
            zoneParent.transform.localRotation = cellData.LocalRotation;
            zoneParent.transform.localScale = cellData.LocalScale * 0.1f;

            var zoneController = zoneParent.AddComponent<ZoneDataDummy>();
            zoneController.CreateCells(cellData.Type, cellData.ZoneDepthOutline, cellData.ZoneWidthOutline,
                                       cellData.ZoneNumberOfStrips, cellData.ZoneSeed, cellData.FillZone, false,
                                       cellData.ZoneNumberOfEmptyCells, cellData.ZoneElements);
            zoneController.SpawnCells(cellData.Health, cellData.UnitMetaType);
            block.BlockGameobjects.Add(zoneParent);
        }

        /// <summary>
        /// Spawns a single cell so that its rotation pivots on the cell's corner rather than its
        /// centre. A temporary holder sits at the cell position, and the prefab goes under it
        /// offset by half its scaled X and Z. The holder is rotated, the prefab is moved to the
        /// block holder, and the temporary holder is destroyed. Example: LocalScale (20, 5, 40)
        /// scales to (2, 0.5, 4), giving a local offset of (1, 0, 2).
        /// </summary>
        private static void SpawnCell(Vector3 currentCellPosition, CellData cell, GameObject prefabToSpawn, Block block)
        {
            var tempHolder = new GameObject("TempHolderGO");
            tempHolder.transform.SetParent(block.Holder.transform);
            tempHolder.transform.localPosition = currentCellPosition;

            GameObject cellGameObject = Object.Instantiate(prefabToSpawn, Vector3.zero, Quaternion.identity);
            cellGameObject.transform.SetParent(tempHolder.transform);
            cellGameObject.transform.localScale = cell.LocalScale * 0.1f;
            cellGameObject.transform.localPosition = new Vector3(cellGameObject.transform.localScale.x / 2,  0, cellGameObject.transform.localScale.z / 2);

            tempHolder.transform.localRotation = cell.LocalRotation;
            // SetParent keeps world position and rotation by default, so the corner-pivot rotation
            // survives the move and the temporary holder can go.
            cellGameObject.transform.SetParent(block.Holder.transform);
            Object.Destroy(tempHolder);

            // Server-only cells are spawned over the network. Cells built on both sides instead
            // register their Building with BuildingManager when the building asks to be
            // registered.
            if (CellData.GetSpawnAuthority(cell) == SpawnAuthorityType.ServerOnly)
                NetworkServer.Spawn(cellGameObject);

            if (CellData.GetSpawnAuthority(cell) == SpawnAuthorityType.ServerAndClient)
            {
                Building building = cellGameObject.GetComponent<Building>();
                if (building && building.ShouldRegisterBuilding)
                    BuildingManager.Instance.RegisterBuilding(building);
            }

            block.BlockGameobjects.Add(cellGameObject);

            var damageable = cellGameObject.GetComponent<Damageable>();
            if (damageable != null)
            {
                // A Health of 0 leaves the prefab's own life values in place.
                if (cell.Health != 0)
                    damageable.InitDynamicLife(cell.UnitMetaType, cell.Health);
            }

            var spawnable = cellGameObject.GetComponent<BaseSpawnable>();
            if (spawnable != null)
                UnitManager.RegisterSpawnable(spawnable);

            // Objects that implement IIndexedObject receive the cell's SortedIndex.
            IIndexedObject indexedObject = cellGameObject.GetComponent<IIndexedObject>();
            indexedObject?.Setup(cell.SortedIndex);
        }

        /// <summary>
        /// Builds a rectangle for a block, centred on blockXPosition on X and on 0 on the depth
        /// axis. Example: width 20 and depth 30 at X 10 give position (0, -15) and size (20, 30).
        /// </summary>
        private static Rect SetRect(float width, float depth, float blockXPosition)
        {
            Rect rect = new Rect
            {
                position = new Vector2(blockXPosition - (width / 2), depth / -2),
                size = new Vector2(width, depth)
            };

            return rect;
        }

        /// <summary>
        /// Destroys the objects tracked for the block and then its holder; Unity's Destroy takes
        /// effect at the end of the frame.
        /// </summary>
        private static void DestroyBlockGameobjects(Block blockToDestroy)
        {
            foreach (GameObject blockGameObject in blockToDestroy.BlockGameobjects)
            {
                Object.Destroy(blockGameObject);
            }

            Object.Destroy(blockToDestroy.Holder);
        }

        private static void TryDestroyBoundsBlocks()
        {
            foreach (Block boundsBlock in _activeBoundBlocks)
            {
                DestroyBlockGameobjects(boundsBlock);
            }

            _activeBoundBlocks.Clear();
        }

        /// <summary>
        /// Removes the oldest active block, the first in _activeBlocks, and records its index as
        /// LastDestroyedBlockIndex. BuildingIndexOffset then moves to the next remaining block. The
        /// block stays recorded in its Segment, so segment lookups still see it.
        /// </summary>
        public static void DestroyLastBlock()
        {
            if (_activeBlocks.Count == 0)
            {
                Debug.LogWarning("Tried to destroy block but there are no active blocks left.");
                return;
            }

            Block blockToDestroy = _activeBlocks.First();
            DestroyBlockGameobjects(blockToDestroy);

            LastDestroyedBlockIndex = blockToDestroy.Index;
            _activeBlocks.Remove(blockToDestroy);

            if (_activeBlocks.Count == 0)
            {
                Debug.LogWarning("There are no active blocks left. Can't set next building index offset.");
                return;
            }

            BuildingIndexOffset = _activeBlocks.First().BuildingIndexOffset;
        }

        /// <summary>
        /// Returns the index of the oldest active block, or 0 when none remain.
        /// </summary>
        public static byte GetLastBlockIndex()
        {
            if (_activeBlocks.Count == 0)
            {
                Debug.LogWarning("Tried to destroy block but there are no active blocks left.");
                return 0;
            }

            return _activeBlocks.First().Index;
        }

        /// <summary>
        /// Destroys the active block with the given index. When no block matches, Find returns
        /// default(Block), whose null holder makes IsNull true. BuildingIndexOffset then comes from
        /// the block numbered one higher; byte arithmetic wraps, so after index 255 it looks for 0.
        /// </summary>
        public static void DestroyBlock(byte blockIndex)
        {
            if (_activeBlocks.Count == 0)
            {
                Debug.LogWarningFormat("Tried to destroy block but there are no active blocks left. Game State is: {0}", CobraStateMachine.Instance.GameState);
                return;
            }

            Block blockToDestroy = _activeBlocks.Find(targetBlock => targetBlock.Index == blockIndex);

            if (blockToDestroy.IsNull)
            {
                Debug.LogWarningFormat("Tried to find block to destroy with index: {0} but it doesn't exist. Game State is: {1}", blockIndex, CobraStateMachine.Instance.GameState);
                return;
            }

            DestroyBlockGameobjects(blockToDestroy);

            LastDestroyedBlockIndex = blockToDestroy.Index;
            _activeBlocks.Remove(blockToDestroy);

            if (_activeBlocks.Count == 0)
            {
                Debug.LogWarning("There are no active blocks left. Can't set next building index offset.");
                return;
            }

            var nextBlockIndex = (byte)(blockIndex + 1);
            Block nextBlock = _activeBlocks.Find(targetBlock => targetBlock.Index == nextBlockIndex);

            if (nextBlock.IsNull)
            {
                Debug.LogWarningFormat("Tried to find next block with index: {0} but it doesn't exist.", nextBlockIndex);
                return;
            }

            BuildingIndexOffset = nextBlock.BuildingIndexOffset;
        }

        /// <summary>
        /// Destroys every block and bounds block and resets the layout, so the next segment starts
        /// again at X 0 with block index 1. The container, the loaded assets and the spawn
        /// authorities are kept.
        /// </summary>
        public static void DestroyAllSegments()
        {
            Debug.Log("Destroying all segments");
            foreach (var block in _activeBlocks)
            {
                DestroyBlockGameobjects(block);
            }

            foreach (var boundsBlock in _activeBoundBlocks)
            {
                DestroyBlockGameobjects(boundsBlock);
            }

            // Only the flag is cleared; the saved material backups stay in the dictionary.
            _whiteCityEnabled = false;
            _spawnedSegments.Clear();
            _activeBlocks.Clear();
            _activeBoundBlocks.Clear();
            _activeSegmentsNames.Clear();
            BuildingIndexOffset = 0;
            LastDestroyedBlockIndex = 0;


            _numberOfElementsPerFrameCounter = 0;

            _currentBlockIndex = 0;

            HighestSegmentDepth = 0f;
            _currentBlockSpawnPosition = 0f;
        }

        /// <summary>
        /// Returns the first block of the newest segment, or null when no segment exists or it
        /// recorded no blocks; the returned block may already be destroyed.
        /// </summary>
        public static Block? GetActiveSegmentFirstBlock()
        {
            if (_spawnedSegments.Count == 0)
                return default;

            if (!IsSegmentActive(_spawnedSegments.Last()))
                return default;

            return _spawnedSegments.Last().blocks.First();
        }

        public static Block? GetActiveSegmentLastBlock()
        {
            if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
                return default;

            return _spawnedSegments.Last().blocks.Last();
        }

        /// <summary>
        /// Returns the oldest block still alive, or null when none remain.
        /// </summary>
        public static Block? GetFirstBlock()
        {
            if (_activeBlocks.Count == 0)
                return default;

            return _activeBlocks.First();
        }

        /// <summary>
        /// Returns the newest block still alive, or null when none remain.
        /// </summary>
        public static Block? GetLastBlock()
        {
            if (_activeBlocks.Count == 0)
                return default;

            return _activeBlocks.Last();
        }

        /// <summary>
        /// Gathers the depth of every recorded block across all spawned segments, destroyed ones
        /// included, and keeps the largest value ever seen in HighestSegmentDepth.
        /// </summary>
        public static float GetSegmentDepth()
        {
            if (_spawnedSegments.Count == 0)
                return 0;

            var currentSegmentDepth = new List<float>();
            foreach (Segment segment in _spawnedSegments)
            {
                foreach (Block block in segment.blocks)
                {
                    currentSegmentDepth.Add(block.Depth);
                }
            }

            float maxDepth = Mathf.Max(currentSegmentDepth.ToArray());
            HighestSegmentDepth = Mathf.Max(HighestSegmentDepth, maxDepth);
            return HighestSegmentDepth;
        }

        /// <summary>
        /// Returns the X span of the newest segment's recorded blocks, from the left edge of its
        /// first block to the right edge of its last, or positive infinity when it has none.
        /// Example: a first block centred at 10 with width 20 starts at 0, a last block centred at
        /// 45 with width 10 ends at 50, and the length is 50.
        /// </summary>
        public static float GetLastSegmentLength()
        {
            if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
                return float.PositiveInfinity;

            Segment lastSegment = _spawnedSegments.Last();
            Block firstBlock = lastSegment.blocks.First();
            Block lastBlock = _spawnedSegments.Last().blocks.Last();

            var startLine = firstBlock.Position.x - firstBlock.Width / 2;
            var endLine = lastBlock.Position.x + lastBlock.Width / 2;

            return endLine - startLine;
        }

        /// <summary>
        /// Computes the same kind of span over the blocks still alive, from oldest to newest,
        /// across all segments.
        /// </summary>
        public static float GetAllActiveSegmentsLength()
        {
            Block? firstBlock = GetFirstBlock();
            Block? lastBlock = GetLastBlock();

            if (firstBlock.HasValue == false || lastBlock.HasValue == false)
                return float.PositiveInfinity;
            
            var startLine = firstBlock.Value.Position.x - firstBlock.Value.Width / 2;
            var endLine = lastBlock.Value.Position.x + lastBlock.Value.Width / 2;

            return endLine - startLine;
        }

        /// <summary>
        /// Returns the midpoint of the span used by GetLastSegmentLength; with the example there,
        /// (0 + 50) / 2 = 25. Returns 0 when the newest segment has no blocks.
        /// </summary>
        public static float GetLastSegmentMiddlePosition()
        {
            if (_spawnedSegments.Count == 0 || !IsSegmentActive(_spawnedSegments.Last()))
                return 0;

            Segment lastSegment = _spawnedSegments.Last();
            Block firstBlock = lastSegment.blocks.First();
            Block lastBlock = _spawnedSegments.Last().blocks.Last();

            var startLine = firstBlock.Position.x - firstBlock.Width / 2;
            var endLine = lastBlock.Position.x + lastBlock.Width / 2;

            return (startLine + endLine) / 2f;
        }

        /// <summary>
        /// Tells the spawn loops whether to yield this frame. With a target of 5 it returns true
        /// after the 5th, 10th and later multiples. The counter is shared by the terrain and cells
        /// of all blocks in a segment.
        /// </summary>
        private static bool ShouldResetCounterAndMoveToNextFrame()
        {
            if (_numberOfElementsPerFrameCounter < _numberOfElementsPerFrameTarget)
                return false;
            
            _numberOfElementsPerFrameCounter = 0;
            return true;
        }

        /// <summary>
        /// Switches all mesh renderers under the container between their own materials and the
        /// single test material. Turning the mode on saves each renderer's materials before
        /// replacing them. Turning it off restores only the renderers that were saved, so ones
        /// spawned while the mode was on keep their materials. Renderers whose parent has a Rift
        /// component are left alone.
        /// </summary>
        public static void ToggleWhiteCityMode()
        {
            // Does nothing, and keeps the current mode, when the material did not load or no
            // buildings exist.
            if (_whiteCityMaterial == null || _buildingContainer == null || _buildingContainer.transform.childCount == 0)
                return;

            _whiteCityEnabled = !_whiteCityEnabled;

            if (_whiteCityEnabled)
            {
                //only set the initial values of the renderers in the dictionary for backup in case white city is turned on
                _defaultRendererMaterialsDictionary.Clear();
            }

            MeshRenderer[] renderersForDisplay = _buildingContainer.GetComponentsInChildren<MeshRenderer>(true);
            foreach (MeshRenderer meshRenderer in renderersForDisplay)
            {
                if (meshRenderer.transform.parent != null &&
                    meshRenderer.transform.parent.GetComponent<Rift>())
                    continue;

                if (_whiteCityEnabled == false)
                {
                    if (_defaultRendererMaterialsDictionary.ContainsKey(meshRenderer))
                        meshRenderer.sharedMaterials = _defaultRendererMaterialsDictionary[meshRenderer];
                }
                else
                {
                    // The backup was cleared just before, and each renderer appears once in the
                    // search, so Add does not meet a duplicate key.
                    _defaultRendererMaterialsDictionary.Add(meshRenderer, meshRenderer.sharedMaterials);
                    meshRenderer.sharedMaterial = _whiteCityMaterial;
                }
            }
        }

        /// <summary>
        /// Side of the current segment a bounds block is placed on: Top and Bottom are offset on Z,
        /// Left and Right on X.
        /// </summary>
        private enum BoundsBlockPositionType
        {
            Top,
            Bottom,
            Left,
            Right
        }
    }
}
