/*
 * Exposes a raw window handle as an IWin32Window, so it can be passed where WinForms expects an
 * owner window.
 */
using System;
using System.Windows.Forms;

namespace CustomFormInstaller.Wrapper
{
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr hwnd;

        public WindowWrapper(IntPtr handle)
        {
            hwnd = handle;
        }

        public IntPtr Handle => hwnd;
    }

}
