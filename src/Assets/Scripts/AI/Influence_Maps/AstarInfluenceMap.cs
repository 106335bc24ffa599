/*
 * Spreads influence from registered transforms over an A* grid graph, then reshapes it with masks
 * into a final value per node. Scan clears a flat buffer with one entry per node and floods each
 * influencer's value outward from its nearest walkable node, losing a fixed amount per step. It
 * then empties the final mask, raises PostInfluenceMapScan and finds the strongest node again.
 * ApplyMasks writes into the final mask in a fixed order: Min masks merged into a temporary mask,
 * then Penalty and MinCombine masks, then MulFinal masks. Setup must run first because it sizes
 * the buffers and masks to the graph.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Behaviors;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Influence_Maps
{
    public class AstarInfluenceMap : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for an influencer's base value. RegisterInfluencer clamps to it, and the
        /// gizmo drawing divides by it to get a 0..1 fraction.
        /// </summary>
        public const float MaxInfluence = 500;

        [SerializeField]
        private bool _visualDebug;

        /// <summary>
        /// Influencers in registration order. Entries whose transform has been destroyed are
        /// dropped during the next Scan.
        /// </summary>
        private readonly List<InfluencerData> _influencers = new List<InfluencerData>();

        /// <summary>
        /// Influence lost per step between neighbouring nodes: a base of 10 gives 9.7 one step out
        /// and 9.4 two steps out.
        /// </summary>
        private float _decay = 0.3f;

        private GridGraph _graph;

        /// <summary>
        /// Holds the spread result alone, one float per node indexed by NodeInGridIndex. Mask
        /// passes read from it wherever the final mask has no value yet.
        /// </summary>
        private float[] _influenceCleanInfluenceBuffer;

        private GridNode _highestInfluenceNode;

        private bool _isDirty;

        public event Action PostInfluenceMapScan;

        public GridGraph Graph
        {
            get
            {
                return _graph;
            }
        }

        /// <summary>
        /// Resets the cached strongest node and allocates the spread buffer, the spread queue and
        /// both masks for width * depth nodes.
        /// </summary>
        public void Setup(GridGraph graph)
        {
            _isDirty = false;
            _highestInfluenceNode = null;

            _graph = graph;
            BuildGraph(graph.Width, graph.Depth);

            _temporaryMask = new AstarInfluenceMask(graph.width, graph.depth);
            _finalMask = new AstarInfluenceMask(graph.width, graph.depth);
        }

        public float GetTileInfluence(int nodeIndex)
        {
            return _finalMask[nodeIndex];
        }

        private void BuildGraph(int width, int depth)
        {
            int size = width * depth;
            _influenceCleanInfluenceBuffer = new float[size];
            _spreadQueueIndex = new int[size];
        }

        /// <summary>
        /// Ignores null transforms and values of zero or below, and clamps the rest so 800 is
        /// stored as 500. A transform registered twice gets a second entry, which does not raise
        /// the result because spreading keeps the larger value per node.
        /// </summary>
        public void RegisterInfluencer(Transform influencerTransform, float baseInfluence)
        {
            if (influencerTransform == null || baseInfluence <= 0f)
            {
                return;
            }

            baseInfluence = Mathf.Min(baseInfluence, MaxInfluence);

            _influencers.Add(new InfluencerData(influencerTransform, baseInfluence));
        }

        private void OnDestroy()
        {
            if (MonoSingleton<InfluenceMapManager>.instance != null)
            {
                MonoSingleton<InfluenceMapManager>.instance.RemoveMap(this);
            }
        }

        public enum InfluenceType
        {
            ArmyGoal,
            MonsterGoal
        }

        /// <summary>
        /// The buffer is refilled before the final mask is emptied and subscribers are notified, so
        /// handlers work from the fresh spread. The strongest node is found only after they return.
        /// </summary>
        public void Scan()
        {
            if (_graph == null)
            {
                return;
            }

            ClearInfluenceBuffer();

            ApplyInfluencers();

            _finalMask.Clear();

            PostInfluenceMapScan.SafeInvoke();

            _isDirty = true;
            GetNodeWithHighestInfluence();
        }

        private void ClearInfluenceBuffer()
        {
            Array.Clear(_influenceCleanInfluenceBuffer, 0, _influenceCleanInfluenceBuffer.Length);
        }

        /// <summary>
        /// Floods outward from each influencer's node in breadth-first order over
        /// connectedGridNodes. A neighbour takes the current value minus _decay only when that is
        /// strictly higher than what it already holds. Overlapping influencers therefore combine by
        /// maximum, not sum, and spreading stops once the value would fall to zero or below. A base
        /// of 1 reaches three steps: 0.7, 0.4, 0.1.
        /// </summary>
        private void ApplyInfluencers()
        {
            for (int i = 0; i < _influencers.Count; i++)
            {
                InfluencerData influencer = _influencers[i];

                if (!influencer.Transform)
                {
                    // Stepping i back keeps the element that slides into slot i from being
                    // skipped.
                    _influencers.RemoveAt(i);
                    i -= 1;
                    continue;
                }

                // When no walkable node is found, this influencer adds nothing this scan.
                gridNode = (GridNode)AiTools.GetNearestWalkable(_graph, influencer.Transform.position).node;
                if (gridNode == null)
                {
                    continue;
                }
                gridNodeGridIndex = gridNode.NodeInGridIndex;

                #region similar to grid influencer code
                float[] curInfluence = _influenceCleanInfluenceBuffer;

                //reset
                _spreadQueueLength = 0;
                _spreadQueueIterator = 0;
                // The queue is an index array, read at _spreadQueueIterator and appended at
                // _spreadQueueLength. Decay is uniform and nodes are processed in order, so a node
                // is first reached by its fewest steps and with its highest value. Later arrivals
                // are equal or lower and get skipped, so each node is queued at most once per
                // influencer and width * depth slots suffice.
                _spreadQueueIndex[_spreadQueueLength] = gridNodeGridIndex;

                curInfluence[gridNodeGridIndex] = influencer.BaseInfluence;
                _spreadQueueLength++;

                while (_spreadQueueIterator < _spreadQueueLength)
                {
                    _gridNode = _graph.nodes[_spreadQueueIndex[_spreadQueueIterator]];

                    _decayedInfluence = curInfluence[_gridNode.NodeInGridIndex] - _decay;

                    if (_gridNode.connectedGridNodes == null)
                    {
                        Debug.LogError("Connected Grid Nodes haven't been built for influence map " + name, this);
                    }

                    connectedGridNodesAmount = _gridNode.connectedGridNodes.Length;
                    for (int v = 0; v < connectedGridNodesAmount; v++)
                    {
                        _connectionNode = _gridNode.connectedGridNodes[v];
                        connectionNodeInGridIndex = _connectionNode.NodeInGridIndex;

                        _nodeInfluence = curInfluence[connectionNodeInGridIndex];

                        if (_nodeInfluence >= _decayedInfluence)
                        {
                            //already has influence
                            continue;
                        }

                        //only propagate if the decayInfluence is bigger than the node influence
                        curInfluence[connectionNodeInGridIndex] = _decayedInfluence;

                        _spreadQueueIndex[_spreadQueueLength] = connectionNodeInGridIndex;

                        _spreadQueueLength++;
                    }

                    _spreadQueueIterator++;
                }
                #endregion
            }
        }

        private delegate void MaskPassDelegate(InfluenceMapApplication application, ref bool temporaryMaskUsed);

        /// <summary>
        /// Min masks are merged first and multiplied in once. MulFinal runs last because it only
        /// scales nodes that earlier passes already wrote. Flush follows all the passes.
        /// </summary>
        public void ApplyMasks(InfluenceMapApplication[] masks)
        {
            bool temporaryMaskUsed = ApplyMaskPass(masks, ApplyMinMask);

            if (temporaryMaskUsed)
            {
                ApplyMinMask(_temporaryMask);
                temporaryMaskUsed = false;
            }

            ApplyMaskPass(masks, ApplyPenaltyMask);
            ApplyMaskPass(masks, ApplyMulFinalMask);

            _finalMask.Flush();
        }

        /// <summary>
        /// For each index set in the mask, multiplies the final value (or the spread value if the
        /// final mask has none yet) by the mask value. A spread value of 8 with mask 0.5 writes 4.
        /// </summary>
        private void ApplyMinMask(AstarInfluenceMask mask)
        {
            float baseInfluence;
            float maskValue;
                
            int[] indexes = mask.ValueIndexes;
            int indexesLength = mask.ValueIndexesLength;

            for (int i = 0; i < indexesLength; i++)
            {
                int maskIndex = indexes[i];

                baseInfluence = !_finalMask.ContainsIndex(maskIndex) ?
                    _influenceCleanInfluenceBuffer[maskIndex] :
                    _finalMask.CheapGet(maskIndex);

                maskValue = mask.CheapGet(maskIndex);

                _finalMask[maskIndex] = baseInfluence * maskValue;
            }
        }

        /// <summary>
        /// Like the Min product, but the mask value is scaled by Multiplier first: 8 * (0.5 * 2)
        /// stays 8.
        /// </summary>
        private void ApplyMinCombineMask(InfluenceMapApplication maskApplication)
        {
            float baseInfluence;
            float maskValue;

            var mask = maskApplication.Mask;

            int[] indexes = mask.ValueIndexes;
            int indexesLength = mask.ValueIndexesLength;

            for (int i = 0; i < indexesLength; i++)
            {
                int maskIndex = indexes[i];

                baseInfluence = !_finalMask.ContainsIndex(maskIndex) ? 
                    _influenceCleanInfluenceBuffer[maskIndex] : 
                    _finalMask.CheapGet(maskIndex);

                maskValue = mask.CheapGet(maskIndex) * maskApplication.Multiplier;
                _finalMask[maskIndex] = baseInfluence * maskValue;
            }
        }

        private void ApplyMulFinalMask(InfluenceMapApplication mask)
        {
            for (int i = 0; i < mask.Mask.ValueIndexesLength; i++)
            {
                int maskIndex = mask.Mask.ValueIndexes[i];

                if (!_finalMask.ContainsIndex(maskIndex))
                {
                    continue;
                }

                // Blends the factor from 1 toward the mask value by Multiplier. Mask 0.4 at
                // Multiplier 0.5 gives 0.7, so a final 10 becomes 7; Multiplier 0 changes nothing.
                float value = mask.Multiplier * (mask.Mask[maskIndex] - 1) + 1;
                value *= _finalMask.CheapGet(maskIndex);

                _finalMask[maskIndex] = value;
            }
        }

        private AstarInfluenceMask _temporaryMask;
        private AstarInfluenceMask _finalMask;

        /// <summary>
        /// Skips null entries, entries whose Multiplier is -1, and masks whose width or depth
        /// differ from the final mask (with a warning). Returns the flag as the handler left it.
        /// </summary>
        private bool ApplyMaskPass(InfluenceMapApplication[] masks, MaskPassDelegate applicationAction)
        {
            bool temporaryMaskUsed = false;

            for (int i = 0; i < masks.Length; i++)
            {
                if (masks[i] == null || masks[i].Multiplier == -1)
                {
                    continue;
                }

                if (_finalMask.Width != masks[i].Mask.Width || _finalMask.Depth != masks[i].Mask.Depth)
                {
                    Debug.LogWarningFormat("Mask <{0}> is of size {1} (expected {2})", 
                        masks[i].Mask, masks[i].Mask.Width * masks[i].Mask .Depth, _finalMask.Width * _finalMask.Depth);
                    continue;
                }

                applicationAction(masks[i], ref temporaryMaskUsed);
            }

            return temporaryMaskUsed;
        }

        /// <summary>
        /// Searches only indices present in the final mask. A value must be strictly above the best
        /// so far and above 0, so ties keep the earliest index and an empty or non-positive mask
        /// gives null.
        /// </summary>
        public GridNode GetNodeWithHighestInfluence()
        {
            if (!_isDirty && _highestInfluenceNode != null)
            {
                return _highestInfluenceNode;
            }

            float highestInfluence = 0;
            int maxIndex = -1;

            int indexesLeft = _finalMask.ValueIndexesLength;
            for (int i = 0; i < indexesLeft; i++)
            {
                if (_finalMask[_finalMask.ValueIndexes[i]] <= highestInfluence)
                {
                    continue;
                }

                maxIndex = _finalMask.ValueIndexes[i];
                highestInfluence = _finalMask[_finalMask.ValueIndexes[i]];
            }

            _highestInfluenceNode = highestInfluence != 0 ? Graph.nodes[maxIndex] : null;

            _isDirty = false;
            return _highestInfluenceNode;
        }

        //Visual Debug
        public void OnDrawGizmos()
        {
            // Draws the spread buffer, not the masked result. Each box's height is 4 * influence /
            // MaxInfluence and its alpha is that same fraction. An influence of 250 gives height 2
            // and alpha 0.5, lifted by 1 so the box rests on the node.
            if (!_visualDebug || _graph == null || _graph.nodes == null || _influenceCleanInfluenceBuffer == null)
            {
                return;
            }

            Vector3 rect = Vector3.one * _graph.nodeSize;

            for (int index = 0; index < _graph.nodes.Length; index++)
            {
                float influence = _influenceCleanInfluenceBuffer[index];
                if (influence <= 0)
                {
                    continue;
                }

                GridNode graphNode = _graph.nodes[index];
                Vector3 nodePointPosition = (Vector3)graphNode.position;

                float normalized = influence / MaxInfluence;

                rect.y = 4 * normalized;
                nodePointPosition.y += rect.y / 2;

                Gizmos.color = new Color(0, 1, 0, normalized);
                Gizmos.DrawWireCube(nodePointPosition, rect);
            }
        }

        /// <summary>
        /// The first Min application is copied into the temporary mask and later ones are combined
        /// into it.
        /// </summary>
        private void ApplyMinMask(InfluenceMapApplication mask, ref bool temporaryMaskUsed)
        {
            if (mask.ApplicationType == MaskApplicationType.Min)
            {
                if (!temporaryMaskUsed)
                {
                    AstarInfluenceMask.CopyMask(_temporaryMask, mask);
                    temporaryMaskUsed = true;
                }
                else
                {
                    AstarInfluenceMask.CombineMasks(_temporaryMask, mask);
                }
            }
        }

        /// <summary>
        /// Penalty applications go to PenaltyManager against the graph; MinCombine ones are
        /// multiplied into the final mask.
        /// </summary>
        private void ApplyPenaltyMask(InfluenceMapApplication mask, ref bool temporaryMaskUsed)
        {
            if (mask.ApplicationType == MaskApplicationType.Penalty)
            {
                PenaltyManager.ApplyPenaltyMask(Graph, mask);
            }
            else if (mask.ApplicationType == MaskApplicationType.MinCombine)
            {
                ApplyMinCombineMask(mask);
            }
        }

        private void ApplyMulFinalMask(InfluenceMapApplication mask, ref bool temporaryMaskUsed)
        {
            if (mask.ApplicationType == MaskApplicationType.MulFinal)
            {
                ApplyMulFinalMask(mask);
            }
        }

        /// <summary>
        /// Scratch state for ApplyInfluencers, kept in fields and reused across influencers and
        /// scans.
        /// </summary>
        private int _spreadQueueLength;

        private int _spreadQueueIterator;

        private GridNode _connectionNode;

        private int connectedGridNodesAmount;

        private int connectionNodeInGridIndex;

        private int[] _spreadQueueIndex;

        private GridNode _gridNode;

        private int gridNodeGridIndex;

        private GridNode gridNode;

        private float _decayedInfluence;

        private float _nodeInfluence;
    }
}
