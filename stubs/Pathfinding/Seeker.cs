// Stand-in for the A* Pathfinding Project's seeker and paths, written from this project's
// callers: a path is searched over the walkable nodes of a grid graph when it is asked for.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        /// <summary>The nodes from the start to the end; empty when no walkable way joins them.</summary>
        public List<GraphNode> path = new List<GraphNode>();
    }

    public class Seeker : MonoBehaviour
    {
        /// <summary>
        /// Paths are searched when asked for, so none is ever pending.
        /// </summary>
        public bool IsDone()
        {
            return true;
        }

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            return StartPath(start, end, callback, -1);
        }

        /// <summary>
        /// Of the graphs in the mask, uses the one with a walkable node nearest the start, and
        /// searches from that node to the walkable node nearest the end.
        /// </summary>
        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, int graphMask)
        {
            GridGraph graph = AstarPath.active.data.Graphs
                .Where(g => g != null && (graphMask & (1 << (int)g.graphIndex)) != 0 && g.GetNearestForce(start, NNConstraint.Default).node != null)
                .OrderBy(g => (g.GetNearestForce(start, NNConstraint.Default).node.position - start).sqrMagnitude)
                .FirstOrDefault();
            var path = new Path();
            if (graph != null)
            {
                path.path = Search((GridNode)graph.GetNearestForce(start, NNConstraint.Default).node, (GridNode)graph.GetNearestForce(end, NNConstraint.Default).node);
            }
            callback(path);
            return path;
        }

        /// <summary>
        /// A* search over walkable connections, by distance between node positions plus the
        /// penalties of the nodes entered.
        /// </summary>
        private static List<GraphNode> Search(GridNode start, GridNode goal)
        {
            var cameFrom = new Dictionary<GridNode, GridNode>();
            var cost = new Dictionary<GridNode, float> { { start, 0f } };
            var closed = new HashSet<GridNode>();
            var open = new PriorityQueue<GridNode, float>();
            open.Enqueue(start, 0f);
            var result = new List<GraphNode>();
            while (open.TryDequeue(out GridNode node, out float _))
            {
                if (node == goal)
                {
                    for (GridNode step = goal; step != null; step = cameFrom.GetValueOrDefault(step))
                    {
                        result.Insert(0, step);
                    }
                    break;
                }
                if (!closed.Add(node))
                {
                    continue;
                }
                foreach (GridNode next in node.connectedGridNodes.Where(n => n.Walkable))
                {
                    float nextCost = cost[node] + Vector3.Distance(node.position, next.position) + next.Penalty * 0.001f;
                    if (!cost.TryGetValue(next, out float known) || nextCost < known)
                    {
                        cost[next] = nextCost;
                        cameFrom[next] = node;
                        open.Enqueue(next, nextCost + Vector3.Distance(next.position, goal.position));
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Smooths a path's world points; the callers read only its nodes, which it leaves as they are.
    /// </summary>
    public class FunnelModifier : MonoBehaviour
    {
    }
}
