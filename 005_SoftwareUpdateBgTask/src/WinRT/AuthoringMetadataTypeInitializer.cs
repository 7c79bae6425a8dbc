/*
 * At module load, registers a lookup with the WinRT runtime that maps the authored ToastBgTask
 * type to its ABI implementation type and returns null for a null or any other type.
 */
using System;
using System.Runtime.CompilerServices;
using SoftwareUpdateBgTask;

namespace WinRT;

static class AuthoringMetadataTypeInitializer
{
    private static Type GetMetadataTypeMapping(Type type)
    {
        if (type is not null)
        {
            if (type == typeof(global::SoftwareUpdateBgTask.ToastBgTask))
            {
                return typeof(global::ABI.Impl.SoftwareUpdateBgTask.ToastBgTask);
            }
        }
        return null;
    }

    /// <summary>
    /// The runtime calls this automatically when the module first loads, so the lookup exists
    /// before other code in the module runs.
    /// </summary>
    [ModuleInitializer]    
    internal static void InitializeAuthoringTypeMapping()
    {
        global::WinRT.ComWrappersSupport.RegisterAuthoringMetadataTypeLookup(GetMetadataTypeMapping);
    }
}
