/*
 * Wraps the ActiveX web browser control so that the rest of the program can use it more simply. It
 * tracks whether back and forward navigation are available, using the control's CommandStateChange
 * events. Both flags start false and change only when the control reports a change for one of
 * those two commands. It also adds helpers that navigate to a URL string, move keyboard focus into
 * the loaded HTML window, and send numbered commands to the document under a fixed command group
 * GUID.
 */
using System;
using System.Windows.Forms;
using SHDocVw;
using AxSHDocVw;

namespace mixibrowse
{
    /// <summary>
    /// MxWebBrowser の概要の説明です。
    /// </summary>
    public class MxWebBrowser : AxWebBrowser
    {
        /// <summary>
        /// Command group GUID passed by ref to the document's Exec; it is assigned once in the
        /// constructor.
        /// </summary>
        private Guid CGID_IWebBrowser;

        private bool backable;
        private bool forwardable;

        public bool Backable { get { return backable; } set { } }
        public bool Forwardable { get { return forwardable; } set { }}

        public MxWebBrowser(){
            // IE の CGID_IWebBrowser (検索 1, ソース 2)
            CGID_IWebBrowser = new Guid("ED016940-BD5B-11cf-BA4E-00C04FD70816");
            CommandStateChange += new DWebBrowserEvents2_CommandStateChangeEventHandler(OnCommandStatusChange);
        }

        /// <summary>
        /// e.enable tells whether the command is currently available; command codes other than back
        /// and forward are ignored.
        /// </summary>
        private void OnCommandStatusChange(object sender, AxSHDocVw.DWebBrowserEvents2_CommandStateChangeEvent e){
            switch (e.command){
                case (int)CommandStateChangeConstants.CSC_NAVIGATEFORWARD:
                    forwardable = e.enable;
                    break;
                case (int)CommandStateChangeConstants.CSC_NAVIGATEBACK:
                    backable = e.enable;
                    break;
            }
        }


        /// 指定したURLをナビゲートします。
        /// <param name="url">URL</param>
        public void Navigate(string url){
            // Navigate2 takes every argument as a ref object, so the URL is boxed and one
            // null-holding object is reused for the flags, target frame, post data and headers.
            object url_con = url, nil_con = null;
			Navigate2( ref url_con, ref nil_con, ref nil_con, ref nil_con, ref nil_con );
        }

        /// ＨＴＭＬウィンドウにフォーカスを移します。
        /// <returns>結果</returns>
        public bool FocusToHtml(){
			// Any failure, such as Document not being an HTML document yet, returns false instead
			// of throwing.
			try{
				// IHTMLWindow2インターフェイスを得る
				mshtml.IHTMLDocument2 iHOC = (mshtml.IHTMLDocument2)Document;
				mshtml.IHTMLWindow2 iHWnd = (mshtml.IHTMLWindow2)iHOC.parentWindow;
				iHWnd.focus();	// フォーカス
				return true;
			}
			catch( Exception ){
				return false;
			}
        }
		
        /// ドキュメントのコマンドを実行します。
        /// <param name="nCmdId">コマンド番号</param>
        /// <param name="nCmdExecOpt">実行オプション</param>
        /// <param name="pvaIn">値（入力）</param>
        /// <param name="pvaOut">値（出力）</param>
        public void Exec(uint nCmdId, uint nCmdExecOpt, ref object pvaIn, ref object pvaOut){
            ((IOleCommandTarget) Document).Exec(
				ref CGID_IWebBrowser, 
				nCmdId, 
				nCmdExecOpt,
                ref pvaIn, 
				ref pvaOut);
		}

    }
}
