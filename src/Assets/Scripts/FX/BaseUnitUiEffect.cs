using UnityEngine;
 
namespace Assets.Scripts.FX
{
    /// <summary>
    /// Handles showing and hiding unit effects and translating them to the correct UI anchor
    /// </summary>
    public abstract class BaseUnitUiEffect : MonoBehaviour
    {
        #region Private Fields

        /// <summary>
        /// The target unit to show the effect on.
        /// </summary>
        private BaseUnit _targetUnit;

        #endregion

        private void OnDestroy()
        {
            if (_targetUnit != null)
            {
                // Clearing runs only when a unit is still set, so BeforeUnitClear never runs twice
                // after ClearEffect.
                ClearEffect();
            }
        }

        public void SetUnit(BaseUnit unit)
        {
            _targetUnit = unit;
            // The hook runs after the field is assigned, so subclasses can read TargetUnit.
            OnUnitSet();
        }

        public virtual void ClearEffect()
        {
            BeforeUnitClear();
            _targetUnit = null;
        }

        protected virtual void OnUnitSet()
        {
        }

        protected virtual void BeforeUnitClear()
        {
        }

        protected BaseUnit TargetUnit
        {
            get { return _targetUnit; }
        }
    }
}
