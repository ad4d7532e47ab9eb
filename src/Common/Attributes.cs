using System;
using System.Reflection;

namespace Common.Attributes
{
    /// <summary>
    /// Attaches a value under a key to an enum member; a member may carry many, one per key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class AttachDataAttribute : Attribute
    {
        public AttachDataAttribute(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; private set; }

        public object Value { get; private set; }
    }

    public static class AttachDataExtensions
    {
        /// <summary>
        /// The value attached to this enum member under the key, or the default of T when none is.
        /// </summary>
        public static T GetAttachedData<T>(this Enum value, object key)
        {
            FieldInfo member = value.GetType().GetField(value.ToString());
            foreach (AttachDataAttribute data in member.GetCustomAttributes(typeof(AttachDataAttribute), false))
            {
                if (data.Key.Equals(key))
                    return (T)data.Value;
            }
            return default(T);
        }
    }
}
