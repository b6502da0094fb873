/*
 * Reflection helpers that forward to Type.GetConstructor and Type.GetMethod, matching on an exact
 * list of parameter types.
 */
namespace IxtaNia.Install.Logging.LogProviders
{
    using System;
    using System.Reflection;

    internal static class TypeExtensions
    {
        internal static ConstructorInfo GetConstructorPortable(this Type type, params Type[] types)
        {
            return type.GetConstructor(types);
        }

        internal static MethodInfo GetMethod(this Type type, string name, params Type[] types)
        {
            return type.GetMethod(name, types);
        }
    }
}
