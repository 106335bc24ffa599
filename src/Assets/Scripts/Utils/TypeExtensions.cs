using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Assets.Scripts.Utils
{
    public static class TypeExtensions
    {
        /// <summary>
        /// The instance fields of the type and of its bases below stopType, then those of the
        /// serializable objects these fields hold, so a value kept in such an object is found too.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllFields(this Type type, Type stopType)
        {
            var fields = DeclaredFields(type, stopType).ToList();
            return fields.Concat(fields
                .Where(field => field.FieldType.IsClass && field.FieldType.IsSerializable && field.FieldType != typeof(string))
                .SelectMany(field => DeclaredFields(field.FieldType, typeof(object))));
        }

        private static IEnumerable<FieldInfo> DeclaredFields(Type type, Type stopType)
        {
            for (var current = type; current != null && current != stopType; current = current.BaseType)
            {
                foreach (var field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }
    }
}
