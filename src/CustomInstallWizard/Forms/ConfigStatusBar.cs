/*
 * Window holding only a marquee progress bar, with its close button disabled through the class
 * style.
 */
using System.Windows.Forms;

namespace CustomInstallWizard.Forms
{
    public partial class ConfigStatusBar : Form
    {
        public ConfigStatusBar()
        {
            InitializeComponent();
        }



    }
}
