using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using ABI.System.Collections.Generic;

namespace WinRT.GenericTypeInstantiations
{
    internal static partial class Windows_Foundation_Collections_IMap_2_String__Windows_Foundation_Collections_IVector_1_String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers this map's Lookup, HasKey, GetView, Insert and Remove with the shared
        /// dictionary helper for string keys and string-list values, then loads the matching
        /// key-value iterable so enumerating the map already has its entry points.
        /// </summary>
        unsafe static bool Init()
        {
            // The five function pointers go in the order the helper expects; reordering them would
            // wire one map call to another.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<System.String>, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // The map's enumeration goes through the iterable of key-value pairs, so that
            // instantiation is loaded here rather than left to first use.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// A static initializer runs Init at most once per type, and EnsureInitialized only reads
        /// this value to force that.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Same registration as the string-list map, but the values are lists of
        /// string-to-PropertyDetails maps, so the nested list and map types each need their own
        /// instantiation.
        /// </summary>
        unsafe static bool Init()
        {
            // The value type spelled here must match the nested type in the class name, or the
            // helper gets pointers for a different generic shape.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the iterable of key-value pairs whose value is the nested list, which this map
            // relies on when enumerated.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// Running Init here means touching EnsureInitialized is enough to register the nested map.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// String-to-string map: registers its five methods and loads the iterable of string pairs
        /// it enumerates through.
        /// </summary>
        unsafe static bool Init()
        {
            // Both key and value pass across the boundary as IntPtr, which is why IntPtr appears
            // twice in the type arguments.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.String, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the string-pair iterable so enumerating this map does not hit an unregistered
            // type.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_.EnsureInitialized();
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IVector_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Init for this type is not in this file; this property still ensures it runs once when
        /// EnsureInitialized is first called.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_EventHandler_1_CoreInterface_UIEvent
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Forces one-time setup when ICoreAPIMethods builds its event table.
        /// </summary>
        private static bool Initialized { get; } = Init();
        /// <summary>
        /// Native code calls this directly through a stdcall pointer, so it must not let a managed
        /// exception cross back; every path returns an HRESULT.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, IntPtr sender, global::ABI.CoreInterface.UIEvent args)
        {
            // Turns the raw sender and event arguments into managed objects before calling the
            // handler.
            try
            {
                // Zero is S_OK, so native code sees success only when the managed handler returned
                // normally.
                global::ABI.System.EventHandlerMethods<global::CoreInterface.UIEvent, global::ABI.CoreInterface.UIEvent>.Abi_Invoke(thisPtr, global::WinRT.MarshalInspectable<object>.FromAbi(sender), ABI.CoreInterface.UIEvent.FromAbi(args));
                return 0;
            }
            catch (Exception __exception__)
            {
                // Error info is set before the HRESULT is computed so native code can fetch the
                // details after the call fails.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                // The exception becomes a failing HRESULT, which is how native code learns the
                // handler failed.
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
        }
    }

    internal static partial class Windows_Foundation_Collections_IVectorView_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers First so a string list can be enumerated across the boundary.
        /// </summary>
        unsafe static bool Init()
        {
            // Only First is needed; the iterator it returns has its own registration.
            global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Registration happens once, on first call to EnsureInitialized.
        /// </summary>
        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers First for the pairs of a string-to-string-list map, used by that map's Init.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<System.String>>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers First for the pairs of the nested PropertyDetails map; the key-value type must
        /// match that map's Init exactly.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__Windows_Foundation_Collections_IVector_1_String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers First for string-to-string pairs, which the string map's Init loads.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, System.String>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Lets a list of PropertyDetails maps be enumerated, one map per element.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IVectorView_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers get_Current and GetMany, in that order, for string iterators.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.String, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over string-to-string-list pairs; its element type must match the iterable
        /// registered above.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<System.String>>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers the five map methods for string-to-PropertyDetails maps, which are the
        /// elements of the nested lists.
        /// </summary>
        unsafe static bool Init()
        {
            // The value type is PropertyDetails itself, not a list, unlike the outer map.
            ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::CoreInterface.PropertyDetails, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the iterable of string-PropertyDetails pairs this map enumerates through.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_.EnsureInitialized();
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over pairs whose values are lists of PropertyDetails maps.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over string-to-string pairs.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, System.String>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers get_Key and get_Value for pairs whose value is the nested list; the order is
        /// key first, then value.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Key and value accessors for string-to-string pairs.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.String, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator whose elements are whole string-to-PropertyDetails maps.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Registers First for string-PropertyDetails pairs, loaded from that map's Init.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Key and value accessors for pairs whose value is a string list.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.String>, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over string-PropertyDetails pairs.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Key and value accessors for string-PropertyDetails pairs.
        /// </summary>
        unsafe static bool Init()
        {
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::CoreInterface.PropertyDetails, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        private static bool Initialized { get; } = Init();
    }
}
