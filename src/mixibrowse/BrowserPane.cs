/*
 * Hosts one docked web browser that navigates to the configured start-up address on load, copies
 * its status text into the owning form's first status-bar panel, and loads matching new-window
 * requests in place; form1 must be set before status events arrive.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace mixibrowse
{
	public class BrowserPane : System.Windows.Forms.UserControl
	{
		private Form1 form1;
		private MxWebBrowser wb;
		private System.ComponentModel.Container components = null;

		public BrowserPane()
		{
			InitializeComponent();
		}

		public void Init(Form1 form1)
		{
			this.form1 = form1;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowserPane));
			this.wb = new MxWebBrowser();
			((System.ComponentModel.ISupportInitialize)(this.wb)).BeginInit();
			this.SuspendLayout();
			// 
			// wb
			// 
			this.wb.Backable = false;
			this.wb.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wb.Enabled = true;
			this.wb.Forwardable = false;
			this.wb.Location = new System.Drawing.Point(0, 0);
			this.wb.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("wb.OcxState")));
			this.wb.Size = new System.Drawing.Size(376, 368);
			this.wb.TabIndex = 0;
			this.wb.StatusTextChange += new AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEventHandler(this.browser_StatusTextChange);
			this.wb.NewWindow3 += new AxSHDocVw.DWebBrowserEvents2_NewWindow3EventHandler(this.wb_NewWindow3);
			// 
			// BrowserPane
			// 
			this.Controls.Add(this.wb);
			this.Name = "BrowserPane";
			this.Size = new System.Drawing.Size(376, 368);
			this.Load += new System.EventHandler(this.BrowserPane_Load);
			((System.ComponentModel.ISupportInitialize)(this.wb)).EndInit();
			this.ResumeLayout(false);

		}
		
		#endregion

		public MxWebBrowser GetCurBrowser()
		{
			return this.wb;
		}

		private void browser_StatusTextChange(object sender, AxSHDocVw.DWebBrowserEvents2_StatusTextChangeEvent e)
		{
			// Uses form1 as set by Init or Load; Panels[0] must exist.
			form1.StatusBar.Panels[0].Text = e.text;
		}

		private void BrowserPane_Load(object sender, System.EventArgs e)
		{
			try {
				// Replaces any form set by Init with the parent, which must be a Form1; a failed
				// cast or navigation is silently ignored.
				this.form1 = (Form1)this.Parent;

				GetCurBrowser().Navigate(MixiBrowse.Settings.StartUpUrl);
			} catch (Exception) {
			}
		}
		private void wb_NewWindow3(object sender, AxSHDocVw.DWebBrowserEvents2_NewWindow3Event e)
		{
			// The target is the address the new window asks for; site links are kept out of a
			// new window and opened in this pane.
			if (e.bstrUrl.StartsWith("http://mixi.jp/")) {
				// Setting cancel stops the new window, so the address loads in this pane instead.
				e.cancel = true;
				this.wb.Navigate(e.bstrUrl);
			}
		}
	}
}
