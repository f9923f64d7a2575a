/*
 * A dialog that edits the shared MixiBrowse.Settings across three tabs: start-up page, proxy and
 * tour. The constructor builds the controls, and the three Init methods then copy the current
 * settings into them. Nothing is written back until OK is clicked; its handler runs the three
 * Apply methods and closes the form. Cancel has DialogResult.Cancel and skips the Apply step. The
 * tour interval is stored in seconds but shown in minutes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mixibrowse
{
    /// <summary>
    /// SettingForm の概要の説明です。
    /// </summary>
    public class SettingForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabStartUp;
        private System.Windows.Forms.TabPage tabProxy;
        private System.Windows.Forms.TabPage tabTour;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonStartUpCandidate;
        private System.Windows.Forms.TextBox textStartUp;
        private System.Windows.Forms.RadioButton radioProxyOriginal;
        private System.Windows.Forms.RadioButton radioProxyIE;
        private System.Windows.Forms.NumericUpDown numericPeriodicTourSpan;
        private System.Windows.Forms.CheckBox checkPeriodicTour;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Taken from MixiBrowse.Settings in the constructor; the Init methods read it and the
        /// Apply methods write to it.
        /// </summary>
        private Settings	settings;
        private System.Windows.Forms.CheckBox checkTourOnStartUp;
        private System.Windows.Forms.ContextMenu contextPageCandidate;
        private System.Windows.Forms.MenuItem menuPageBlank;
        private System.Windows.Forms.MenuItem menuPageTop;
        private System.Windows.Forms.MenuItem menuPageProfile;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox proxyServer;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        public SettingForm()
        {
            //
            // Windows フォーム デザイナ サポートに必要です
            //
            InitializeComponent();


            //settingの読み込みを行う
            settings = MixiBrowse.Settings;
            // These calls must come after InitializeComponent, because they write into the
            // controls it creates.
            InitStartUp();
            InitProxy();
            InitTour();
        }


        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region InitializeComponent

        #region Windows フォーム デザイナで生成されたコード 
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabStartUp = new System.Windows.Forms.TabPage();
			this.panel = new System.Windows.Forms.Panel();
			this.buttonStartUpCandidate = new System.Windows.Forms.Button();
			this.textStartUp = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tabProxy = new System.Windows.Forms.TabPage();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.proxyServer = new System.Windows.Forms.ComboBox();
			this.radioProxyOriginal = new System.Windows.Forms.RadioButton();
			this.radioProxyIE = new System.Windows.Forms.RadioButton();
			this.tabTour = new System.Windows.Forms.TabPage();
			this.checkTourOnStartUp = new System.Windows.Forms.CheckBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.checkPeriodicTour = new System.Windows.Forms.CheckBox();
			this.numericPeriodicTourSpan = new System.Windows.Forms.NumericUpDown();
			this.contextPageCandidate = new System.Windows.Forms.ContextMenu();
			this.menuPageBlank = new System.Windows.Forms.MenuItem();
			this.menuPageTop = new System.Windows.Forms.MenuItem();
			this.menuPageProfile = new System.Windows.Forms.MenuItem();
			this.tabControl.SuspendLayout();
			this.tabStartUp.SuspendLayout();
			this.panel.SuspendLayout();
			this.tabProxy.SuspendLayout();
			this.tabTour.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericPeriodicTourSpan)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonOK.Location = new System.Drawing.Point(172, 224);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 1;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(260, 224);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "キャンセル";
			// 
			// tabControl
			// 
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Controls.Add(this.tabStartUp);
			this.tabControl.Controls.Add(this.tabProxy);
			this.tabControl.Controls.Add(this.tabTour);
			this.tabControl.Location = new System.Drawing.Point(8, 8);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(328, 208);
			this.tabControl.TabIndex = 0;
			// 
			// tabStartUp
			// 
			this.tabStartUp.Controls.Add(this.panel);
			this.tabStartUp.Location = new System.Drawing.Point(4, 21);
			this.tabStartUp.Name = "tabStartUp";
			this.tabStartUp.Size = new System.Drawing.Size(320, 183);
			this.tabStartUp.TabIndex = 0;
			this.tabStartUp.Text = "スタートアップ";
			// 
			// panel
			// 
			this.panel.Controls.Add(this.buttonStartUpCandidate);
			this.panel.Controls.Add(this.textStartUp);
			this.panel.Controls.Add(this.label1);
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(320, 183);
			this.panel.TabIndex = 7;
			// 
			// buttonStartUpCandidate
			// 
			this.buttonStartUpCandidate.Location = new System.Drawing.Point(256, 24);
			this.buttonStartUpCandidate.Name = "buttonStartUpCandidate";
			this.buttonStartUpCandidate.Size = new System.Drawing.Size(24, 20);
			this.buttonStartUpCandidate.TabIndex = 2;
			this.buttonStartUpCandidate.Text = "▼";
			this.buttonStartUpCandidate.Click += new System.EventHandler(this.buttonStartUpCandidate_Click);
			// 
			// textStartUp
			// 
			this.textStartUp.Location = new System.Drawing.Point(8, 24);
			this.textStartUp.Name = "textStartUp";
			this.textStartUp.Size = new System.Drawing.Size(240, 19);
			this.textStartUp.TabIndex = 1;
			this.textStartUp.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "起動時に開くページ：";
			// 
			// tabProxy
			// 
			this.tabProxy.Controls.Add(this.label4);
			this.tabProxy.Controls.Add(this.proxyServer);
			this.tabProxy.Controls.Add(this.radioProxyOriginal);
			this.tabProxy.Controls.Add(this.radioProxyIE);
			this.tabProxy.Controls.Add(this.label5);
			this.tabProxy.Location = new System.Drawing.Point(4, 21);
			this.tabProxy.Name = "tabProxy";
			this.tabProxy.Size = new System.Drawing.Size(320, 183);
			this.tabProxy.TabIndex = 1;
			this.tabProxy.Text = "プロクシ";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(32, 144);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(264, 16);
			this.label5.TabIndex = 8;
			this.label5.Text = "例）proxy.example.com:8080";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 40);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(272, 48);
			this.label4.TabIndex = 8;
			this.label4.Text = "ただし、自動構成スクリプト(proxy.pac)の設定を読みとることはできません。インターネットオプションにて、明示的にプロクシを指定していた場合のみ有効です。";
			// 
			// proxyServer
			// 
			this.proxyServer.Location = new System.Drawing.Point(32, 120);
			this.proxyServer.Name = "proxyServer";
			this.proxyServer.Size = new System.Drawing.Size(216, 20);
			this.proxyServer.TabIndex = 2;
			// 
			// radioProxyOriginal
			// 
			this.radioProxyOriginal.Location = new System.Drawing.Point(16, 96);
			this.radioProxyOriginal.Name = "radioProxyOriginal";
			this.radioProxyOriginal.Size = new System.Drawing.Size(216, 16);
			this.radioProxyOriginal.TabIndex = 1;
			this.radioProxyOriginal.Text = "独自に設定する";
			this.radioProxyOriginal.CheckedChanged += new System.EventHandler(this.radioProxy_CheckedChanged);
			// 
			// radioProxyIE
			// 
			this.radioProxyIE.Location = new System.Drawing.Point(16, 16);
			this.radioProxyIE.Name = "radioProxyIE";
			this.radioProxyIE.Size = new System.Drawing.Size(232, 24);
			this.radioProxyIE.TabIndex = 0;
			this.radioProxyIE.Text = "Internet Explorer の設定を利用する";
			this.radioProxyIE.CheckedChanged += new System.EventHandler(this.radioProxy_CheckedChanged);
			// 
			// tabTour
			// 
			this.tabTour.Controls.Add(this.checkTourOnStartUp);
			this.tabTour.Controls.Add(this.label3);
			this.tabTour.Controls.Add(this.label2);
			this.tabTour.Controls.Add(this.checkPeriodicTour);
			this.tabTour.Controls.Add(this.numericPeriodicTourSpan);
			this.tabTour.Location = new System.Drawing.Point(4, 21);
			this.tabTour.Name = "tabTour";
			this.tabTour.Size = new System.Drawing.Size(320, 183);
			this.tabTour.TabIndex = 2;
			this.tabTour.Text = "巡回";
			// 
			// checkTourOnStartUp
			// 
			this.checkTourOnStartUp.Location = new System.Drawing.Point(24, 104);
			this.checkTourOnStartUp.Name = "checkTourOnStartUp";
			this.checkTourOnStartUp.Size = new System.Drawing.Size(144, 24);
			this.checkTourOnStartUp.TabIndex = 3;
			this.checkTourOnStartUp.Text = "起動時に巡回を行う";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(200, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.TabIndex = 3;
			this.label3.Text = "分 (5～120）";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 23);
			this.label2.TabIndex = 1;
			this.label2.Text = "時間間隔(&S)：";
			// 
			// checkPeriodicTour
			// 
			this.checkPeriodicTour.Location = new System.Drawing.Point(24, 16);
			this.checkPeriodicTour.Name = "checkPeriodicTour";
			this.checkPeriodicTour.TabIndex = 0;
			this.checkPeriodicTour.Text = "定期巡回を行う";
			this.checkPeriodicTour.CheckedChanged += new System.EventHandler(this.checkPeriodicTour_CheckedChanged);
			// 
			// numericPeriodicTourSpan
			// 
			this.numericPeriodicTourSpan.Location = new System.Drawing.Point(120, 48);
			this.numericPeriodicTourSpan.Name = "numericPeriodicTourSpan";
			this.numericPeriodicTourSpan.Size = new System.Drawing.Size(72, 19);
			this.numericPeriodicTourSpan.TabIndex = 2;
			// 
			// contextPageCandidate
			// 
			this.contextPageCandidate.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuPageBlank,
																								 this.menuPageTop,
																								 this.menuPageProfile});
			// 
			// menuPageBlank
			// 
			this.menuPageBlank.Index = 0;
			this.menuPageBlank.Text = "空白ページ(&B)";
			this.menuPageBlank.Click += new System.EventHandler(this.menuPageCandidate_Click);
			// 
			// menuPageTop
			// 
			this.menuPageTop.Index = 1;
			this.menuPageTop.Text = "mixi.jp トップページ(&T)";
			this.menuPageTop.Click += new System.EventHandler(this.menuPageCandidate_Click);
			// 
			// menuPageProfile
			// 
			this.menuPageProfile.Index = 2;
			this.menuPageProfile.Text = "自分のプロフィール(&P)";
			this.menuPageProfile.Click += new System.EventHandler(this.menuPageCandidate_Click);
			// 
			// SettingForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(344, 253);
			this.ControlBox = false;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Name = "SettingForm";
			this.ShowInTaskbar = false;
			this.Text = "設定";
			this.tabControl.ResumeLayout(false);
			this.tabStartUp.ResumeLayout(false);
			this.panel.ResumeLayout(false);
			this.tabProxy.ResumeLayout(false);
			this.tabTour.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericPeriodicTourSpan)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

        #region StartUp
        private void InitStartUp(){
            //read
            textStartUp.Text = settings.StartUpUrl;
        }

        private void ApplyStartUp(){
            //set
            settings.StartUpUrl = textStartUp.Text;
        }

        private void buttonStartUpCandidate_Click(object sender, EventArgs e){
            // Drops the candidate menu just below the button, aligned with the button's left edge.
            contextPageCandidate.Show(buttonStartUpCandidate, new Point(0, buttonStartUpCandidate.Height)); 
        }

        private void menuPageCandidate_Click(object sender, EventArgs e){
                 // All three menu items share this handler, so the sender picks the URL; any other
                 // sender leaves the text unchanged.
                 if (sender.Equals(menuPageBlank)){ textStartUp.Text = "about:blank"; }
            else if (sender.Equals(menuPageTop  )){ textStartUp.Text = "http://mixi.jp/home.pl"; }
            else if (sender.Equals(menuPageProfile)){ textStartUp.Text = "http://mixi.jp/show_profile.pl"; }
        }
        #endregion

        #region Proxy 
        private void InitProxy(){
            //read
            radioProxyIE.Checked = settings.ProxyIE;
            // Setting Checked raises radioProxy_CheckedChanged, which sets whether the server box
            // is enabled.
            radioProxyOriginal.Checked = settings.ProxyOriginal;
            proxyServer.Text = settings.ProxyServer;
        }

        private void ApplyProxy(){
            settings.ProxyIE = radioProxyIE.Checked;
            // ProxyOriginal is always stored as the opposite of ProxyIE. The server text is saved
            // only when the original proxy is chosen; otherwise the stored server is kept.
            settings.ProxyOriginal = !radioProxyIE.Checked;
            if (settings.ProxyOriginal)
                settings.ProxyServer = proxyServer.Text;
        }

        private void radioProxy_CheckedChanged(object sender, EventArgs e)
        {
            // Sets Enabled by which radio raised the event, whatever that radio's new checked
            // state is.
            proxyServer.Enabled = sender.Equals(radioProxyOriginal);
        }
        #endregion

        #region Tour
        private void InitTour(){
            // The range is set before Value is assigned, because a Value outside Minimum–Maximum
            // throws. Integer division turns seconds into minutes; for example, 1830 seconds shows
            // as 30. A stored span from 300 to 7259 seconds fits the 5–120 range.
            numericPeriodicTourSpan.Maximum = 120;
            numericPeriodicTourSpan.Minimum = 5;

            //read
            checkTourOnStartUp.Checked = settings.TourOnStartUp;
            checkPeriodicTour.Checked = settings.PeriodicTour;
            numericPeriodicTourSpan.Value = settings.PeriodicTourSpan / 60;
        }

        private void ApplyTour(){
            //set
            settings.TourOnStartUp = checkTourOnStartUp.Checked;
            settings.PeriodicTour = checkPeriodicTour.Checked;
            // Converts minutes back to seconds, for example 30 becomes 1800; any leftover seconds
            // from the load are lost.
            settings.PeriodicTourSpan = (int)numericPeriodicTourSpan.Value * 60;
        }

        private void checkPeriodicTour_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only Enabled changes here, so ApplyTour still saves checkTourOnStartUp.Checked even
            // while that box is disabled.
            checkTourOnStartUp.Enabled = !checkPeriodicTour.Checked;
            numericPeriodicTourSpan.Enabled = checkPeriodicTour.Checked;
        }
        #endregion

        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // The Apply methods write the controls' values into settings before the form closes.
            ApplyStartUp();
            ApplyTour();
			ApplyProxy();

            Close();
        }
		#endregion // InitializeComponent
	}
}
