using System.Collections.Generic;
using Assets.Scripts.World;
using RSG;

namespace Assets.Scripts.Managers
{
    /// <summary>
    /// The tutorial's waypoints, in the order of their indexes: one at a time is activated, and
    /// once it is reached the next one is up.
    /// </summary>
    public class ObjectivePointsManager : MonoSingleton<ObjectivePointsManager>
    {
        private readonly List<ObjectivePoint> _points = new List<ObjectivePoint>();

        public void RegisterPoint(ObjectivePoint point)
        {
            _points.Add(point);
            _points.Sort((first, second) => first.Index.CompareTo(second.Index));
        }

        /// <summary>
        /// Null once every point has been reached or has gone with its segment (one a phase left unreached).
        /// </summary>
        public ObjectivePoint GetNextPoint()
        {
            _points.RemoveAll(point => !point);
            return _points.Count > 0 ? _points[0] : null;
        }

        /// <summary>
        /// Shows the next point for the unit (the local player's when null) and resolves when that
        /// unit reaches it; with no point left the promise rejects.
        /// </summary>
        public IPromise ActivateNextPoint(BaseUnit unit = null, bool showVisuals = true)
        {
            Promise promise = new Promise();
            ObjectivePoint point = GetNextPoint();
            if (point == null)
            {
                promise.Reject(new System.InvalidOperationException("No objective point left to activate"));
                return promise;
            }

            point.ObjectivePointReached += reachedPoint =>
            {
                _points.Remove(reachedPoint);
                promise.Resolve();
            };
            point.SetObjectivePoint(true, unit, showVisuals);
            return promise;
        }
    }
}
