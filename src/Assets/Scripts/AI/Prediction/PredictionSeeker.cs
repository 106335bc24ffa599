using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Assets.Scripts.AI.Prediction
{
    /// <summary>
    /// Finds the path its unit would walk to a target, and the point a given distance along it.
    /// </summary>
    [RequireComponent(typeof(Seeker))]
    public class PredictionSeeker : MonoBehaviour
    {
        private Seeker _seeker;
        private readonly List<Vector3> _points = new List<Vector3>();

        private void Awake()
        {
            _seeker = GetComponent<Seeker>();
        }

        /// <summary>
        /// Asks for a new path to the target unless the last request is still being searched.
        /// </summary>
        public void SetTarget(Vector3 target)
        {
            if (!_seeker.IsDone())
            {
                return;
            }

            _seeker.StartPath(transform.position, target, path =>
            {
                _points.Clear();
                foreach (var node in path.path)
                {
                    _points.Add((Vector3)node.position);
                }
            });
        }

        /// <summary>
        /// The point the given distance from the unit along its path, the path's end if the path is
        /// shorter, or zero when there is no path.
        /// </summary>
        public Vector3 GetPointOnPathByDistance(float distance)
        {
            if (_points.Count == 0)
            {
                return Vector3.zero;
            }

            var from = transform.position;
            foreach (var point in _points)
            {
                float step = Vector3.Distance(from, point);
                if (step >= distance)
                {
                    return Vector3.MoveTowards(from, point, distance);
                }
                distance -= step;
                from = point;
            }
            return from;
        }
    }
}
