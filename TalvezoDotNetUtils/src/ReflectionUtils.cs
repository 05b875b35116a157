/*
 * Reads a named public property by reflection and casts it to T, returning default(T) when no such
 * property exists.
 */
using System.Reflection;

namespace Talvezo.DotNet.Utils
{
    public static class ReflectionUtils
    {
        //https://stackoverflow.com/a/10319654
        public static T GetPropertyValue<T>(object obj, string propName)
        {
            PropertyInfo prop = obj.GetType().GetProperty(propName);
            if (prop == null)
            {
                return default(T);
            }
            else
            {
                // A value of another type throws InvalidCastException, and a null value with a
                // value-type T throws NullReferenceException.
                return (T) (prop.GetValue(obj, null));
            }
        }
    }
}
