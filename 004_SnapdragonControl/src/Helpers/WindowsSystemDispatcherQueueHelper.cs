/*
 * Makes sure the current thread has a Windows.System DispatcherQueue, creating one through the
 * native CreateDispatcherQueueController when none exists. The controller is kept in a field so it
 * stays referenced and one instance creates it at most once.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices;
using Windows.System;


namespace SnapdragonControl.Helpers
{
    public class WindowsSystemDispatcherQueueHelper
    {
        /// <summary>
        /// Null until the native call fills it.
        /// </summary>
        private object m_dispatcherQueueController;

        /// <summary>
        /// Field order and sizes must match the native options struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DispatcherQueueOptions
        {
            internal int dwSize;
            internal int threadType;
            internal int apartmentType;
        }

        [DllImport("CoreMessaging.dll")]
        private static extern int CreateDispatcherQueueController([In] DispatcherQueueOptions options, [In][Out][MarshalAs(UnmanagedType.IUnknown)] ref object dispatcherQueueController);

        public void EnsureWindowsSystemDispatcherQueueController()
        {
            if (Windows.System.DispatcherQueue.GetForCurrentThread() != null)
            {
                // one already exists, so we'll just use it.
                return;
            }

            // Skips creation on later calls from another thread once this instance already holds a
            // controller.
            if (m_dispatcherQueueController == null)
            {
                DispatcherQueueOptions options;
                // Three int fields give a size of 12 bytes.
                options.dwSize = Marshal.SizeOf(typeof(DispatcherQueueOptions));
                options.threadType = 2;    // DQTYPE_THREAD_CURRENT
                options.apartmentType = 2; // DQTAT_COM_STA

                CreateDispatcherQueueController(options, ref m_dispatcherQueueController);
            }
        }
    }
}
