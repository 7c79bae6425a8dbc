/*
 * Registers, for each generic WinRT instantiation that the CoreInterface API needs, the functions
 * WinRT.Runtime uses to call native maps, map views, vectors, iterables, iterators, key-value
 * pairs and the EventHandler<UIEvent> delegate. Each class has a static Initialized property whose
 * initializer runs Init once, the first time a static member is touched; EnsureInitialized only
 * reads it to force that. Init either passes private wrappers to a library helper's InitRcwHelper
 * or InitCcw, or only loads the instantiation it enumerates through, and the map classes do both.
 * The wrappers call native slots by number through VtableCall, with the slot layout noted above
 * each group.
 */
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
        /// Registers the map operations before it loads the iterable, so the map helper has them
        /// from its first use.
        /// </summary>
        unsafe static bool Init()
        {
            // Takes the addresses of the static wrappers below; this needs an unsafe context, and
            // & can only take the address of static methods like these.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<System.String>, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the iterable of key-value pairs whose value is a string list, since
            // enumerating this map yields those pairs.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// Evaluated once by the type initializer; if Init throws, every later access to the class
        /// throws TypeInitializationException.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IMap: Lookup 6, Size 7, HasKey 8, GetView 9, Insert 10, Remove 11, Clear 12.
        private static global::System.Collections.Generic.IList<string> Lookup(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Get<string, global::System.Collections.Generic.IList<string>>(obj, 6, key);
        /// <summary>
        /// HasKey uses slot 8, skipping Size at 7, and returns the native bool for the key.
        /// </summary>
        private static bool HasKey(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 8, key);
        /// <summary>
        /// GetView at slot 9 returns a read-only dictionary with the same key and value types as
        /// the map.
        /// </summary>
        private static global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IList<string>> GetView(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IList<string>>>(obj, 9);
        /// <summary>
        /// Insert passes key then value to slot 10; per IMap, a true result means an existing key's
        /// value was replaced rather than a new key added.
        /// </summary>
        private static bool Insert(IObjectReference obj, string key, global::System.Collections.Generic.IList<string> value) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 10, key, value);
        /// <summary>
        /// Remove returns nothing, so it goes through Invoke rather than a Get call.
        /// </summary>
        private static void Remove(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Invoke(obj, 11, key);
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Same layout as the string-list map, but each value is a list of
        /// string-to-PropertyDetails maps, the shape GetSystemInfo returns.
        /// </summary>
        unsafe static bool Init()
        {
            // The value type argument spells out the whole nested list type so the helper can
            // convert values returned by Lookup and GetView.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads only the iterable of pairs for this map; the classes for the nested list and
            // inner maps are loaded from their own chains.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch of any static member of this class.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IMap: Lookup 6, Size 7, HasKey 8, GetView 9, Insert 10, Remove 11, Clear 12.
        private static global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>> Lookup(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Get<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>(obj, 6, key);
        private static bool HasKey(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 8, key);
        private static global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>> GetView(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>>(obj, 9);
        /// <summary>
        /// Insert passes the key and the whole nested list to slot 10.
        /// </summary>
        private static bool Insert(IObjectReference obj, string key, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>> value) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 10, key, value);
        /// <summary>
        /// Remove at slot 11 takes only the key.
        /// </summary>
        private static void Remove(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Invoke(obj, 11, key);
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// The plainest map: key and value are both strings, as in GetSettingsUsageTips,
        /// GetDriverInfo and GetDisplayInfo.
        /// </summary>
        unsafe static bool Init()
        {
            // Both type argument pairs are string with IntPtr, so keys and values use the same
            // conversion.
            global::ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::System.String, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the iterable of string pairs that enumeration of this map goes through.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// Evaluated once; the property's value is always true when Init returns.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IMap: Lookup 6, Size 7, HasKey 8, GetView 9, Insert 10, Remove 11, Clear 12.
        private static string Lookup(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Get<string, string>(obj, 6, key);
        /// <summary>
        /// HasKey at slot 8 checks for a string key.
        /// </summary>
        private static bool HasKey(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 8, key);
        private static global::System.Collections.Generic.IReadOnlyDictionary<string, string> GetView(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IReadOnlyDictionary<string, string>>(obj, 9);
        /// <summary>
        /// With string values, Insert(obj, "a", "b") passes "a" and then "b" to slot 10 and returns
        /// the native bool.
        /// </summary>
        private static bool Insert(IObjectReference obj, string key, string value) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 10, key, value);
        /// <summary>
        /// Remove at slot 11 passes only the key and has no result.
        /// </summary>
        private static void Remove(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Invoke(obj, 11, key);
    }

    internal static partial class Windows_Foundation_Collections_IVector_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Init here registers no function pointers; touching this only loads the string iterable.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // The string vector and the string vector view below both load the same iterable, so
            // whichever runs second finds it already loaded.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_String.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_EventHandler_1_CoreInterface_UIEvent
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once, first reached from ICoreAPIMethods.MakeRaiseUIEventTable before the
        /// event table is created.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// Registers both directions of the delegate: Do_Abi_Invoke for a managed handler that the
        /// native side holds, and Invoke for a native handler that managed code calls.
        /// </summary>
        unsafe static bool Init()
        {
            // Both calls use the same type arguments, the projected UIEvent and
            // ABI.CoreInterface.UIEvent, so the two directions convert the event arguments the
            // same way.
            global::ABI.System.EventHandlerMethods<global::CoreInterface.UIEvent, global::ABI.CoreInterface.UIEvent>.InitCcw(&Do_Abi_Invoke);
            // Registering Invoke supplies the path for calling a native handler from managed code.
            global::ABI.System.EventHandlerMethods<global::CoreInterface.UIEvent, global::ABI.CoreInterface.UIEvent>.InitRcwHelper(&Invoke);
            return true;
        }

        /// <summary>
        /// The delegate's Invoke is slot 3, after IUnknown.
        /// </summary>
        private static unsafe void Invoke(IObjectReference objRef, object sender, global::CoreInterface.UIEvent args)
        {
            // The native delegate receives ThisPtr as its first argument.
            IntPtr ThisPtr = objRef.ThisPtr;
            // Both marshalers start as default so the finally block can dispose them even if
            // marshaling throws before either is assigned.
            ObjectReferenceValue __sender = default;
            global::ABI.CoreInterface.UIEvent.Marshaler __args = default;
            try
            {
                // sender is marshaled as a plain inspectable whatever its type, while args goes
                // through UIEvent's own marshaler.
                __sender = MarshalInspectable<object>.CreateMarshaler2(sender);
                __args = global::ABI.CoreInterface.UIEvent.CreateMarshaler(args);
                // Slot 3 takes (this, sender, args) and returns an HRESULT; ThrowExceptionForHR
                // turns a failure code into a managed exception, and finally still runs.
                ExceptionHelpers.ThrowExceptionForHR((*(delegate* unmanaged[Stdcall]<IntPtr, IntPtr, global::ABI.CoreInterface.UIEvent, int>**)ThisPtr)[3](ThisPtr, MarshalInspectable<object>.GetAbi(__sender), global::ABI.CoreInterface.UIEvent.GetAbi(__args)));
            }
            finally
            {
                // Disposal runs on success and on failure alike, releasing whatever the two
                // marshalers hold.
                MarshalInspectable<object>.DisposeMarshaler(__sender);
                global::ABI.CoreInterface.UIEvent.DisposeMarshaler(__args);
            }
        }
        /// <summary>
        /// Native code calls this through its address with the stdcall convention; managed code
        /// cannot call it directly, and no exception may escape it.
        /// </summary>
        [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
        private static unsafe int Do_Abi_Invoke(IntPtr thisPtr, IntPtr sender, global::ABI.CoreInterface.UIEvent args)
        {
            // Converts the raw sender and args to managed values and passes them, with thisPtr, to
            // the library's Abi_Invoke.
            try
            {
                global::ABI.System.EventHandlerMethods<global::CoreInterface.UIEvent, global::ABI.CoreInterface.UIEvent>.Abi_Invoke(thisPtr, global::WinRT.MarshalInspectable<object>.FromAbi(sender), ABI.CoreInterface.UIEvent.FromAbi(args));
                // Zero is S_OK, returned when the handler finishes without throwing.
                return 0;
            }
            catch (Exception __exception__)
            {
                // Stores the exception as the thread's error info before returning its HRESULT, so
                // the native caller gets both the code and the details.
                global::WinRT.ExceptionHelpers.SetErrorInfo(__exception__);
                return global::WinRT.ExceptionHelpers.GetHRForException(__exception__);
            }
        }
    }

    internal static partial class Windows_Foundation_Collections_IVectorView_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; Init only loads the string iterable.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Loads the same string iterable as the string vector above.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_String.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// An iterable of strings needs only First, which returns an enumerator over the strings.
        /// </summary>
        unsafe static bool Init()
        {
            // First is the only operation registered for this iterable.
            global::ABI.System.Collections.Generic.IEnumerableMethods<global::System.String, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, when a string vector, vector view or this class is first touched.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<string> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<string>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; Init registers nothing and only loads an iterable.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Uses the same iterable of pairs as the matching map class, so whichever loads first
            // also loads it, and the second EnsureInitialized call finds it already done.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; this view registers nothing itself.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Loads the iterable of string pairs shared with the string-to-string map.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterable of pairs whose key is a string and whose value is a string list, loaded by both
        /// the map and the map view of that shape.
        /// </summary>
        unsafe static bool Init()
        {
            // The element type is KeyValuePair<string, IList<string>>, so First's enumerator
            // yields whole pairs.
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<System.String>>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, however many classes call EnsureInitialized on it.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<string>>> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<string>>>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterable of pairs whose value is the list of PropertyDetails maps; both the nested map
        /// and its view load it.
        /// </summary>
        unsafe static bool Init()
        {
            // The element type carries the whole nested list as the pair value.
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__Windows_Foundation_Collections_IVector_1_String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; Init only loads an iterable.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Loads the iterable of string-list pairs also loaded by the map of that shape.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; this vector class registers no function pointers.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // A vector of maps enumerates as maps, so it loads the iterable whose elements are
            // string-to-PropertyDetails maps; the vector view below loads the same one.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterable of string-to-string pairs, loaded by that map and its view.
        /// </summary>
        unsafe static bool Init()
        {
            // The element type is KeyValuePair<string, string>, so each step of enumeration yields
            // both strings.
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, System.String>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, string>> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, string>>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterable whose elements are whole string-to-PropertyDetails maps, the items of the list
        /// inside GetSystemInfo's result.
        /// </summary>
        unsafe static bool Init()
        {
            // Each element is a dictionary, so First's enumerator yields one inner map per step.
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, whether the vector or the vector view reaches it first.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IVectorView_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; Init only loads an iterable.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Shares the iterable of inner maps with the vector class above.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over strings: Current reads one item at slot 6, GetMany reads a batch at slot
        /// 9.
        /// </summary>
        unsafe static bool Init()
        {
            // Only get_Current and GetMany are registered here; this Init loads nothing else.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.String, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static string get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 6);
        /// <summary>
        /// GetMany fills items from the iterator's position; per IIterator, the uint result counts
        /// the items written, so with 3 items left and a 10-slot array it returns 3.
        /// </summary>
        private static uint GetMany(IObjectReference obj, string[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over string-list pairs; each Current is a whole KeyValuePair with its list.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers Current and GetMany with the pair type as the element type.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<System.String>>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<string>> get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<string>>>(obj, 6);
        /// <summary>
        /// Fills an array of pairs in one call to slot 9 and returns the uint count written.
        /// </summary>
        private static uint GetMany(IObjectReference obj, global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<string>>[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
    }

    internal static partial class Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Map from string to PropertyDetails, the inner maps of GetSystemInfo's result.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers the same five operations as the other map classes, with PropertyDetails
            // values.
            ABI.System.Collections.Generic.IDictionaryMethods<global::System.String, IntPtr, global::CoreInterface.PropertyDetails, IntPtr>.InitRcwHelper(&Lookup, &HasKey, &GetView, &Insert, &Remove);
            // Loads the iterable of string-to-PropertyDetails pairs used to enumerate these inner
            // maps.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_.EnsureInitialized();
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IMap: Lookup 6, Size 7, HasKey 8, GetView 9, Insert 10, Remove 11, Clear 12.
        private static global::CoreInterface.PropertyDetails Lookup(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Get<string, global::CoreInterface.PropertyDetails>(obj, 6, key);
        /// <summary>
        /// HasKey at slot 8 checks for a property name in one inner map.
        /// </summary>
        private static bool HasKey(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 8, key);
        /// <summary>
        /// GetView at slot 9 returns a read-only view with the same key and value types.
        /// </summary>
        private static global::System.Collections.Generic.IReadOnlyDictionary<string, global::CoreInterface.PropertyDetails> GetView(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IReadOnlyDictionary<string, global::CoreInterface.PropertyDetails>>(obj, 9);
        /// <summary>
        /// Insert passes the key and a PropertyDetails value to slot 10.
        /// </summary>
        private static bool Insert(IObjectReference obj, string key, global::CoreInterface.PropertyDetails value) => global::ABI.CoreInterface.VtableCall.GetBool(obj, 10, key, value);
        /// <summary>
        /// Remove at slot 11 takes only the key.
        /// </summary>
        private static void Remove(IObjectReference obj, string key) => global::ABI.CoreInterface.VtableCall.Invoke(obj, 11, key);
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails___
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over pairs whose value is the list of PropertyDetails maps; each Current
        /// carries the whole nested list.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers Current and GetMany for that pair type; this Init loads nothing else.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>> get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>>(obj, 6);
        /// <summary>
        /// Fills an array of these nested pairs at slot 9 and returns the uint count written.
        /// </summary>
        private static uint GetMany(IObjectReference obj, global::System.Collections.Generic.KeyValuePair<string, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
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
            // Registers Current and GetMany with KeyValuePair<string, string> elements.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, System.String>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static global::System.Collections.Generic.KeyValuePair<string, string> get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.KeyValuePair<string, string>>(obj, 6);
        /// <summary>
        /// Batch read at slot 9 into a caller-supplied array of string pairs.
        /// </summary>
        private static uint GetMany(IObjectReference obj, global::System.Collections.Generic.KeyValuePair<string, string>[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails__
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// A single native pair whose value is the list of PropertyDetails maps; Key is at slot 6
        /// and Value at 7.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers only the two getters; pairs are not enumerated, so this Init loads nothing
            // else.
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>>, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IKeyValuePair: Key 6, Value 7.
        private static string get_Key(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 6);
        /// <summary>
        /// Value at slot 7 returns the whole nested list for the pair.
        /// </summary>
        private static global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>> get_Value(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IList<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>>(obj, 7);
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__String
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// A native pair of two strings.
        /// </summary>
        unsafe static bool Init()
        {
            // Both type argument pairs are string with IntPtr, so the key and the value are
            // converted the same way.
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.String, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IKeyValuePair: Key 6, Value 7.
        private static string get_Key(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 6);
        /// <summary>
        /// Value at slot 7 returns the second string; Key uses slot 6 above.
        /// </summary>
        private static string get_Value(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 7);
    }

    internal static partial class Windows_Foundation_Collections_IMapView_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;

        /// <summary>
        /// Evaluated once; this view registers nothing itself.
        /// </summary>
        private static bool Initialized { get; } = Init();

        /// <summary>
        /// WinRT.Runtime calls this instantiation by itself; its elements are enumerated through
        /// the iterable loaded here.
        /// </summary>
        static bool Init()
        {
            // Loads the iterable of string-to-PropertyDetails pairs shared with the matching map.
            _ = global::WinRT.GenericTypeInstantiations.Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_.EnsureInitialized();
            return true;
        }
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IMap_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator whose items are whole string-to-PropertyDetails maps.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers Current and GetMany with dictionary elements.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.IDictionary<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails> get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>>(obj, 6);
        /// <summary>
        /// Fills an array of inner maps at slot 9 and returns the uint count written.
        /// </summary>
        private static uint GetMany(IObjectReference obj, global::System.Collections.Generic.IDictionary<string, global::CoreInterface.PropertyDetails>[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
    }

    internal static partial class Windows_Foundation_Collections_IIterable_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterable of string-to-PropertyDetails pairs, loaded by both the map and the map view of
        /// that shape.
        /// </summary>
        unsafe static bool Init()
        {
            // First is the only operation registered for this iterable.
            ABI.System.Collections.Generic.IEnumerableMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&First);
            return true;
        }

        /// <summary>
        /// Evaluated once, however many classes load it.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterable: First 6.
        private static global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::CoreInterface.PropertyDetails>> First(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IEnumerator<global::System.Collections.Generic.KeyValuePair<string, global::CoreInterface.PropertyDetails>>>(obj, 6);
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__Windows_Foundation_Collections_IVector_1_String_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// A native pair whose value is a string list.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers Key and Value getters with IList<string> as the value type.
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::System.Collections.Generic.IList<global::System.String>, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IKeyValuePair: Key 6, Value 7.
        private static string get_Key(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 6);
        /// <summary>
        /// Value at slot 7 returns the string list held by the pair.
        /// </summary>
        private static global::System.Collections.Generic.IList<string> get_Value(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.IList<string>>(obj, 7);
    }

    internal static partial class Windows_Foundation_Collections_IIterator_1_Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails_
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// Iterator over string-to-PropertyDetails pairs.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers Current and GetMany with KeyValuePair<string, PropertyDetails> elements.
            ABI.System.Collections.Generic.IEnumeratorMethods<global::System.Collections.Generic.KeyValuePair<System.String, global::CoreInterface.PropertyDetails>, IntPtr>.InitRcwHelper(&get_Current, &GetMany);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IIterator: Current 6, HasCurrent 7, MoveNext 8, GetMany 9.
        private static global::System.Collections.Generic.KeyValuePair<string, global::CoreInterface.PropertyDetails> get_Current(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::System.Collections.Generic.KeyValuePair<string, global::CoreInterface.PropertyDetails>>(obj, 6);
        /// <summary>
        /// Fills an array of property pairs at slot 9 and returns the uint count written.
        /// </summary>
        private static uint GetMany(IObjectReference obj, global::System.Collections.Generic.KeyValuePair<string, global::CoreInterface.PropertyDetails>[] items) => global::ABI.CoreInterface.VtableCall.GetMany(obj, 9, items);
    }

    internal static partial class Windows_Foundation_Collections_IKeyValuePair_2_String__CoreInterface_PropertyDetails
    {
        // Called to ensure the class is loaded
        public static bool EnsureInitialized() => Initialized;
        /// <summary>
        /// A native pair of a property name and its PropertyDetails.
        /// </summary>
        unsafe static bool Init()
        {
            // Registers only Key and Value; pairs are not enumerated, so this Init loads nothing
            // else.
            ABI.System.Collections.Generic.KeyValuePairMethods<global::System.String, IntPtr, global::CoreInterface.PropertyDetails, IntPtr>.InitRcwHelper(&get_Key, &get_Value);
            return true;
        }

        /// <summary>
        /// Evaluated once, on first touch.
        /// </summary>
        private static bool Initialized { get; } = Init();

        // IKeyValuePair: Key 6, Value 7.
        private static string get_Key(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<string>(obj, 6);
        /// <summary>
        /// Value at slot 7 returns the PropertyDetails for the pair's key.
        /// </summary>
        private static global::CoreInterface.PropertyDetails get_Value(IObjectReference obj) => global::ABI.CoreInterface.VtableCall.Get<global::CoreInterface.PropertyDetails>(obj, 7);
    }
}
