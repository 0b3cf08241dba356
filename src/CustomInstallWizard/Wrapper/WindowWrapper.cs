/*
 * Wraps a raw window handle as an IWin32Window, so a window known only by its handle can be passed
 * where WinForms expects an owner window.
 */
using System;
using System.Windows.Forms;

namespace CustomInstallWizard.Wrapper
{
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr hwnd;
        public WindowWrapper(System.IntPtr handle)
        {
            hwnd = handle;
        }
        public IntPtr Handle
        {
            get { return hwnd; }
        }
    }
}
