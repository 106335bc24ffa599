using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Influence_Maps;
using Pathfinding;
using UnityEngine;

/// <summary>
/// Owns the grid graphs the bots' influence maps and the humvees use, laid over the game bounds,
/// one per node size, erosion, collision mask and neighbour count, and the influence maps built
/// on them.
/// </summary>
public class InfluenceMapManager : MonoSingleton<InfluenceMapManager>
{
    private readonly Dictionary<string, GridGraph> _graphs = new Dictionary<string, GridGraph>();
    private readonly List<AstarInfluenceMap> _maps = new List<AstarInfluenceMap>();
    private Bounds _bounds;

    /// <summary>
    /// Raised when every graph was rebuilt, so map owners make their maps again.
    /// </summary>
    public event Action FullReset;

    /// <summary>
    /// The area graphs made from now on cover.
    /// </summary>
    public void SetupBounds(Bounds bounds)
    {
        _bounds = bounds;
    }

    /// <summary>
    /// The graph for these settings, laid over the bounds and scanned the first time it is asked for.
    /// </summary>
    public GridGraph GetGraph(float nodeSize, int erodeIterations, LayerMask layerMask, NumNeighbours neighbours)
    {
        string key = nodeSize + "/" + erodeIterations + "/" + layerMask.value + "/" + neighbours;
        GridGraph graph;
        if (!_graphs.TryGetValue(key, out graph))
        {
            graph = new GridGraph(_bounds.center, Mathf.CeilToInt(_bounds.size.x / nodeSize), Mathf.CeilToInt(_bounds.size.z / nodeSize),
                nodeSize, neighbours, layerMask, erodeIterations);
            AstarPath.active.AddGraph(graph);
            _graphs[key] = graph;
        }
        return graph;
    }

    public AstarInfluenceMap GetNewInfluenceMap(float nodeSize, int erodeIterations, LayerMask layerMask, string name)
    {
        var map = new GameObject(name).AddComponent<AstarInfluenceMap>();
        map.Setup(GetGraph(nodeSize, erodeIterations, layerMask, NumNeighbours.Eight));
        _maps.Add(map);
        return map;
    }

    public void RemoveMap(AstarInfluenceMap map)
    {
        _maps.Remove(map);
    }

    /// <summary>
    /// Spreads every map's influencers and applies their masks again.
    /// </summary>
    public void Scan()
    {
        foreach (var map in _maps.ToArray())
        {
            map.Scan();
        }
    }

    /// <summary>
    /// After the graphs inside the bounds were updated, the maps are scanned over the new graphs;
    /// bounds outside the area the graphs cover change no node, so they need no scan.
    /// </summary>
    public void Refresh(Bounds bounds)
    {
        Refresh(new List<Bounds> { bounds });
    }

    public void Refresh(List<Bounds> bounds)
    {
        if (bounds.Exists(updated => updated.Intersects(_bounds)))
        {
            Scan();
        }
    }

    /// <summary>
    /// Lays new graphs over new bounds; the old graphs leave the pathfinder, the maps are dropped and
    /// FullReset asks their owners for new ones.
    /// </summary>
    public void RebuildAllGraphs(Bounds bounds)
    {
        SetupBounds(bounds);
        foreach (GridGraph graph in _graphs.Values)
        {
            AstarPath.active.RemoveGraph(graph);
        }
        _graphs.Clear();
        _maps.Clear();
        if (FullReset != null)
        {
            FullReset();
        }
    }
}
