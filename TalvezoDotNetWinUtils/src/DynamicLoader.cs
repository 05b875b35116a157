/*
 * Finds types in an assembly by reflection, filtered by attribute or by assignability to a
 * provider type, and creates instances through their parameterless constructors. Exceptions from
 * GetTypes or Activator.CreateInstance propagate to the caller, so one type that cannot be built
 * stops the whole call. GetAssemblyByName looks up an already loaded assembly that can then be
 * passed to these scans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Talvezo.DotNet.WinUtils
{
    public static class DynamicLoader
    {
        /// <summary>
        /// Runs lazily, so GetTypes runs and throws only when the result is enumerated. Attributes
        /// inherited from base classes count as a match.
        /// </summary>
        public static IEnumerable<Type> GetTypesWithAttribute<AttType>(Assembly assembly, bool includeAbstract = false)
        {
            foreach (Type curType in assembly.GetTypes())
            {
                if (curType.IsAbstract && !includeAbstract) continue;

                if (curType.GetCustomAttributes(typeof(AttType), true).Length > 0)
                {
                    yield return curType;
                }
            }
        }

        public static IList<T> GetProviders<T>(Assembly assembly) where T : class
        {
            var list = new List<T>();

            // Interfaces and abstract classes are excluded. T itself is included when it is a
            // concrete class.
            var types = assembly.GetTypes().Where(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToList();

            foreach (var item in types)
            {
                list.Add((T)Activator.CreateInstance(item));
            }

            return list;
        }

        public static IList<T> GetProviders<T, TAttr>(Assembly assembly) where T : class where TAttr : Attribute
        {
            var list = new List<T>();

            var types = assembly.GetTypes().Where(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToList();

            foreach (var item in types)
            {
                // Attribute.GetCustomAttribute throws AmbiguousMatchException if a type carries
                // more than one TAttr.
                var attr = Attribute.GetCustomAttribute(item, typeof(TAttr)) as TAttr;
                if (attr != null) list.Add((T)Activator.CreateInstance(item));
            }

            return list;
        }

        public static IList<T> GetProviders<T, TAttr>(Assembly assembly, string[] providers) where T : class where TAttr : AttributeBase
        {
            var list = new List<T>();

            var types = assembly.GetTypes().Where(t => !t.IsAbstract && typeof(T).IsAssignableFrom(t)).ToList();

            foreach (var item in types)
            {
                var attr = Attribute.GetCustomAttribute(item, typeof(TAttr)) as TAttr;
                if (attr == null)
                    continue;

                // One new instance is added per matching name, so a name listed twice, even with
                // different case, yields two instances of the type.
                foreach (var p in providers)
                {
                    if (string.Compare(attr.Name, p, StringComparison.InvariantCultureIgnoreCase) == 0)
                        list.Add((T)Activator.CreateInstance(item));
                }
            }

            return list;
        }

        /// <summary>
        /// Only assemblies already loaded into the current AppDomain are searched, and the simple
        /// name comparison is case-sensitive. The result is null when nothing matches, and
        /// SingleOrDefault throws when two loaded assemblies share the name.
        /// </summary>
        public static Assembly GetAssemblyByName(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
              .SingleOrDefault(assembly => assembly.GetName().Name == name);
        }
    }
}
