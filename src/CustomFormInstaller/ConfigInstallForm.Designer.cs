using System.Windows.Forms;

namespace CustomFormInstaller
{
    partial class ConfigInstallForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigInstallForm));
            this.txtUser = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPassWord = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.txtDataBase = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtTimeOut = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txtPagarMe = new System.Windows.Forms.TextBox();
            this.txtHora = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.txtDiasTotaisCabecalho = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtExpurgoRelatorios = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.txtDiasLogs = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtMilisegundos = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtQuantidadeTentativas = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtDiasMaximos = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.txtExpurgo = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtJson = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtToken = new System.Windows.Forms.TextBox();
            this.checkUserService = new System.Windows.Forms.CheckBox();
            this.lblVersao = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.checkTrusted_Connection = new System.Windows.Forms.CheckBox();
            this.TestConnection = new System.Windows.Forms.Button();
            this.btnSalvar = new System.Windows.Forms.Button();
            this.cbServer = new System.Windows.Forms.ComboBox();
            this.checkIntegrarEquals = new System.Windows.Forms.CheckBox();
            this.checkIntegrarQrBeltaro = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(57, 33);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(257, 20);
            this.txtUser.TabIndex = 4;
            this.txtUser.TextChanged += new System.EventHandler(this.txtUser_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Usuário:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 61);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Senha:";
            // 
            // txtPassWord
            // 
            this.txtPassWord.Location = new System.Drawing.Point(57, 58);
            this.txtPassWord.Name = "txtPassWord";
            this.txtPassWord.Size = new System.Drawing.Size(257, 20);
            this.txtPassWord.TabIndex = 6;
            this.txtPassWord.TextChanged += new System.EventHandler(this.txtPassWord_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 7);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Servidor:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(342, 10);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(41, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Banco:";
            // 
            // txtDataBase
            // 
            this.txtDataBase.Location = new System.Drawing.Point(432, 6);
            this.txtDataBase.Name = "txtDataBase";
            this.txtDataBase.Size = new System.Drawing.Size(221, 20);
            this.txtDataBase.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(342, 33);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "TimeOut (ms):";
            // 
            // txtTimeOut
            // 
            this.txtTimeOut.Location = new System.Drawing.Point(432, 31);
            this.txtTimeOut.Name = "txtTimeOut";
            this.txtTimeOut.Size = new System.Drawing.Size(221, 20);
            this.txtTimeOut.TabIndex = 10;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.txtPagarMe);
            this.groupBox1.Controls.Add(this.txtHora);
            this.groupBox1.Controls.Add(this.label16);
            this.groupBox1.Controls.Add(this.txtDiasTotaisCabecalho);
            this.groupBox1.Controls.Add(this.label15);
            this.groupBox1.Controls.Add(this.txtExpurgoRelatorios);
            this.groupBox1.Controls.Add(this.label14);
            this.groupBox1.Controls.Add(this.txtDiasLogs);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.txtMilisegundos);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.txtQuantidadeTentativas);
            this.groupBox1.Controls.Add(this.label11);
            this.groupBox1.Controls.Add(this.txtDiasMaximos);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.txtExpurgo);
            this.groupBox1.Controls.Add(this.label9);
            this.groupBox1.Controls.Add(this.txtJson);
            this.groupBox1.Controls.Add(this.label10);
            this.groupBox1.Controls.Add(this.txtToken);
            this.groupBox1.Controls.Add(this.checkUserService);
            this.groupBox1.Controls.Add(this.lblVersao);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.groupBox1.Location = new System.Drawing.Point(3, 129);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(650, 259);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Avançado";
            this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(2, 54);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(90, 13);
            this.label17.TabIndex = 18;
            this.label17.Text = "Token Pagar-Me:";
            // 
            // txtPagarMe
            // 
            this.txtPagarMe.Location = new System.Drawing.Point(98, 51);
            this.txtPagarMe.Name = "txtPagarMe";
            this.txtPagarMe.Size = new System.Drawing.Size(534, 20);
            this.txtPagarMe.TabIndex = 19;
            // 
            // txtHora
            // 
            this.txtHora.Location = new System.Drawing.Point(254, 228);
            this.txtHora.Name = "txtHora";
            this.txtHora.Size = new System.Drawing.Size(53, 20);
            this.txtHora.TabIndex = 37;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(3, 228);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(218, 13);
            this.label16.TabIndex = 36;
            this.label16.Text = "Hora exata para gerar relatórios automáticos:";
            // 
            // txtDiasTotaisCabecalho
            // 
            this.txtDiasTotaisCabecalho.Location = new System.Drawing.Point(579, 200);
            this.txtDiasTotaisCabecalho.Name = "txtDiasTotaisCabecalho";
            this.txtDiasTotaisCabecalho.Size = new System.Drawing.Size(53, 20);
            this.txtDiasTotaisCabecalho.TabIndex = 35;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(317, 200);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(244, 13);
            this.label15.TabIndex = 34;
            this.label15.Text = "Dias totais, para cadastrar relatórios auntomáticos:";
            // 
            // txtExpurgoRelatorios
            // 
            this.txtExpurgoRelatorios.Location = new System.Drawing.Point(254, 196);
            this.txtExpurgoRelatorios.Name = "txtExpurgoRelatorios";
            this.txtExpurgoRelatorios.Size = new System.Drawing.Size(53, 20);
            this.txtExpurgoRelatorios.TabIndex = 33;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(1, 199);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(235, 13);
            this.label14.TabIndex = 32;
            this.label14.Text = "Dias totais, para expurgar Relatórios com atraso:";
            // 
            // txtDiasLogs
            // 
            this.txtDiasLogs.Location = new System.Drawing.Point(254, 168);
            this.txtDiasLogs.Name = "txtDiasLogs";
            this.txtDiasLogs.Size = new System.Drawing.Size(53, 20);
            this.txtDiasLogs.TabIndex = 29;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(2, 170);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(202, 13);
            this.label13.TabIndex = 28;
            this.label13.Text = "Dias totais, para manter histórico de log\'s:";
            // 
            // txtMilisegundos
            // 
            this.txtMilisegundos.Location = new System.Drawing.Point(580, 169);
            this.txtMilisegundos.Name = "txtMilisegundos";
            this.txtMilisegundos.Size = new System.Drawing.Size(53, 20);
            this.txtMilisegundos.TabIndex = 31;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(317, 172);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(210, 13);
            this.label12.TabIndex = 30;
            this.label12.Text = "Intervalo de Tempo entre Transações (ms):";
            // 
            // txtQuantidadeTentativas
            // 
            this.txtQuantidadeTentativas.Location = new System.Drawing.Point(580, 140);
            this.txtQuantidadeTentativas.Name = "txtQuantidadeTentativas";
            this.txtQuantidadeTentativas.Size = new System.Drawing.Size(53, 20);
            this.txtQuantidadeTentativas.TabIndex = 27;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(317, 143);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(257, 13);
            this.label11.TabIndex = 26;
            this.label11.Text = "Nº de tentativas para busca de Relatórios na Equals:";
            // 
            // txtDiasMaximos
            // 
            this.txtDiasMaximos.Location = new System.Drawing.Point(254, 140);
            this.txtDiasMaximos.Name = "txtDiasMaximos";
            this.txtDiasMaximos.Size = new System.Drawing.Size(53, 20);
            this.txtDiasMaximos.TabIndex = 25;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 143);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(228, 13);
            this.label6.TabIndex = 24;
            this.label6.Text = "Dias totais, para envio de Histórico de Cartões:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 114);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(79, 13);
            this.label8.TabIndex = 22;
            this.label8.Text = "Pasta Expurgo:";
            // 
            // txtExpurgo
            // 
            this.txtExpurgo.Location = new System.Drawing.Point(98, 110);
            this.txtExpurgo.Name = "txtExpurgo";
            this.txtExpurgo.Size = new System.Drawing.Size(535, 20);
            this.txtExpurgo.TabIndex = 23;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 84);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(69, 13);
            this.label9.TabIndex = 20;
            this.label9.Text = "Pasta Json\'s:";
            // 
            // txtJson
            // 
            this.txtJson.Location = new System.Drawing.Point(98, 80);
            this.txtJson.Name = "txtJson";
            this.txtJson.Size = new System.Drawing.Size(535, 20);
            this.txtJson.TabIndex = 21;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 25);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 13);
            this.label10.TabIndex = 16;
            this.label10.Text = "Token Equals:";
            // 
            // txtToken
            // 
            this.txtToken.Location = new System.Drawing.Point(98, 22);
            this.txtToken.Name = "txtToken";
            this.txtToken.Size = new System.Drawing.Size(535, 20);
            this.txtToken.TabIndex = 17;
            // 
            // checkUserService
            // 
            this.checkUserService.AutoSize = true;
            this.checkUserService.Location = new System.Drawing.Point(320, 230);
            this.checkUserService.Name = "checkUserService";
            this.checkUserService.Size = new System.Drawing.Size(175, 17);
            this.checkUserService.TabIndex = 38;
            this.checkUserService.Text = "Instalar com usuário de serviço ";
            this.checkUserService.UseVisualStyleBackColor = true;
            this.checkUserService.CheckedChanged += new System.EventHandler(this.checkUserService_CheckedChanged);
            // 
            // lblVersao
            // 
            this.lblVersao.AutoSize = true;
            this.lblVersao.Location = new System.Drawing.Point(580, 233);
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new System.Drawing.Size(10, 13);
            this.lblVersao.TabIndex = 40;
            this.lblVersao.Text = ".";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(513, 231);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(61, 13);
            this.label7.TabIndex = 39;
            this.label7.Text = "Versão Api:";
            // 
            // checkTrusted_Connection
            // 
            this.checkTrusted_Connection.AutoSize = true;
            this.checkTrusted_Connection.Location = new System.Drawing.Point(345, 57);
            this.checkTrusted_Connection.Name = "checkTrusted_Connection";
            this.checkTrusted_Connection.Size = new System.Drawing.Size(122, 17);
            this.checkTrusted_Connection.TabIndex = 11;
            this.checkTrusted_Connection.Text = "Trusted_Connection";
            this.checkTrusted_Connection.UseVisualStyleBackColor = true;
            this.checkTrusted_Connection.CheckedChanged += new System.EventHandler(this.checkTrusted_Connection_CheckedChanged);
            // 
            // TestConnection
            // 
            this.TestConnection.Location = new System.Drawing.Point(432, 88);
            this.TestConnection.Name = "TestConnection";
            this.TestConnection.Size = new System.Drawing.Size(98, 25);
            this.TestConnection.TabIndex = 12;
            this.TestConnection.Text = "Testar Conexão";
            this.TestConnection.UseVisualStyleBackColor = true;
            this.TestConnection.Click += new System.EventHandler(this.TestConnection_Click);
            // 
            // btnSalvar
            // 
            this.btnSalvar.Location = new System.Drawing.Point(538, 88);
            this.btnSalvar.Name = "btnSalvar";
            this.btnSalvar.Size = new System.Drawing.Size(98, 25);
            this.btnSalvar.TabIndex = 41;
            this.btnSalvar.Text = "Salvar";
            this.btnSalvar.UseVisualStyleBackColor = true;
            this.btnSalvar.Click += new System.EventHandler(this.BtnSalvar_Click);
            // 
            // cbServer
            // 
            this.cbServer.FormattingEnabled = true;
            this.cbServer.Location = new System.Drawing.Point(57, 7);
            this.cbServer.Margin = new System.Windows.Forms.Padding(2);
            this.cbServer.Name = "cbServer";
            this.cbServer.Size = new System.Drawing.Size(257, 21);
            this.cbServer.TabIndex = 2;
            this.cbServer.SelectedIndexChanged += new System.EventHandler(this.cbServer_SelectedIndexChanged);
            // 
            // checkIntegrarEquals
            // 
            this.checkIntegrarEquals.AutoSize = true;
            this.checkIntegrarEquals.Location = new System.Drawing.Point(9, 96);
            this.checkIntegrarEquals.Name = "checkIntegrarEquals";
            this.checkIntegrarEquals.Size = new System.Drawing.Size(136, 17);
            this.checkIntegrarEquals.TabIndex = 13;
            this.checkIntegrarEquals.Text = "Integrar Cartões Equals";
            this.checkIntegrarEquals.UseVisualStyleBackColor = true;
            this.checkIntegrarEquals.CheckedChanged += new System.EventHandler(this.checkIntegrarEquals_CheckedChanged);
            // 
            // checkIntegrarQrBeltaro
            // 
            this.checkIntegrarQrBeltaro.AutoSize = true;
            this.checkIntegrarQrBeltaro.Location = new System.Drawing.Point(161, 96);
            this.checkIntegrarQrBeltaro.Name = "checkIntegrarQrBeltaro";
            this.checkIntegrarQrBeltaro.Size = new System.Drawing.Size(153, 17);
            this.checkIntegrarQrBeltaro.TabIndex = 14;
            this.checkIntegrarQrBeltaro.Text = "Integrar Qr Beltaro - Pagar-Me";
            this.checkIntegrarQrBeltaro.UseVisualStyleBackColor = true;
            this.checkIntegrarQrBeltaro.CheckedChanged += new System.EventHandler(this.checkIntegrarQrBeltaro_CheckedChanged);
            // 
            // ConfigInstallForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(668, 397);
            this.Controls.Add(this.checkIntegrarQrBeltaro);
            this.Controls.Add(this.checkIntegrarEquals);
            this.Controls.Add(this.checkTrusted_Connection);
            this.Controls.Add(this.TestConnection);
            this.Controls.Add(this.cbServer);
            this.Controls.Add(this.btnSalvar);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtTimeOut);
            this.Controls.Add(this.txtDataBase);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtPassWord);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtUser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigInstallForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurar Instalador";
            this.Load += new System.EventHandler(this.ConfigInstallForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextBox txtUser;
        private Label label1;
        private Label label2;
        private TextBox txtPassWord;
        private Label label3;
        private Label label4;
        private TextBox txtDataBase;
        private Label label5;
        private TextBox txtTimeOut;
        private GroupBox groupBox1;
        private Button TestConnection;
        private Button btnSalvar;
        private ComboBox cbServer;
        private Label lblVersao;
        private Label label7;
        private CheckBox checkTrusted_Connection;
        private CheckBox checkUserService;
        private TextBox txtDiasMaximos;
        private Label label6;
        private Label label8;
        private TextBox txtExpurgo;
        private Label label9;
        private TextBox txtJson;
        private Label label10;
        private TextBox txtToken;
        private TextBox txtQuantidadeTentativas;
        private Label label11;
        private TextBox txtMilisegundos;
        private Label label12;
        private TextBox txtExpurgoRelatorios;
        private Label label14;
        private TextBox txtDiasLogs;
        private Label label13;
        private TextBox txtDiasTotaisCabecalho;
        private Label label15;
        private TextBox txtHora;
        private Label label16;
        private CheckBox checkIntegrarEquals;
        private CheckBox checkIntegrarQrBeltaro;
        private Label label17;
        private TextBox txtPagarMe;
    }
}
