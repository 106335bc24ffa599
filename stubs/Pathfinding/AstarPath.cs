// Stand-in for the A* Pathfinding Project's scene component, written from this project's
// callers: it holds the graphs and applies graph updates at once.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;

    private readonly List<GridGraph> _graphs = new List<GridGraph>();

    /// <summary>
    /// Updates are applied when asked for, so none is ever queued.
    /// </summary>
    public bool IsAnyGraphUpdateQueued
    {
        get { return false; }
    }

    internal IEnumerable<GridGraph> Graphs
    {
        get { return _graphs; }
    }

    private void Awake()
    {
        active = this;
    }

    /// <summary>
    /// Gives the graph the next graph index; seekers search it from then on.
    /// </summary>
    public void AddGraph(GridGraph graph)
    {
        graph.graphIndex = (uint)_graphs.Count;
        _graphs.Add(graph);
    }

    /// <summary>
    /// Checks every graph's nodes inside the bounds for colliders again.
    /// </summary>
    public void UpdateGraphs(Bounds bounds)
    {
        foreach (GridGraph graph in _graphs)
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
