/*
 * Keeps one shared cookie container, one proxy and a table of HttpPage objects keyed by URL. Each
 * GetHttpPage call first copies the BF_SESSION cookie from the Internet Explorer cookie store into
 * the container and rereads the proxy from MixiBrowse.Settings. HttpPage.DownloadSync then reads
 * both through Instance, so every request uses the values from the latest lookup.
 */
using System;
using System.Net;
using System.Collections;

using mixibrowse;

namespace Mixi.Http
{
	//======================================================================
	//	Mixi.Http.HttpRequestCenter
	//	HTTP接続処理管理用クラス
	//======================================================================
	public class HttpRequestCenter
	{
		//-----------------------------------------------------
		//	Instance
		//	シングルトン
		//-----------------------------------------------------
		public static readonly HttpRequestCenter Instance = new HttpRequestCenter();
		
		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private Hashtable pageTable;
		/// <summary>
		/// Shared by every HttpPage request, so the session cookie copied here goes with each
		/// download.
		/// </summary>
		private CookieContainer cookieContainer;
		private WebProxy webProxy;

		//-----------------------------------------------------
		//	Cookie
		//	@Instance
		//-----------------------------------------------------
		public CookieContainer CookieContainer {
			get {
				return this.cookieContainer;
			}
		}
		
		//-----------------------------------------------------
		//	Proxy
		//	@Instance
		//-----------------------------------------------------
		public WebProxy Proxy {
			get {
				return this.webProxy;
			}
		}

		//-----------------------------------------------------
		//	コンストラクタ
		//-----------------------------------------------------
		private HttpRequestCenter() {
			this.pageTable = new Hashtable();
			this.cookieContainer = new CookieContainer();
			this.webProxy = WebProxy.GetDefaultProxy();
			this.UpdateCookie();
		}

		//-----------------------------------------------------
		//	GetHttpPage
		//	@public
		// 	指定URLの管理用オブジェクトを取得
		//-----------------------------------------------------
		public HttpPage GetHttpPage(string url) {
			this.UpdateCookie();
			this.UpdateProxy();
			
			// A cached page is reused only once it has reached COMPLETE. A page that is new, has
			// failed or is still downloading is replaced by a fresh HttpPage, with an empty event
			// list and no contents.
			if (this.pageTable.Contains(url)) {
				HttpPage page = (HttpPage)this.pageTable[url];
				if (page.State == HttpPageState.COMPLETE) {
					return page;
				}
			}
			
			HttpPage newPage = new HttpPage(url);
			this.pageTable[url] = newPage;
			return newPage;
		}
		
		//-----------------------------------------------------
		// UpdateCookie
		// @private
		// IEのCookieを取得してWebRequestにセットする
		//-----------------------------------------------------
		private void UpdateCookie() {
			uint size = 256;
			System.Text.StringBuilder cookieBuf = new System.Text.StringBuilder((int)size);
			
			Win32.InternetGetCookie("http://mixi.jp/", "BF_SESSION", cookieBuf, ref size);
			// The returned text holds every cookie of mixi.jp, "name=value" joined by "; ", whatever
			// name is asked for; only the BF_SESSION value is stored, scoped to mixi.jp with path "/".
			foreach (string part in cookieBuf.ToString().Split(';')) {
				string buf = part.Trim();
				if (buf.StartsWith("BF_SESSION=")) {
					Cookie cookie = new Cookie("BF_SESSION", buf.Substring("BF_SESSION=".Length), "/", "mixi.jp");
					this.cookieContainer.Add(cookie);
				}
			}
		}
		
		//-----------------------------------------------------
		// UpdateProxy
		// @private
		// 設定からプロキシサーバーを取得して設定
		//-----------------------------------------------------
		private void UpdateProxy() {
			mixibrowse.Settings setting = mixibrowse.MixiBrowse.Settings;
			
			if (setting.ProxyIE) {
				// ProxyIE takes the system default proxy, read again on every call.
				this.webProxy = WebProxy.GetDefaultProxy();
				return;
			}
			
			string server = setting.ProxyServer;
			
			if (server == "") {
				// An empty server means a direct connection, which is a WebProxy with no address;
				// a proxy that already has no address is kept.
				if (this.webProxy == null || this.webProxy.Address != null) {
					this.webProxy = new WebProxy();
				}
				return;
			}

			if (!server.StartsWith("http")) {
				server = "http://" + server;
			}
			if (!server.EndsWith("/")) {
				server += "/";
			}
			
			try {
				if (this.webProxy != null && this.webProxy.Address != null && this.webProxy.Address.ToString() == server) {
					return;
				}
			} catch {
			}
			
			this.webProxy = new WebProxy();
			// An unparsable server makes new Uri throw UriFormatException out of GetHttpPage, and
			// the address-less proxy from the line above stays in place.
			this.webProxy.Address = new Uri(server);
		}
	}
}
