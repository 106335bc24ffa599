/*
 * Builds a rectangular ring of cells along the edges of the object's scaled footprint and draws an
 * editor preview of it. CreateCells seeds Unity's Random and picks the element sizes, then
 * DrawZoneCells builds up to four strips: GenerateStrip fills each strip along its length with
 * random sizes chosen by GetCellSize and placed by CreateZoneCell, and PositionStrip turns and
 * moves the strip's holder onto its side. Strips pass state through fields, namely the first
 * cell's depth and the last cell's width and depth, which later strips and TryFixLastCell read.
 * DeleteCells clears everything so CreateCells can build again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.LevelDesign
{
    [System.Serializable]
    public class ZoneDataDummy : MonoBehaviour
    {
        private const string CELL_SIZES_PATH = "CellSizes";
        /// <summary>
        /// Smallest width and depth in world units: the floor for the measured zone size, and the
        /// exact element size a caller's list must contain to be accepted.
        /// </summary>
        private const float MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE = 2f;

        /// <summary>
        /// Set by CreateCells; when true, cells are hidden in the hierarchy, warnings are logged
        /// and gizmos are drawn.
        /// </summary>
        private bool _isEditor;
        /// <summary>
        /// World-scale footprint, at least 2 each; strips 0 and 2 run along the width, strips 1 and
        /// 3 along the depth.
        /// </summary>
        private float _width;
        private float _depth;

        private int _seed;
        private bool _fillZone;

        private CellType _type;
        /// <summary>
        /// Raw outline values as given; the public properties below double them before they bound
        /// cell depth.
        /// </summary>
        private int _depthOutlineBuffer;
        private int _widthOutlineBuffer;
        /// <summary>
        /// Counts strips already placed by PositionStrip and picks each strip's side; only
        /// DeleteCells resets it.
        /// </summary>
        private int _stripIndex;
        /// <summary>
        /// Depth of the cell that ended the last completed strip; the next strip starts this far
        /// along its length so it does not overlap that corner cell.
        /// </summary>
        private float _lastCellBufferZ;
        /// <summary>
        /// Width of that same cell; once nonzero, it caps the depth of cells placed near the start
        /// of the next strip.
        /// </summary>
        private float _lastCellBufferX;
        /// <summary>
        /// Depth of the cell placed at the origin, normally the first cell of strip 0; strip 3 is
        /// shortened by it and TryFixLastCell matches against it.
        /// </summary>
        private float _firstCellBufferZ;
        /// <summary>
        /// Indexed by strip number; each holder parents that strip's cell objects, while
        /// _zoneCellsList holds their ZoneCell components.
        /// </summary>
        private List<GameObject> _holders;
        private List<ZoneCell> _zoneCellsList;

        private Vector3 _currentStartPosition;
        private List<ZoneElement> _zoneElements;
        private GameObject _zoneLogicGameobject;

        /// <summary>
        /// Returns the raw value doubled, e.g. 1 gives 2; strips 0 and 2 use it as their depth
        /// limit, strips 1 and 3 as their near-corner width.
        /// </summary>
        public int DepthOutlineBuffer
        {
            get => _depthOutlineBuffer*2;
        }

        /// <summary>
        /// Doubled the same way; strips 1 and 3 use it as their depth limit.
        /// </summary>
        public int WidthOutlineBuffer
        {
            get => _widthOutlineBuffer*2;
        }

        /// <summary>
        /// The value actually passed to Random.InitState, including one taken from the clock when 0
        /// was given.
        /// </summary>
        public int Seed => _seed;

        /// <summary>
        /// Changes only the stored outline values; cells already built keep their sizes, while the
        /// gizmos use the new values.
        /// </summary>
        public void ModifyZone(int depthOutline, int widthOutline)
        {
            _depthOutlineBuffer = depthOutline;
            _widthOutlineBuffer = widthOutline;
        }

        /// <summary>
        /// Tears the layout down so CreateCells, which returns early while cells exist, can build
        /// again.
        /// </summary>
        public void DeleteCells()
        {
            if (_zoneCellsList.IsNullOrEmpty()) return;

            foreach (var zoneCell in _zoneCellsList)
            {
                // Destroys the ZoneCell component; its GameObject goes with the holder destroyed
                // below.
                DestroyImmediate(zoneCell);
            }

            foreach (var holder in _holders)
            {
                DestroyImmediate(holder);
            }

            _holders.Clear();
            _zoneCellsList.Clear();
            // Without resetting the strip counter and buffers, the next build would choose sides
            // and start offsets from the old layout.
            _stripIndex = 0;

            _lastCellBufferZ = 0f;
            _lastCellBufferX = 0f;
            _firstCellBufferZ = 0f;
        }

        /// <summary>
        /// Calls Spawn on every remaining cell, so CreateCells must have built the list first.
        /// </summary>
        public void SpawnCells(float health, Types.UnitMetaType unitMetaType)
        {
            foreach (var cell in _zoneCellsList)
            {
                cell.Spawn(health, unitMetaType);
            }
        }
        
        /// <summary>
        /// Builds the layout once; later calls return at once until DeleteCells empties the list. A
        /// numberOfStrips of 0 means 4, and values above 4 reach the exception in
        /// GetStripParameters.
        /// </summary>
        public void CreateCells(CellType type, int depthOutline, int widthOutline,
            int numberOfStrips, int seed = 0, bool fillZone = false, bool isEditor = false,
            int numberOfEmptyCells = 0, List<ZoneElement> zoneElements = null)
        {
            if (!_zoneCellsList.IsNullOrEmpty()) return;

            _isEditor = isEditor;
            _fillZone = fillZone;
            _type = type;
            _depthOutlineBuffer = depthOutline;
            _widthOutlineBuffer = widthOutline;
            _zoneCellsList = new List<ZoneCell>();

            // A seed of 0 means one is taken from the clock's ticks, cast to int; the chosen value
            // is stored so Seed reports it.
            if (seed == 0)
            {
                seed = (int)DateTime.Now.Ticks;
            }

            Random.InitState(seed);
            _seed = seed;

            ZoneElementsDataObject zoneElementsDataObject = ZoneElementsDataObject.GetZoneElementsDataObjectWithType(type);
            _zoneLogicGameobject = zoneElementsDataObject.LogicGameobject;

            _zoneElements = GetValidZoneElements(zoneElementsDataObject, zoneElements);

            // The zone is put at the origin with no rotation while strips are built, so new cells'
            // world coordinates match the unrotated layout and PositionStrip's rotations become
            // local ones; the pose is restored afterwards.
            var auxRot = transform.rotation;
            var auxPos = transform.position;
            transform.rotation = Quaternion.identity;
            transform.position = Vector3.zero;
            
            // Lossy scale is the footprint in world units, e.g. a scale of (10, 1, 6) gives width
            // 10 and depth 6; anything under 2 is raised to 2.
            _width = Mathf.Max(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE, transform.lossyScale.x);
            _depth = Mathf.Max(MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE, transform.lossyScale.z);

            numberOfStrips = numberOfStrips != 0 ? numberOfStrips : 4;

            DrawZoneCells(numberOfStrips, numberOfEmptyCells);

            transform.rotation = auxRot;
            transform.position = auxPos;
        }

        /// <summary>
        /// The caller's list is used only outside fill mode and only when it holds an element
        /// exactly 2 by 2; a null or rejected list falls back to the data object's elements.
        /// </summary>
        private List<ZoneElement> GetValidZoneElements(ZoneElementsDataObject zoneElementsDataObject, List<ZoneElement> zoneElements)
        {
            var isValid = false;
            if (zoneElements != null && !_fillZone)
            {
                isValid = zoneElements.Any(zoneElement => zoneElement.Size.x == MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE && zoneElement.Size.y == MINIMUN_REQUIRED_ZONE_ELEMENT_SIZE);

                if (!isValid && _isEditor)
                {
                    Debug.LogWarningFormat("The provided zone elements list for type: {0} is not valid since it has no elements with the minimum required size", _type);
                }
            }

            return !isValid ? zoneElementsDataObject.ZoneElements : zoneElements;
        }

        /// <summary>
        /// Strips are built in order because each reads the buffers left by earlier ones; holders
        /// start at the origin and are placed afterwards by PositionStrip.
        /// </summary>
        private void DrawZoneCells(int numberOfStrips, int numberOfEmptyCells)
        {
            _holders = new List<GameObject>();
            _lastCellBufferZ = 0.0f;

            for (var i = 0; i < numberOfStrips; i++)
            {
                var stripLengths = GetStripParameters(i);

                var holder = new GameObject("ZoneHolder" + i);
                _holders.Add(holder);

                GenerateStrip(holder, stripLengths.StripLength, stripLengths.OutlineDepthLength, stripLengths.OutlineWidthLength);
            }

            // Only a four-sided ring closes back on the first cell, so only then is the last cell
            // resized.
            if (numberOfStrips == 4)
            {
                TryFixLastCell();
            }

            TryGenerateEmptySpaces(numberOfEmptyCells, numberOfStrips);
        }
        
        public struct StripParameters
        {
            public float StripLength;
            public float OutlineDepthLength;
            public float OutlineWidthLength;
        }

        /// <summary>
        /// Strips 1 and 3 swap the two outlines. Strip 3 is shortened by the first cell's depth,
        /// e.g. depth 10 with a first cell 2 deep gives 8, leaving room at the corner where it
        /// meets strip 0.
        /// </summary>
        private StripParameters GetStripParameters(int stripIndex)
        {
            StripParameters stripParameters = new StripParameters();
            switch (stripIndex)
            {
                case 0:
                case 2:
                    stripParameters.StripLength = _width;
                    stripParameters.OutlineDepthLength = DepthOutlineBuffer;
                    stripParameters.OutlineWidthLength = WidthOutlineBuffer;
                    break;
                case 1:
                    stripParameters.StripLength = _depth;
                    stripParameters.OutlineDepthLength = WidthOutlineBuffer;
                    stripParameters.OutlineWidthLength = DepthOutlineBuffer;
                    break;
                case 3:
                    stripParameters.StripLength = _depth - _firstCellBufferZ;
                    stripParameters.OutlineDepthLength = WidthOutlineBuffer;
                    stripParameters.OutlineWidthLength = DepthOutlineBuffer;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Provided OutOfRange stripIndex", gameObject, null);
            }

            return stripParameters;
        }

        /// <summary>
        /// Outside fill mode, when the last recorded cell is deeper than the first cell, it is
        /// swapped for an element of size (last width, first depth), e.g. a 4 by 3 last cell
        /// against first depth 2 needs a 4 by 2 element; with none, it only warns.
        /// </summary>
        private void TryFixLastCell()
        {
            if (_fillZone) return;

            if (_lastCellBufferZ > _firstCellBufferZ)
            {
                var zoneElement = _zoneElements.Find(x => x.Size == new Vector2(_lastCellBufferX,_firstCellBufferZ));

                if (zoneElement == null)
                {
                    Debug.LogWarning("Unable to find a suitable cell scale to fix the last cell");
                    return;
                }

                // The ZoneCell stays; only its ZoneCellGO is destroyed, then Create rebuilds it at
                // the same transform with the new size.
                var lastCell = _zoneCellsList.GetLast();
                DestroyImmediate(lastCell.ZoneCellGO);
                lastCell.Create(_zoneElements, zoneElement.Size.AsVector3(), lastCell.transform, _type, _isEditor, _zoneLogicGameobject);
            }
        }

        /// <summary>
        /// With more than 2 strips the count is clamped to 1..numberOfStrips, otherwise it is 1.
        /// Two cells go to opposite strips: with 4 strips a random base 0 or 1 plus base+2, e.g. 1
        /// and 3; with 3 strips, 0 and 2. Three or more use holders 0 to count-1.
        /// </summary>
        private void TryGenerateEmptySpaces(int numberOfEmptyCells, int numberOfStrips)
        {
            if (numberOfEmptyCells == 0) return;

            var holdersIndexes = new List<int>();
            var quantity = numberOfStrips > 2
                ? Mathf.Clamp(numberOfEmptyCells, 1, numberOfStrips)
                : 1;

            if (quantity == 1)
            {
                // Integer Random.Range excludes the upper bound, so any existing holder can be
                // picked.
                var randomHolder = Random.Range(0, _holders.Count);
                holdersIndexes.Add(randomHolder);
            }
            else if (quantity == 2)
            {
                //would be 0 or 1
                var holderBase = numberOfStrips == 4 ? Random.Range(0, 2) : 0;
                var holderToAdd = holderBase + 2;

                holdersIndexes.Add(holderBase);
                holdersIndexes.Add(holderToAdd);
            }
            else if (quantity > 2)
            {
                for (var j = 0; j < quantity; j++)
                {
                    holdersIndexes.Add(j);
                }
            }

            RemoveRandomCells(holdersIndexes);
        }

        private void RemoveRandomCells(List<int> holdersIndexes)
        {
            foreach (var holderIndex in holdersIndexes)
            {
                RemoveRandomCell(holderIndex);
            }
        }

        /// <summary>
        /// Removes the cell from the list as well, so SpawnCells skips it; a holder with no cells
        /// is left alone.
        /// </summary>
        private void RemoveRandomCell(int holderIndex)
        {
            var holder = _holders[holderIndex];

            if (holder == null) return;

            var cells = holder.GetComponentsInChildren<ZoneCell>();

            if (cells.IsNullOrEmpty()) return;

            var cell = cells[UnityEngine.Random.Range(0, cells.Length)];
            DestroyImmediate(cell.gameObject);
            _zoneCellsList.Remove(cell);
        }

        /// <summary>
        /// Starts past the previous strip's last cell depth, which is 0 for the first strip.
        /// </summary>
        private void GenerateStrip(GameObject holder, float stripLength, float outlineDepth, float outlineWidth)
        {
            _currentStartPosition = new Vector3(_lastCellBufferZ, 0, 0);

            // Ends when CreateZoneCell reports the strip full, or when no element fits the
            // remaining space.
            while (true)
            {
                var stripFinished = CreateZoneCell(_currentStartPosition, holder, stripLength, outlineDepth, outlineWidth);

                if (stripFinished)
                {
                    PositionStrip(holder);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true when the strip is done. Example: length 10 with sizes 4 then 6 wide: the
        /// first cell at x 0 leaves 6, so the next starts at x 4; it leaves 0, so its size becomes
        /// the last-cell buffers.
        /// </summary>
        private bool CreateZoneCell(Vector3 startPosition, GameObject holder, float stripLength, float outlineDepth, float outlineWidth)
        {
            var randomSlice = GetCellSize(startPosition, stripLength, outlineDepth, outlineWidth);

            // Nothing fits the remaining space, so the strip ends here.
            if (randomSlice == Vector3.zero) return true;

            // Only a cell placed at the origin records the first depth.
            if (startPosition == Vector3.zero)
            {
                _firstCellBufferZ = randomSlice.z;
            }

            var cellGameobject = new GameObject("ZoneCellHolder");
            // Position is set before parenting while the holder still sits at the origin, so the
            // cell keeps this offset inside it.
            cellGameobject.transform.position = startPosition;
            cellGameobject.transform.SetParent(holder.transform);

            var zoneCell = cellGameobject.AddComponent<ZoneCell>();
            zoneCell.Create(_zoneElements, randomSlice, cellGameobject.transform, _type, _isEditor, _zoneLogicGameobject);

            if (_isEditor)
            {
                var hideFlagUtil = cellGameobject.AddComponent<HideFlagUtil>();
                hideFlagUtil.SetHideFlags(HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable, includeChildren: true);
            }

            _zoneCellsList.Add(zoneCell);

            //build another cell starting from the last max point we reach
            if (stripLength - startPosition.x - randomSlice.x > 0)
            {
                _currentStartPosition = new Vector3(_currentStartPosition.x + randomSlice.x, 0, 0);
                return false;
            }

            // Recorded only when the strip fills to its end; a strip that stops because nothing
            // fits leaves the previous values.
            _lastCellBufferZ = randomSlice.z;
            _lastCellBufferX = randomSlice.x;

            return true;
        }

        /// <summary>
        /// Collects every element size that fits the remaining length and depth and returns one at
        /// random, or Vector3.zero when none fits.
        /// </summary>
        private Vector3 GetCellSize(Vector3 startPosition, float stripLength, float depthOutline, float widthOutline)
        {
            var validSizes = new List<Vector2>();
            foreach (var zoneElement in _zoneElements)
            {
                // Within widthOutline of a later strip's start, skip elements deeper than the
                // previous strip's last cell width, e.g. a last width of 2 rules out depth 4
                // there.
                if (_lastCellBufferX != 0 && !_fillZone && startPosition.x - _lastCellBufferZ <= widthOutline && zoneElement.Size.y > _lastCellBufferX)
                {
                    continue;
                }

                // In fill mode only an element whose depth exactly equals the remaining depth
                // qualifies; startPosition.z is always 0 here, so that is the whole outline depth.
                if (_fillZone && zoneElement.Size.y != depthOutline - startPosition.z)
                {
                    continue;
                }
                    

                if (zoneElement.Size.x <= stripLength - startPosition.x && zoneElement.Size.y <= depthOutline - startPosition.z)
                {
                    validSizes.Add(zoneElement.Size);
                }
            }

            if (validSizes.IsNullOrEmpty()) return Vector3.zero;
            
            var randomSlice = validSizes[Random.Range(0, validSizes.Count)];
            return randomSlice.AsVector3();
        }

        /// <summary>
        /// Each strip turns a further -90 degrees about Y and moves to the next corner of the unit
        /// local square, which the parent's scale stretches to the full width and depth. SetParent
        /// keeps world scale, so cells are not stretched.
        /// </summary>
        private void PositionStrip(GameObject holder)
        {
            if (_stripIndex == 0)
            {
                holder.transform.SetParent(transform);
            }

            if (_stripIndex == 1)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -90, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(1, 0, 0);
            }

            if (_stripIndex == 2)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -180, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(1, 0, 1);
            }

            if (_stripIndex == 3)
            {
                holder.transform.localRotation = Quaternion.Euler(new Vector3(0, -270, 0));
                holder.transform.SetParent(transform);
                holder.transform.localPosition = new Vector3(0, 0, 1);
            }

            _stripIndex++;
        }

        /// <summary>
        /// White grid of 2-unit squares, a yellow outline of the whole area and a red one inset by
        /// the doubled buffers, e.g. width 10 with WidthOutlineBuffer 2 puts red from x 2 to 8; all
        /// points turn with the transform.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (!_isEditor) return;

            var scaledWidth = transform.lossyScale.x;
            var scaledDepth = transform.lossyScale.z;
            var gridBoxSize = 2;

            DrawHorizontalLines(scaledWidth, scaledDepth, gridBoxSize);
            DrawVerticalLines(scaledWidth, scaledDepth, gridBoxSize);

            DrawBorders(transform.position, scaledWidth, scaledDepth, Color.yellow);
            DrawBorders(transform.position + new Vector3(WidthOutlineBuffer, 0, DepthOutlineBuffer), scaledWidth - (WidthOutlineBuffer * 2), scaledDepth - (DepthOutlineBuffer * 2), Color.red);
        }

        private void DrawHorizontalLines(float scaledWidth, float scaledDepth, float gridBoxSize)
        {
            // Lines are drawn while i stays within the depth, so depth 5 gives lines at 0, 2 and 4
            // and none on the far edge.
            for (var i = 0.0f; i <= scaledDepth; i += gridBoxSize)
            {
                Gizmos.color = Color.white;
                var startPoint = RotatePointAroundPivot(transform.position + new Vector3(0, 0, i), transform.position, transform.rotation);
                var endPoint = RotatePointAroundPivot(transform.position + new Vector3(scaledWidth, 0, i), transform.position, transform.rotation);
                Gizmos.DrawLine(startPoint, endPoint);
            }
        }

        private void DrawVerticalLines(float scaledWidth, float scaledDepth, float gridBoxSize)
        {
            for (var i = 0.0f; i <= scaledWidth; i += gridBoxSize)
            {
                Gizmos.color = Color.white;
                var startPoint = RotatePointAroundPivot(transform.position + new Vector3(i, 0, 0), transform.position, transform.rotation);
                var endPoint = RotatePointAroundPivot(transform.position + new Vector3(i, 0, scaledDepth), transform.position, transform.rotation);
                Gizmos.DrawLine(startPoint, endPoint);
            }
        }

        /// <summary>
        /// Draws the four edges of the rectangle whose corner is at position, each point rotated
        /// about the transform's position.
        /// </summary>
        private void DrawBorders(Vector3 position, float scaledWidth, float scaledDepth, Color color)
        {
            var corner1 = RotatePointAroundPivot(position + new Vector3(0, 0, scaledDepth), transform.position, transform.rotation);
            var corner2 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(corner1, corner2, color);

            var corner3 = RotatePointAroundPivot(position, transform.position, transform.rotation);
            var corner4 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, 0), transform.position, transform.rotation);
            Debug.DrawLine(corner3, corner4, color);

            var corner5 = RotatePointAroundPivot(position, transform.position, transform.rotation);
            var corner6 = RotatePointAroundPivot(position + new Vector3(0, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(corner5, corner6, color);

            var corner7 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, 0), transform.position, transform.rotation);
            var corner8 = RotatePointAroundPivot(position + new Vector3(scaledWidth, 0, scaledDepth), transform.position, transform.rotation);
            Debug.DrawLine(corner7, corner8, color);
        }

        /// <summary>
        /// Rotates the offset from the pivot, then adds the pivot back.
        /// </summary>
        private Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            var rotationOffset = point - pivot;
            rotationOffset = rotation * rotationOffset;
            point = rotationOffset + pivot;
            return point;
        }
    }
}
