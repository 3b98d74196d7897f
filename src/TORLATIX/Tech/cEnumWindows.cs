/*
 * Lists the top-level windows of an X display through libX11, recording for each one whether it is
 * viewable and what its title is. GetWindows opens a connection, asks for the root window's
 * children, and reads each child's name and attributes. It then frees the memory Xlib handed back
 * and closes the connection. Items holds only the results of the latest call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TORLATIX.Tech
{
    /// <summary>
    /// An unchanging snapshot of one window; both values are fixed when it is built.
    /// </summary>
    public class cEnumWindowsItem
    {
        private bool m_visible;
        private string m_text;

        public bool Visible
        {
            get { return m_visible; }
        }
        public string Text
        {
            get { return m_text; }
        }

        public cEnumWindowsItem(bool visible, string text)
        {
            m_visible = visible;
            m_text = text;
        }
    }

    /// <summary>
    /// Enumerates the top-level windows of the X display that DISPLAY names, through libX11: on
    /// these machines an X server (Xvfb where there is no desktop) stands in for the Windows
    /// desktop. A window is visible when it is mapped and viewable; its text is its title (WM_NAME).
    /// </summary>
    public class cEnumWindows
    {
        /// <summary>
        /// The same list instance is cleared and refilled by every GetWindows call, so a caller
        /// holding Items sees its contents replaced.
        /// </summary>
        private List<cEnumWindowsItem> m_items = new List<cEnumWindowsItem>();

        public List<cEnumWindowsItem> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// Reads the children of the root window afresh; with no display there are none.
        /// </summary>
        public void GetWindows()
        {
            m_items.Clear();
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            if (display == IntPtr.Zero) return;

            IntPtr root, parent, children;
            uint count;
            // XQueryTree returns nonzero on success and fills children with count window IDs. The
            // IDs are read pointer-sized because an X Window is a C long, which matches
            // IntPtr.Size on Linux.
            if (XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count) != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                    XWindowAttributes attributes;
                    IntPtr name;
                    string text = "";
                    // The name string belongs to Xlib, so it is copied into a managed string
                    // before XFree. A window with no name keeps the empty text.
                    if (XFetchName(display, window, out name) != 0 && name != IntPtr.Zero)
                    {
                        text = Marshal.PtrToStringAnsi(name);
                        XFree(name);
                    }
                    // A failed attribute query counts as not visible. Map state 2 means the window
                    // and all its ancestors are mapped.
                    bool visible = XGetWindowAttributes(display, window, out attributes) != 0 && attributes.map_state == IsViewable;
                    m_items.Add(new cEnumWindowsItem(visible, text));
                }
                if (children != IntPtr.Zero) XFree(children);
            }
            XCloseDisplay(display);
        }

        private const int IsViewable = 2;

        /// <summary>
        /// Fields must match Xlib's layout in order and size: int for C int, IntPtr for pointers
        /// and long-sized values. A shifted field would make map_state read the wrong bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct XWindowAttributes
        {
            public int x, y, width, height, border_width, depth;
            public IntPtr visual, root;
            public int c_class, bit_gravity, win_gravity, backing_store;
            public IntPtr backing_planes, backing_pixel;
            public int save_under;
            public IntPtr colormap;
            public int map_installed, map_state;
            public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
            public int override_redirect;
            public IntPtr screen;
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out uint count);
        [DllImport("libX11")]
        private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
        [DllImport("libX11")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11")]
        private static extern int XFree(IntPtr data);
    }
}
