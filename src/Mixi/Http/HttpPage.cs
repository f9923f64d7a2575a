/*
 * Fetches one URL on a worker thread and keeps the body as EUC-JP text, with state moving from
 * NOTYET through WAITRESPONSE and DOWNLOADING to COMPLETE, or to ERROR. Download starts
 * DownloadSync on that thread and spins until it ends, so the caller still waits for the result,
 * while Stop can abort the thread. After a real download, each registered DownloadCompleteEvent
 * whose pattern matches the body is fired; after a failure the worker's exception is rethrown.
 * Cookies and proxy come from HttpRequestCenter.Instance.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;

namespace Mixi.Http
{
	//======================================================================
	//	Mixi.Http.HttpPage
	//	HTTP状態管理用クラス
	//======================================================================
	public class HttpPage
	{
		//-----------------------------------------------------
		//	functions/properties
		//-----------------------------------------------------
		public HttpWebRequest Request {
			get {
				return this.request;
			}
			set {
				this.request = value;
			}
		}
		
		public HttpWebResponse Response {
			get {
				return this.response;
			}
			set {
				this.response = value;
			}
		}

		/// <summary>
		/// Items that are not DownloadCompleteEvent objects are skipped when the completion events
		/// are called.
		/// </summary>
		public ArrayList EventList {
			get {
				return this.eventList;
			}
			set {
				this.eventList = value;
			}
		}
		
		/// <summary>
		/// Null before any download, the body after a successful one, and empty after Stop.
		/// </summary>
		public string Contents {
			get {
				return this.contents;
			}
			set {
				return;
			}
		}
		
		/// <summary>
		/// Set only when a download succeeds; Download skips fetching for one minute after it, so
		/// DateTime.MinValue forces the next fetch.
		/// </summary>
		public DateTime LastUpdate {
			get {
				return this.lastUpdate;
			}
			set {
				this.lastUpdate = value;
			}
		}

		public bool LogFlag {
			get {
				return this.logFlag;
			}
			set {
				this.logFlag = value;
			}
		}
		
		public string Log {
			get {
				return this.log;
			}
		}
		
		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private string url;
		private string contents;
		private DateTime lastUpdate;

		private HttpPageState state;
		private Exception exception;

		private string log;
		private bool logFlag = true;
		/// <summary>
		/// Non-null only while Download waits for DownloadSync; Stop aborts this thread.
		/// </summary>
		private System.Threading.Thread thread;

		private HttpWebRequest request;
		private HttpWebResponse response;
		private ArrayList eventList;
		
		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public HttpPage(string url) {
			this.url = url;
			this.state = HttpPageState.NOTYET;
			this.eventList = new ArrayList();
		}
		
		//-----------------------------------------------------
		//	機能：状態を取得する
		//-----------------------------------------------------
		public HttpPageState State {
			get {
				return this.state;
			}
		}
		
		//-----------------------------------------------------
		//	HttpLogUpdateHandler
		//	ログ更新クラス
		//-----------------------------------------------------
		public event HttpLogUpdateHandler LogUpdate;
		
		//-----------------------------------------------------
		//	AppendLog
		//	ログ記録用
		//-----------------------------------------------------
		private void AppendLog(string line) {
			// LogUpdate runs on whichever thread logs: the worker for progress lines, or the
			// caller of Download for the cache message. Handlers that touch controls must marshal
			// to their own thread.
			if (!this.logFlag) {
				return;
			}
			
			if (this.log != "") {
				log += "\r\n";
			}
			log += line;
			this.LogUpdate(this, line);
		}
		
		//-----------------------------------------------------
		//	DownloadSync
		//	接続用スレッド処理
		//-----------------------------------------------------
		private void DownloadSync() {
			try {
				this.state = HttpPageState.WAITRESPONSE;
				// Cleared so the finally block never closes a response left from an earlier
				// download.
				this.response = null;
				
				this.AppendLog("サーバーからの応答を待っています...");
				this.request = (HttpWebRequest)WebRequest.Create(this.url);
				// GetResponse gives up after 10 seconds (10000 ms) and throws, which puts the page
				// into ERROR.
				this.request.Timeout = 10000;
				this.request.CookieContainer = HttpRequestCenter.Instance.CookieContainer;
				this.request.Proxy = HttpRequestCenter.Instance.Proxy;
				this.response = (HttpWebResponse)this.request.GetResponse();
				this.AppendLog("サーバーからの応答がありました");
				
				this.state = HttpPageState.DOWNLOADING;
				// The body is always decoded as EUC-JP, whatever charset the response declares.
				System.Text.Encoding enc = System.Text.Encoding.GetEncoding("EUC-JP");
				StreamReader sr = new StreamReader(this.response.GetResponseStream(), enc);
				
				this.AppendLog("ダウンロードを開始します");
				this.contents = sr.ReadToEnd();
				this.AppendLog("ダウンロード終了しました");
				
				this.state = HttpPageState.COMPLETE;
				// Only success restarts the one-minute cache window; a failed download leaves
				// lastUpdate as it was.
				this.lastUpdate = DateTime.Now;
			} catch (System.Exception e) {
				this.exception = e;
				this.state = HttpPageState.ERROR;
			} finally {
				if (this.response != null) {
					this.response.Close();
				}
			}
		}
		
		//-----------------------------------------------------
		//	Download
		//	ダウンロード
		//-----------------------------------------------------
		public void Download(HttpPageRequestType type) {
			// Only a page in NOTYET, ERROR or COMPLETE may start a download; WAITRESPONSE or
			// DOWNLOADING throws.
			if (this.state != HttpPageState.NOTYET && this.state != HttpPageState.ERROR && this.state != HttpPageState.COMPLETE) {
				throw new Exception("現在ダウンロード中です");
			}

			// For example, with a success 30 seconds ago the difference is 00:00:30, under one
			// minute, so nothing is fetched and no completion event fires. A page that was never
			// downloaded has lastUpdate = DateTime.MinValue and always fetches.
			if (System.DateTime.Now - this.lastUpdate < System.TimeSpan.FromMinutes(1)) {
				this.AppendLog("前回ダウンロードしたキャッシュを利用します");
				return;
			}
			
			this.log = "";
			
			this.thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DownloadSync));
			this.thread.Start();
			
			// Sleep(0) only gives up the rest of the time slice, so the calling thread keeps
			// polling until the worker has ended.
			while (this.thread.IsAlive) {
				System.Threading.Thread.Sleep(0);
			} 
			
			this.thread = null;
			
			if (this.state == HttpPageState.COMPLETE) {
				// Matched events are removed only from this copy, so EventList keeps them for the
				// next download.
				ArrayList list = (ArrayList)this.eventList.Clone();
				this.CallDownloadCompleteEvent(list, type);
			} else if (this.state == HttpPageState.ERROR) {
				throw this.exception;
			}
		}
		
		//-----------------------------------------------------
		//	CallDownloadCompleteEvent
		//	完了イベント通知
		//-----------------------------------------------------
		private void CallDownloadCompleteEvent(ArrayList completeEventList, HttpPageRequestType type) {
			// Loops over a ToArray snapshot, because removing items from an ArrayList while
			// enumerating it throws InvalidOperationException.
			foreach (object o in completeEventList.ToArray()) {
				if (!(o is DownloadCompleteEvent)) {
					continue;
				}
				DownloadCompleteEvent e = (DownloadCompleteEvent)o;
				
				if (e.IsCompleted(this.contents)) {
					e.DoCompleteEvent(this.contents, this, type);
					completeEventList.Remove(e);
				}
			}
		}
		
		//-----------------------------------------------------
		//	Stop
		//	ダウンロードを停止させる
		//-----------------------------------------------------
		public bool Stop() {
			// Returns true only when a worker is running. Abort raises ThreadAbortException inside
			// DownloadSync, and Join waits up to 1000 ms. The page is then reset to NOTYET so
			// Download can be called again.
			if (this.thread != null && this.thread.IsAlive) {
				this.thread.Abort();
				this.thread.Join(1000);
				
				this.contents = "";
				this.state = HttpPageState.NOTYET;
				return true;
			} else {
				return false;
			}
		}
	}
}
