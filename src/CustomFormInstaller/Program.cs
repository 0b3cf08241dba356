/*
 * Starts the installer's configuration form as the main window and tries to give it the current
 * foreground window as owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CustomFormInstaller
{
    static class Program
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr GetForegroundWindow();

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var handle = GetForegroundWindow();
            var configForm = new ConfigInstallForm();

            // Control.FromHandle returns null unless the handle belongs to a control in this
            // process, and in that case the form gets no owner.
            var form = (Form)Control.FromHandle(handle);

            configForm.Owner = form;

            Application.Run(configForm);
        }
    }
}
