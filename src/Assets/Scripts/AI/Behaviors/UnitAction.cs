using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    /// <summary>
    /// A bot action acting on the unit of type T that runs its tree.
    /// </summary>
    public abstract class UnitAction<T> : Action where T : BaseUnit
    {
        protected T _unit;

        public override void OnAwake()
        {
            base.OnAwake();
            _unit = GetComponent<T>();
        }
    }
}
