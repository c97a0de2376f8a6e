/*
 * Wraps reflection properties of Type as extension methods, so callers query a type through method
 * calls, and gives TextReader a Close that disposes it; each member simply forwards to one
 * framework member and keeps no state.
 */
using System;
using System.IO;
using System.Reflection;

namespace Win81Compatibility
{
    public static class MyExtensions
    {
        public static bool IsTypeAssignableFrom(this Type t1, Type t2)
        {
            return t1.IsAssignableFrom(t2);
        }

        public static bool IsAbstract(this Type type)
        {
            return type.IsAbstract;
        }

        public static Type GetBaseType(this Type type)
        {
            return type.BaseType;
        }

        public static ConstructorInfo GetDefaultConstructorInfo(this Type type)
        {
            // Type.EmptyTypes selects the public parameterless constructor; the result is null
            // when the type has none.
            ConstructorInfo ci = type.GetConstructor(Type.EmptyTypes);
            return ci;
        }

        public static bool IsClass(this Type type)
        {
            return type.IsClass;
        }

        public static bool IsGenericType(this Type type)
        {
            return type.IsGenericType;
        }

        public static bool IsEnum (this Type type)
        {
            return type.IsEnum;
        }

        public static void Close (this TextReader reader)
        {
            reader.Dispose();
        }
    }
}
