// Stand-in for the A* Pathfinding Project's grid graph, written from this project's callers: a
// grid of nodes whose walkability comes from the colliders present and whose nearest-node
// queries are computed from the positions asked for.
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public enum NumNeighbours
    {
        Four,
        Eight
    }

    public class GraphNode
    {
        /// <summary>The node's world position (the library's own type casts to Vector3 the same way).</summary>
        public Vector3 position;

        public bool Walkable { get; set; }

        /// <summary>Extra cost of passing the node, in thousandths of a world unit (the library's unit).</summary>
        public uint Penalty { get; set; }
    }

    public class GridNode : GraphNode
    {
        /// <summary>The grid cells next to this one (4 or 8 of them), walkable or not.</summary>
        public GridNode[] connectedGridNodes;

        /// <summary>No collider of the graph's mask is at the node (walkability before erosion).</summary>
        internal bool Clear;

        public int NodeInGridIndex { get; internal set; }
    }

    public class NNConstraint
    {
        /// <summary>Nearest-node queries with it consider walkable nodes only.</summary>
        public static NNConstraint Default
        {
            get { return new NNConstraint(); }
        }
    }

    public struct NNInfo
    {
        public GraphNode node;
    }

    public class GridGraph
    {
        private readonly int _mask;
        private readonly int _erodeIterations;

        public GridNode[] nodes;
        public int width;
        public int depth;
        public float nodeSize;
        public uint graphIndex;

        /// <summary>
        /// Lays width x depth nodes of nodeSize around center, connects each to its 4 or 8
        /// neighbours, and scans them against the colliders in mask.
        /// </summary>
        public GridGraph(Vector3 center, int width, int depth, float nodeSize, NumNeighbours neighbours, int mask, int erodeIterations)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
            _mask = mask;
            _erodeIterations = erodeIterations;
            nodes = new GridNode[width * depth];
            for (int z = 0; z < depth; z++)
            {
                for (int x = 0; x < width; x++)
                {
                    var offset = new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0f, (z + 0.5f - depth * 0.5f) * nodeSize);
                    nodes[z * width + x] = new GridNode { position = center + offset, NodeInGridIndex = z * width + x };
                }
            }
            foreach (GridNode node in nodes)
            {
                int x = node.NodeInGridIndex % width;
                int z = node.NodeInGridIndex / width;
                node.connectedGridNodes = Enumerable.Range(-1, 3)
                    .SelectMany(dz => Enumerable.Range(-1, 3).Select(dx => new { dx, dz }))
                    .Where(d => (d.dx != 0 || d.dz != 0) && (neighbours == NumNeighbours.Eight || d.dx == 0 || d.dz == 0))
                    .Where(d => x + d.dx >= 0 && x + d.dx < width && z + d.dz >= 0 && z + d.dz < depth)
                    .Select(d => nodes[(z + d.dz) * width + x + d.dx])
                    .ToArray();
            }
            Scan(null);
        }

        public int Width
        {
            get { return width; }
        }

        public int Depth
        {
            get { return depth; }
        }

        public NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            GridNode nearest = null;
            foreach (GridNode node in nodes)
            {
                if ((node.Walkable || constraint == null) && (nearest == null || (node.position - position).sqrMagnitude < (nearest.position - position).sqrMagnitude))
                {
                    nearest = node;
                }
            }
            return new NNInfo { node = nearest };
        }

        /// <summary>
        /// Checks the nodes inside the bounds (all of them when null) for colliders again, then
        /// erodes the walkable area by the erode iterations.
        /// </summary>
        internal void Scan(Bounds? bounds)
        {
            foreach (GridNode node in nodes)
            {
                if (bounds == null || bounds.Value.Contains(new Vector3(node.position.x, bounds.Value.center.y, node.position.z)))
                {
                    node.Clear = !Physics.CheckSphere(node.position, nodeSize * 0.5f, _mask);
                }
                node.Walkable = node.Clear;
            }
            for (int i = 0; i < _erodeIterations; i++)
            {
                foreach (GridNode node in nodes.Where(n => n.Walkable && n.connectedGridNodes.Any(c => !c.Walkable)).ToList())
                {
                    node.Walkable = false;
                }
            }
        }
    }
}
