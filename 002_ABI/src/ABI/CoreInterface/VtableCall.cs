/*
 * Calls native interface methods by vtable slot, using the stdcall convention. Every helper reads
 * the object's ThisPtr, fetches the function pointer at the slot, casts it to a signature that
 * matches its arguments and calls it. A failing HRESULT is turned into an exception through
 * ExceptionHelpers.ThrowExceptionForHR. Managed arguments are wrapped in marshalers that stay
 * alive across the call and are disposed in a finally. Results are written by the callee into a
 * local and then converted and released by FromAbi. The overloads differ only in how many
 * arguments pass and whether a bool or uint goes by value.
 */
using System;
using WinRT;

namespace ABI.CoreInterface
{
    /// <summary>
    /// Calls a method of a native interface through its vtable slot. Strings and interfaces cross
    /// the boundary as pointers (an HSTRING or an interface pointer), so Marshaler{T} converts them
    /// both ways; what a call hands back is released once it has been converted. Booleans cross as
    /// one byte.
    /// </summary>
    internal static unsafe class VtableCall
    {
        /// <summary>
        /// thisPtr points at the native object, whose first field is the vtable pointer. The first
        /// dereference yields the table and the index yields the function. The slot must exist in
        /// the interface's table, since nothing here checks it.
        /// </summary>
        private static IntPtr Slot(IntPtr thisPtr, int slot) => (*(IntPtr**)thisPtr)[slot];

        /// <summary>
        /// A null marshaler reaches the callee as a null pointer.
        /// </summary>
        private static IntPtr GetAbi<T>(object marshaler) => marshaler is null ? IntPtr.Zero : (IntPtr)Marshaler<T>.GetAbi(marshaler);

        private static void Dispose<T>(object marshaler)
        {
            // Skips null, which is what remains when CreateMarshaler was never reached or threw.
            if (marshaler is not null)
            {
                Marshaler<T>.DisposeMarshaler(marshaler);
            }
        }

        /// <summary>
        /// Converts a returned pointer and releases it.
        /// </summary>
        internal static T FromAbi<T>(IntPtr abi)
        {
            // The finally releases the pointer even when conversion throws. A returned HSTRING or
            // interface reference is therefore released here, and callers must not release it
            // again.
            try
            {
                return Marshaler<T>.FromAbi(abi);
            }
            finally
            {
                Marshaler<T>.DisposeAbi(abi);
            }
        }

        internal static void Invoke(IObjectReference obj, int slot)
        {
            var thisPtr = obj.ThisPtr;
            ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, int>)Slot(thisPtr, slot))(thisPtr));
        }

        internal static void Invoke<A>(IObjectReference obj, int slot, A arg)
        {
            var thisPtr = obj.ThisPtr;
            // Starts as null so the finally can run whether or not CreateMarshaler succeeds.
            object __arg = null;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                // The pointer from GetAbi is valid only while the marshaler lives, which is until
                // Dispose runs in the finally.
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg)));
            }
            finally
            {
                Dispose<A>(__arg);
            }
        }

        internal static void Invoke<A, B>(IObjectReference obj, int slot, A arg, B arg2)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null, __arg2 = null;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                // If this second CreateMarshaler throws, __arg2 stays null and the finally still
                // disposes the first marshaler.
                __arg2 = Marshaler<B>.CreateMarshaler(arg2);
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), GetAbi<B>(__arg2)));
            }
            finally
            {
                Dispose<A>(__arg);
                Dispose<B>(__arg2);
            }
        }

        /// <summary>
        /// A pointer argument followed by a 32-bit unsigned one.
        /// </summary>
        internal static void Invoke<A>(IObjectReference obj, int slot, A arg, uint arg2)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                // The uint goes to the callee by value, without a marshaler.
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, uint, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), arg2));
            }
            finally
            {
                Dispose<A>(__arg);
            }
        }

        internal static void SetBool(IObjectReference obj, int slot, bool value)
        {
            var thisPtr = obj.ThisPtr;
            // true becomes 1 and false becomes 0.
            ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, byte, int>)Slot(thisPtr, slot))(thisPtr, value ? (byte)1 : (byte)0));
        }

        internal static R Get<R>(IObjectReference obj, int slot)
        {
            var thisPtr = obj.ThisPtr;
            IntPtr __retval = default;
            // If the HRESULT is a failure, the throw comes before FromAbi, so no conversion runs.
            ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr*, int>)Slot(thisPtr, slot))(thisPtr, &__retval));
            return FromAbi<R>(__retval);
        }

        internal static R Get<A, R>(IObjectReference obj, int slot, A arg)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null;
            IntPtr __retval = default;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                // The argument's marshaler is disposed in the finally before the result is
                // converted below.
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr*, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), &__retval));
            }
            finally
            {
                Dispose<A>(__arg);
            }
            return FromAbi<R>(__retval);
        }

        internal static bool GetBool(IObjectReference obj, int slot)
        {
            var thisPtr = obj.ThisPtr;
            byte __retval = default;
            ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, byte*, int>)Slot(thisPtr, slot))(thisPtr, &__retval));
            // Any nonzero byte counts as true, so 2 reads the same as 1.
            return __retval != 0;
        }

        internal static bool GetBool<A>(IObjectReference obj, int slot, A arg)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null;
            byte __retval = default;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, byte*, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), &__retval));
            }
            finally
            {
                Dispose<A>(__arg);
            }
            return __retval != 0;
        }

        internal static bool GetBool<A, B>(IObjectReference obj, int slot, A arg, B arg2)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null, __arg2 = null;
            byte __retval = default;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                __arg2 = Marshaler<B>.CreateMarshaler(arg2);
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, IntPtr, byte*, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), GetAbi<B>(__arg2), &__retval));
            }
            finally
            {
                Dispose<A>(__arg);
                Dispose<B>(__arg2);
            }
            return __retval != 0;
        }

        /// <summary>
        /// A pointer argument followed by a one-byte boolean.
        /// </summary>
        internal static bool GetBool<A>(IObjectReference obj, int slot, A arg, bool arg2)
        {
            var thisPtr = obj.ThisPtr;
            object __arg = null;
            byte __retval = default;
            try
            {
                __arg = Marshaler<A>.CreateMarshaler(arg);
                // The bool argument becomes 1 or 0, and the result comes back through the byte
                // pointer.
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, IntPtr, byte, byte*, int>)Slot(thisPtr, slot))(thisPtr, GetAbi<A>(__arg), arg2 ? (byte)1 : (byte)0, &__retval));
            }
            finally
            {
                Dispose<A>(__arg);
            }
            return __retval != 0;
        }

        /// <summary>
        /// IIterator.GetMany: the callee fills a buffer of items.Length pointers and says how many
        /// it wrote; each is converted into items and released.
        /// </summary>
        internal static uint GetMany<T>(IObjectReference obj, int slot, T[] items)
        {
            var thisPtr = obj.ThisPtr;
            // The callee is told the capacity items.Length and writes the pointers into this
            // separate buffer.
            var buffer = new IntPtr[items.Length];
            uint __retval = default;
            // fixed pins the buffer so the garbage collector cannot move it while the callee
            // writes into it. For an empty items array, the pointer passed is null with a capacity
            // of 0.
            fixed (IntPtr* data = buffer)
            {
                ExceptionHelpers.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<IntPtr, int, IntPtr, uint*, int>)Slot(thisPtr, slot))(thisPtr, buffer.Length, (IntPtr)data, &__retval));
            }
            // Only the first __retval entries are converted. For example, with items.Length 10 and
            // a count of 3 back, items[0] to items[2] are set, the rest keep their old values, and
            // 3 is returned.
            for (int i = 0; i < __retval; i++)
            {
                items[i] = FromAbi<T>(buffer[i]);
            }
            return __retval;
        }
    }
}
