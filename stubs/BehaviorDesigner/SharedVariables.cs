// Stand-in for Behavior Designer's shared variables, written from this project's callers: values
// that tasks share through their tree by name, and the built-in kinds the tasks use.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        /// <summary>
        /// A named variable of a task is replaced by the tree's variable of that name.
        /// </summary>
        public string Name { get; set; }

        public abstract void SetValue(object value);

        public abstract object GetValue();
    }

    public class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override void SetValue(object value)
        {
            mValue = (T)value;
        }

        public override object GetValue()
        {
            return mValue;
        }
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value)
        {
            return new SharedBool { mValue = value };
        }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value)
        {
            return new SharedFloat { mValue = value };
        }
    }

    public class SharedInt : SharedVariable<int>
    {
    }

    public class SharedVector2 : SharedVariable<Vector2>
    {
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
    }

    public class SharedQuaternion : SharedVariable<Quaternion>
    {
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
    }
}
