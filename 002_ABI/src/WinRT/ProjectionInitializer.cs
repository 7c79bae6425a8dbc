/*
 * When the module loads, before its other code runs, registers this assembly with ComWrappers
 * support.
 */
using System.Runtime.CompilerServices;
using WinRT;

namespace WinRT
{
    internal static class ProjectionInitializer
    {
        [ModuleInitializer]
        public static void InitializeProjection()
        {
            WinRT.ComWrappersSupport.RegisterProjectionAssembly(typeof(ProjectionInitializer).Assembly);
        }
    }
}
