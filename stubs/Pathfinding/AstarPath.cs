// Stand-in for the A* Pathfinding Project's scene component, written from this project's
// callers: it holds the graphs and applies graph updates at once.
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    public readonly AstarData data = new AstarData();

    /// <summary>
    /// Updates are applied when asked for, so none is ever queued.
    /// </summary>
    public bool IsAnyGraphUpdateQueued
    {
        get { return false; }
    }

    private void Awake()
    {
        active = this;
    }

    /// <summary>
    /// Gives the graph the first free graph index; seekers search it from then on.
    /// </summary>
    public void AddGraph(GridGraph graph)
    {
        int index = data.Graphs.IndexOf(null);
        if (index < 0)
        {
            index = data.Graphs.Count;
            data.Graphs.Add(null);
        }
        data.Graphs[index] = graph;
        graph.graphIndex = (uint)index;
    }

    /// <summary>
    /// Takes the graph out: no seeker finds it, and its index goes to the next graph added.
    /// </summary>
    public void RemoveGraph(GridGraph graph)
    {
        data.Graphs[(int)graph.graphIndex] = null;
    }

    /// <summary>
    /// Checks every graph's nodes inside the bounds for colliders again.
    /// </summary>
    public void UpdateGraphs(Bounds bounds)
    {
        foreach (GridGraph graph in data.Graphs.Where(g => g != null))
        {
            graph.Scan(bounds);
        }
    }

    /// <summary>Nothing waits: updates are applied by UpdateGraphs.</summary>
    public void FlushGraphUpdates()
    {
    }

    /// <summary>Nothing waits: updates are applied by UpdateGraphs.</summary>
    public void QueueGraphUpdates()
    {
    }

    /// <summary>Nothing waits: updates are applied by UpdateGraphs.</summary>
    public void FlushWorkItems()
    {
    }
}

namespace Pathfinding
{
    /// <summary>
    /// The graphs of the scene, in graph index order.
    /// </summary>
    public class AstarData
    {
        internal readonly List<GridGraph> Graphs = new List<GridGraph>();
    }
}
