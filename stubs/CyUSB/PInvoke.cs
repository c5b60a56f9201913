// Stand-in for the Cypress CyUSB library, written for this project: the OVERLAPPED structure and
// the event handles that AsyncUsbIo uses. Events are managed wait handles kept in a table under
// made-up handle values, so nothing here needs Windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyUSB
{
    /// <summary>
    /// The overlapped block of one asynchronous transfer; only the event handle is used.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OVERLAPPED
    {
        public IntPtr hEvent;
    }

    public static class PInvoke
    {
        private static readonly Dictionary<IntPtr, EventWaitHandle> s_events = new Dictionary<IntPtr, EventWaitHandle>();
        private static long s_lastHandle;

        /// <summary>
        /// Creates an unnamed event, auto-reset unless bManualReset is non-zero, and returns its
        /// handle (never zero). The attributes and name arguments are ignored.
        /// </summary>
        public static IntPtr CreateEvent(uint lpEventAttributes, uint bManualReset, uint bInitialState, uint lpName)
        {
            EventWaitHandle ev = new EventWaitHandle(bInitialState != 0,
                bManualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset);
            lock (s_events)
            {
                IntPtr handle = new IntPtr(++s_lastHandle);
                s_events.Add(handle, ev);
                return handle;
            }
        }

        /// <summary>
        /// Closes an event that CreateEvent returned; false for any other value.
        /// </summary>
        public static bool CloseHandle(IntPtr hObject)
        {
            lock (s_events)
            {
                EventWaitHandle ev;
                if (!s_events.TryGetValue(hObject, out ev))
                {
                    return false;
                }
                s_events.Remove(hObject);
                ev.Close();
                return true;
            }
        }

        /// <summary>
        /// The event behind a handle CreateEvent returned, or null for any other value.
        /// </summary>
        internal static EventWaitHandle GetEvent(IntPtr handle)
        {
            lock (s_events)
            {
                EventWaitHandle ev;
                s_events.TryGetValue(handle, out ev);
                return ev;
            }
        }
    }
}
