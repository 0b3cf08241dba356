/*
 * Starts the wizard by running the configuration form as the main window, trying to make the
 * window that was in front at launch its owner.
 */
namespace CustomInstallWizard
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            var handle = GetForegroundWindow();

            var configInstallForm = new ConfigInstallForm();

            // FromHandle returns null for a window this process doesn't own, so the form is then
            // left without an owner.
            var windowOwner = System.Windows.Forms.Control.FromHandle(handle);
            configInstallForm.Owner = (System.Windows.Forms.Form)windowOwner;

            Application.Run(configInstallForm);
        }
    }
}
