/*
 * Looks up the framework's TraceEventType enum by reflection once, in the static constructor, and
 * caches the numeric values of five levels so logging can use them without a compile-time
 * reference to that type.
 */
namespace IxtaNia.Install.Logging.LogProviders
{
    using System;
    using System.Reflection;

    internal static class TraceEventTypeValues
    {
        internal static readonly Type Type;
        internal static readonly int Verbose;
        internal static readonly int Information;
        internal static readonly int Warning;
        internal static readonly int Error;
        internal static readonly int Critical;

        static TraceEventTypeValues()
        {
            // PCL compatibility
            Assembly fxAssembly = typeof(Uri).GetTypeInfo().Assembly;

            Type = fxAssembly.GetType("System.Diagnostics.TraceEventType");

            // When the enum is absent, Type stays null and all five levels keep their default of
            // zero.
            if (Type == null)
            {
                // running on a platform without a BCL implementation of TraceEventType, e.g. silverlight
                return;
            }

            // The names are matched case-sensitively, and Enum.Parse throws if one is missing.
            Verbose = (int)Enum.Parse(Type, "Verbose", false);
            Information = (int)Enum.Parse(Type, "Information", false);
            Warning = (int)Enum.Parse(Type, "Warning", false);
            Error = (int)Enum.Parse(Type, "Error", false);
            Critical = (int)Enum.Parse(Type, "Critical", false);
        }
    }
}
