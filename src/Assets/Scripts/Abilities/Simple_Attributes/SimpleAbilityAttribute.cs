/*
 * Reads a numeric field named in data from a MonoBehaviour, runs its value through
 * AttributeFormulas for a level and ability type, and writes the result back into the same field.
 * GetField resolves the FieldInfo through an instance cache, then the static cache, then a
 * reflection search. GetFieldContainer then finds the object that holds the field: either the
 * component itself or one of its fields whose type declares it. Calculate reads the field's
 * current value as its base, so Apply overwrites that base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Abilities.Simple_Attributes
{
    [Serializable]
    public class SimpleAbilityAttribute
    {
        /// <summary>
        /// Shared across all instances, keyed by component type, attribute type and field name, so
        /// two components of the same type and field share one FieldInfo.
        /// </summary>
        private static readonly Dictionary<string, FieldInfo> CachedFields = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// Selects the formula in AttributeFormulas and is also part of the shared cache key.
        /// </summary>
        public Assets.Abilities.SimpleAttributeType Type;

        public MonoBehaviour Component;

        public string FieldName;

        public bool IsVisibleInArmory = true;

        /// <summary>
        /// Set once the holder is found and never cleared, so reassigning Component afterwards
        /// keeps reading and writing the old holder. A failed lookup is not stored and is retried
        /// on the next call.
        /// </summary>
        private object _localCachedFieldContainer;

        private FieldInfo _localCachedFieldInfo;

        private object GetFieldContainer()
        {
            if (_localCachedFieldContainer == null)
            {
                var field = GetField();
                var componentType = Component.GetType();

                var allFields = componentType.GetAllFields(typeof(MonoBehaviour));

                object container = null;

                // The field's ReflectedType differs from the component and its bases when the
                // field belongs to a nested object. That object is then taken from the first
                // component field whose type is exactly that ReflectedType.
                if (field.ReflectedType != null && field.ReflectedType != componentType && !componentType.IsSubclassOf(field.ReflectedType))
                {
                    var containerInfo = allFields.FirstOrDefault(info => info.FieldType == field.ReflectedType);
                    
                    if (containerInfo != null)
                    {
                        container = containerInfo.GetValue(Component);
                    }
                }
                else
                {
                    container = Component;
                }

                if (container == null)
                {
                    Debug.LogError($"{this} failed to find container {field.ReflectedType} for field {field.Name}!");
                    return null;
                }

                _localCachedFieldContainer = container;
            }

            return _localCachedFieldContainer;
        }

        public void Apply(int level, Assets.Scripts.Types.AbilityType abilityType)
        {
            // Level 0 leaves the field untouched.
            if (level == 0)
            {
                return;
            }

            if (!IsValid())
            {
                return;
            }

            try
            {
                var fieldInfo = GetField();

                // Convert.ChangeType turns the formula result into the field's own type. Any
                // failure here is logged below instead of thrown.
                fieldInfo.SetValue(GetFieldContainer(), Convert.ChangeType(Calculate(level, abilityType), fieldInfo.FieldType));
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("Failed to apply simple ability attribute, component:'{0}', type:'{1}' field: '{2}'\n{3}", Component.name, Type, FieldName, exception);
            }
        }

        public object Calculate(int level, Assets.Scripts.Types.AbilityType abilityType)
        {
            if (!IsValid())
            {
                return 0;
            }

            var fieldInfo = GetField();
            var value = GetValue();

            // Int fields keep int values through the cast back; every other field type is unboxed
            // as float.
            if (fieldInfo.FieldType == typeof(int))
            {
                var intValue = (int) value;

                return (int) AttributeFormulas.CalculateResult(intValue, level, Type, abilityType);
            }

            var floatValue = (float) value;

            return AttributeFormulas.CalculateResult(floatValue, level, Type, abilityType);
        }

        public bool IsValid()
        {
            return Component != null && !string.IsNullOrEmpty(FieldName);
        }

        public object GetValue()
        {
            if (!IsValid())
            {
                return null;
            }

            return GetField().GetValue(GetFieldContainer());
        }

        private string GetHash()
        {
            // Plain concatenation with no separator, e.g. component type Game.Gun, Type Damage and
            // field _damage give "Game.GunDamage_damage".
            return $"{Component.GetType().FullName}{Type}{FieldName}";
        }

        private FieldInfo GetField()
        {
            if (_localCachedFieldInfo != null)
            {
                return _localCachedFieldInfo;
            }

            var hash = GetHash();

            if (CachedFields.ContainsKey(hash))
            {
                _localCachedFieldInfo = CachedFields[hash];

                return _localCachedFieldInfo;
            }

            var type = Component.GetType();
            var fields = type.GetAllFields(typeof(MonoBehaviour));
            // The first field with that exact name wins, searching the component's type hierarchy
            // up to MonoBehaviour.
            var field = fields.FirstOrDefault(info => info.Name == FieldName);

            if (field == null)
            {
                Debug.LogError($"{this} failed to find field!");

                return null;
            }

            // Only the shared dictionary is filled here; the instance cache is filled on a later
            // call through the dictionary branch. A name that is not found is not cached, so each
            // call repeats the search and the log.
            CachedFields[hash] = field;

            return field;
        }

        public override string ToString()
        {
            return $"Type: {Type}, Component: {Component}, FieldName: {FieldName}";
        }
    }
}
