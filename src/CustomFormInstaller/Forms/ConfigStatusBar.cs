using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CustomFormInstaller.Forms
{
    /// <summary>
    /// Small always-on-top window shown while the service installs. Its close button is disabled.
    /// </summary>
    public class ConfigStatusBar : Form
    {
        // Constante para desativar o botão de fechar
        private const int CP_DISABLE_CLOSE_BUTTON = 0x200;

        // Sobrescrever CreateParams para desativar o botão de fechar
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // The flag is applied to the class style rather than the window style, which is
                // where it takes effect.
                cp.ClassStyle |= CP_DISABLE_CLOSE_BUTTON;
                return cp;
            }
        }

        public ConfigStatusBar()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Marquee style animates without a value, because install progress is not measured.
        /// </summary>
        private ProgressBar progressBar1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigStatusBar));
            progressBar1 = new ProgressBar();
            SuspendLayout();
            // 
            // progressBar1
            // 
            progressBar1.Location = new Point(34, 28);
            progressBar1.MarqueeAnimationSpeed = 1;
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(295, 23);
            progressBar1.Style = ProgressBarStyle.Marquee;
            progressBar1.TabIndex = 0;
            // 
            // ConfigStatusBar
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(361, 79);
            Controls.Add(progressBar1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ConfigStatusBar";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Instalando o Serviço...";
            TopMost = true;
            ResumeLayout(false);
        }

        #endregion
    }
}
