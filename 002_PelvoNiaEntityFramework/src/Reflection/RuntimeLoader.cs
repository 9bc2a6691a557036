using System.Reflection;

namespace PelvoNia.Reflection
{
    /// <summary>
    /// Copies objects built at runtime into known types.
    /// </summary>
    public static class RuntimeLoader
    {
        /// <summary>
        /// Creates a T and copies into it each readable property of source that T has as a
        /// writable property of an assignable type. Names match exactly unless ignoreCase is true.
        /// </summary>
        public static T CopyRuntimeObject<T>(object source, bool ignoreCase)
        {
            T target = (T)Activator.CreateInstance(typeof(T));
            if (source == null)
            {
                return target;
            }
            BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | (ignoreCase ? BindingFlags.IgnoreCase : 0);
            foreach (PropertyInfo sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                PropertyInfo? targetProperty = typeof(T).GetProperty(sourceProperty.Name, flags);
                if (targetProperty == null || !targetProperty.CanWrite || !sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = sourceProperty.GetValue(source);
                if (value == null || targetProperty.PropertyType.IsInstanceOfType(value))
                {
                    targetProperty.SetValue(target, value);
                }
            }
            return target;
        }
    }
}
