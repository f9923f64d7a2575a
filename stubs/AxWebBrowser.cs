// Stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw, SHDocVw, mshtml),
// which is not on this machine. It renders no page: it keeps a history of the URLs it is asked
// to open, raises the events the program listens to, and paints its current URL and the last
// command it was given.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SHDocVw
{
	// docobj.h
	public enum OLECMDID
	{
		OLECMDID_OPEN = 1,
		OLECMDID_SAVEAS = 4,
		OLECMDID_PRINT = 6,
		OLECMDID_PRINTPREVIEW = 7,
		OLECMDID_PROPERTIES = 10,
		OLECMDID_CUT = 11,
		OLECMDID_COPY = 12,
		OLECMDID_PASTE = 13,
		OLECMDID_SELECTALL = 17,
		OLECMDID_ZOOM = 19
	}

	public enum OLECMDEXECOPT
	{
		OLECMDEXECOPT_DODEFAULT = 0
	}

	// exdisp.h
	public enum CommandStateChangeConstants
	{
		CSC_UPDATECOMMANDS = -1,
		CSC_NAVIGATEFORWARD = 1,
		CSC_NAVIGATEBACK = 2
	}
}

namespace mshtml
{
	public interface IHTMLWindow2
	{
		void focus();
	}

	public interface IHTMLDocument2
	{
		IHTMLWindow2 parentWindow { get; }
	}
}

namespace AxSHDocVw
{
	public class DWebBrowserEvents2_StatusTextChangeEvent
	{
		public string text;

		public DWebBrowserEvents2_StatusTextChangeEvent(string text)
		{
			this.text = text;
		}
	}

	public class DWebBrowserEvents2_NewWindow3Event
	{
		public bool cancel;
		public string bstrUrl;
	}

	public class DWebBrowserEvents2_CommandStateChangeEvent
	{
		public int command;
		public bool enable;

		public DWebBrowserEvents2_CommandStateChangeEvent(int command, bool enable)
		{
			this.command = command;
			this.enable = enable;
		}
	}

	public delegate void DWebBrowserEvents2_StatusTextChangeEventHandler(object sender, DWebBrowserEvents2_StatusTextChangeEvent e);
	public delegate void DWebBrowserEvents2_NewWindow3EventHandler(object sender, DWebBrowserEvents2_NewWindow3Event e);
	public delegate void DWebBrowserEvents2_CommandStateChangeEventHandler(object sender, DWebBrowserEvents2_CommandStateChangeEvent e);

	//======================================================================
	//	AxSHDocVw.AxWebBrowser
	//	WebBrowser コントロールの代わり
	//======================================================================
	public class AxWebBrowser : Control, ISupportInitialize
	{
		// CGID_IWebBrowser: IE's own command group (1 find, 2 view source)
		private static readonly Guid CGID_IWebBrowser = new Guid("ED016940-BD5B-11cf-BA4E-00C04FD70816");
		private const int OLECMDERR_E_UNKNOWNGROUP = unchecked((int)0x80040104);

		private ArrayList history = new ArrayList();
		private int current = -1;
		private bool backable, forwardable;
		private string lastCommand = "";
		private AxHost.State ocxState;
		private HtmlDocument document;

		public event DWebBrowserEvents2_StatusTextChangeEventHandler StatusTextChange;
		public event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
		public event DWebBrowserEvents2_CommandStateChangeEventHandler CommandStateChange;

		public AxWebBrowser()
		{
			this.document = new HtmlDocument(this);
			this.BackColor = SystemColors.Window;
		}

		public AxHost.State OcxState {
			get { return this.ocxState; }
			set { this.ocxState = value; }
		}

		public string LocationURL {
			get { return this.current < 0 ? "" : (string)this.history[this.current]; }
		}

		public string LastCommand {
			get { return this.lastCommand; }
		}

		public object Document {
			get { return this.document; }
		}

		public void BeginInit() { }
		public void EndInit() { }

		//-----------------------------------------------------
		//	Navigate2
		//	"_blank" を指定すると、ページのスクリプトのように
		//	ステータスを変えずに新しいウィンドウを求める
		//-----------------------------------------------------
		public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			// Flags, PostData and Headers are ignored and nothing is fetched, whereas the real
			// control sends post data and extra headers with the request.
			string url = (string)URL;
			if ("_blank".Equals(TargetFrameName)) {
				DWebBrowserEvents2_NewWindow3Event e = new DWebBrowserEvents2_NewWindow3Event();
				e.bstrUrl = url;
				if (this.NewWindow3 != null) this.NewWindow3(this, e);
				this.SetCommand(e.cancel ? "新しいウィンドウを中止" : "新しいウィンドウ " + url);
				return;
			}
			this.history.RemoveRange(this.current + 1, this.history.Count - this.current - 1);
			this.history.Add(url);
			this.MoveTo(this.history.Count - 1);
		}

		public void GoBack()
		{
			if (this.current > 0) this.MoveTo(this.current - 1);
		}

		public void GoForward()
		{
			if (this.current < this.history.Count - 1) this.MoveTo(this.current + 1);
		}

		public void Refresh2(ref object Level)
		{
			// Level is ignored and no page is reloaded, unlike the real control; only the command
			// name is recorded.
			this.SetCommand("更新");
		}

		public void Stop()
		{
			this.SetCommand("中止");
		}

		public void ExecWB(SHDocVw.OLECMDID cmdID, SHDocVw.OLECMDEXECOPT cmdexecopt, ref object pvaIn, ref object pvaOut)
		{
			// The command is not carried out and cmdexecopt and pvaOut are ignored; only its name
			// and argument are recorded, so ZOOM with pvaIn 2 gives "OLECMDID_ZOOM 2".
			this.SetCommand(cmdID.ToString() + (pvaIn == null ? "" : " " + pvaIn.ToString()));
		}

		//-----------------------------------------------------
		//	MoveTo
		//	履歴の位置を移し、戻る/進むの変化を通知する
		//-----------------------------------------------------
		private void MoveTo(int index)
		{
			this.current = index;
			this.RaiseStatusText(this.LocationURL);
			if (this.backable != this.current > 0) {
				this.backable = !this.backable;
				this.RaiseCommandState(SHDocVw.CommandStateChangeConstants.CSC_NAVIGATEBACK, this.backable);
			}
			if (this.forwardable != this.current < this.history.Count - 1) {
				this.forwardable = !this.forwardable;
				this.RaiseCommandState(SHDocVw.CommandStateChangeConstants.CSC_NAVIGATEFORWARD, this.forwardable);
			}
			this.Invalidate();
		}

		private void RaiseStatusText(string text)
		{
			if (this.StatusTextChange != null) this.StatusTextChange(this, new DWebBrowserEvents2_StatusTextChangeEvent(text));
		}

		private void RaiseCommandState(SHDocVw.CommandStateChangeConstants command, bool enable)
		{
			if (this.CommandStateChange != null) this.CommandStateChange(this, new DWebBrowserEvents2_CommandStateChangeEvent((int)command, enable));
		}

		private void SetCommand(string command)
		{
			this.lastCommand = command;
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawString("URL: " + this.LocationURL + "\n命令: " + this.lastCommand, this.Font, SystemBrushes.WindowText, 8, 8);
		}

		//======================================================================
		//	HtmlDocument
		//	Document: IHTMLDocument2 と IOleCommandTarget
		//======================================================================
		private class HtmlDocument : mshtml.IHTMLDocument2, mshtml.IHTMLWindow2, IOleCommandTarget
		{
			private AxWebBrowser browser;

			public HtmlDocument(AxWebBrowser browser)
			{
				this.browser = browser;
			}

			public mshtml.IHTMLWindow2 parentWindow {
				get { return this; }
			}

			public void focus()
			{
				this.browser.Focus();
				this.browser.SetCommand("フォーカス");
			}

			public void QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, ref OLECMDTEXT CmdText)
			{
				// Every query fails with OLECMDERR_E_UNKNOWNGROUP whatever the group, whereas the
				// real document answers for the command groups it supports.
				throw new COMException("QueryStatus", OLECMDERR_E_UNKNOWNGROUP);
			}

			public void Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdExecOpt, ref object pvaIn, ref object pvaOut)
			{
				if (pguidCmdGroup != CGID_IWebBrowser) {
					throw new COMException("OLECMDERR_E_UNKNOWNGROUP", OLECMDERR_E_UNKNOWNGROUP);
				}
				// No find or source window opens; the command is only recorded.
				this.browser.SetCommand(nCmdId == 1 ? "検索" : nCmdId == 2 ? "ソース" : "Exec " + nCmdId);
			}
		}
	}
}
