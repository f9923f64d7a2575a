/*
 * Holds a regular-expression pattern in CompleteRange that marks a finished download. HttpPage
 * tests a downloaded body with IsCompleted and, on a match, calls DoCompleteEvent, which raises
 * DownloadComplete with the matched text.
 */
using System.Text.RegularExpressions;

namespace Mixi.Http
{
	//======================================================================
	//	Mixi.Http.DownloadCompleteEvent
	//	ダウンロード完了イベント用クラス
	//======================================================================
	public class DownloadCompleteEvent
	{
		//-----------------------------------------------------
		//	functions/properties
		//-----------------------------------------------------
		public string CompleteRange {
			get {
				return this.completeRange;
			}
			set {
				this.completeRange = value;
			}
		}

		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private string completeRange;

		//-----------------------------------------------------
		//	DownloadComplete
		//	ダウンロード完了通知イベント
		//-----------------------------------------------------
		public event DownloadCompleteHandler DownloadComplete;

		//-----------------------------------------------------
		//	IsCompleted
		//	指定したHTMLにDownloadComplete発生文字列が含まれているか?
		//-----------------------------------------------------
		public bool IsCompleted(string html) {
			// The pattern is compiled again on every call, so CompleteRange must be set first: new
			// Regex(null) throws ArgumentNullException.
			Regex regex = new Regex(this.completeRange);
			Match m = regex.Match(html);
			return m.Success;
		}
		
		//-----------------------------------------------------
		//	GetCompletedHtml
		//	指定したHTMLのDownloadComplete発生文字列を返す
		//-----------------------------------------------------
		public string GetCompletedHtml(string html) {
			Regex regex = new Regex(this.completeRange);
			Match m = regex.Match(html);
			// Returns null rather than the empty Value of a failed match, so no match stays
			// distinct from a pattern that matches empty text.
			if (!m.Success) {
				return null;
			} else {
				return m.Value;
			}
		}

		//-----------------------------------------------------
		//	DoCompleteEvent
		//	ダウンロード完了イベントの呼び出し
		//-----------------------------------------------------
		public void DoCompleteEvent(string html, HttpPage request, HttpPageRequestType type)
		{
			Regex regex = new Regex(this.completeRange);
			
			Match m = regex.Match(html);
			
			// Only the first match is passed on; when nothing matches, m.Value is the empty
			// string.
			this.DownloadComplete(m.Value, request, type);
		}
	}
}
