/*
 * Fills a folder from list pages. Each FACTORY child holds a relative Url, an ItemType name and
 * two regular expressions, CompleteRange and ItemPattern. Update asks HttpRequestCenter for each
 * factory's page, hooks a completion handler and log forwarding onto that page object the first
 * time it is seen, and starts a manual download. The factories table maps each page back to its
 * factory. When a page completes, page_DownloadComplete parses it into leaf items, carries visited
 * flags over by Url, and replaces the folder's children with the new items followed by the
 * factories.
 */
using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using Mixi.Http;

namespace Mixi.Object
{
	//======================================================================
	//	Mixi.Object.MixiObjectFactoryFolder
	//	巡回でページを取得して中身を作るフォルダ
	//======================================================================
	public class MixiObjectFactoryFolder : MixiObjectComponent
	{
		//-----------------------------------------------------
		//	フィールド
		//-----------------------------------------------------
		private int maxChildren;
		// HttpPage → そのページを取得した FACTORY
		private Hashtable factories = new Hashtable();

		//-----------------------------------------------------
		//	LogUpdate
		//	巡回のログ
		//-----------------------------------------------------
		public event LogUpdateHandler LogUpdate;

		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public MixiObjectFactoryFolder(string name) : base(MixiObjectType.FACTORYFOLDER, name) {
		}

		//-----------------------------------------------------
		//	functions/properties
		//-----------------------------------------------------
		public int MaxChildren {
			get {
				return this.maxChildren;
			}
			set {
				this.maxChildren = value;
			}
		}

		//-----------------------------------------------------
		//	Update
		//	FACTORY ごとにページを取得する
		//-----------------------------------------------------
		public void Update() {
			// ToArray takes a snapshot, so the loop still holds even if page_DownloadComplete
			// clears and refills Children before it ends.
			foreach (MixiObject factory in this.Children.ToArray()) {
				if (factory.Type != MixiObjectType.FACTORY) {
					continue;
				}
				string url = "http://mixi.jp/" + factory["Url"];
				HttpPage page = HttpRequestCenter.Instance.GetHttpPage(url);
				// COMPLETE のページは使い回されるので、イベントはページごとに一度だけ登録する
				if (!this.factories.Contains(page)) {
					this.factories[page] = factory;
					DownloadCompleteEvent e = new DownloadCompleteEvent();
					e.CompleteRange = factory["CompleteRange"];
					e.DownloadComplete += new DownloadCompleteHandler(this.page_DownloadComplete);
					page.EventList.Add(e);
					page.LogUpdate += new HttpLogUpdateHandler(this.page_LogUpdate);
				}
				// The request is logged through the same path that the page's own log lines take,
				// before the download starts.
				this.page_LogUpdate(page, this.Name + " : " + url);
				page.Download(HttpPageRequestType.MANUAL);
			}
		}

		//-----------------------------------------------------
		//	page_LogUpdate
		//-----------------------------------------------------
		private void page_LogUpdate(HttpPage page, string diff) {
			// With no subscriber the event is null, so log lines are dropped rather than raising
			// NullReferenceException.
			if (this.LogUpdate != null) {
				this.LogUpdate(diff);
			}
		}

		//-----------------------------------------------------
		//	page_DownloadComplete
		//	一覧の各項目を葉にして、フォルダの中身を入れ替える
		//-----------------------------------------------------
		private void page_DownloadComplete(string html, HttpPage request, HttpPageRequestType type) {
			MixiObject factory = (MixiObject)this.factories[request];
			// ItemType is stored as an enum member name, and Enum.Parse throws ArgumentException
			// if it is not one.
			MixiObjectType itemType = (MixiObjectType)Enum.Parse(typeof(MixiObjectType), factory["ItemType"]);

			// The set of visited items is collected by Url from the current non-factory children.
			// A re-tour therefore keeps items greyed, but an item that disappears from the page
			// loses its flag.
			Hashtable visited = new Hashtable();
			ArrayList factoryList = new ArrayList();
			foreach (MixiObject o in this.Children) {
				if (o.Type == MixiObjectType.FACTORY) {
					factoryList.Add(o);
				} else if (o.Visited) {
					visited[o["Url"]] = true;
				}
			}

			ArrayList items = new ArrayList();
			// Every match in the whole page becomes an item, built from the named groups url and
			// name. For example, <li><a href="view_diary.pl?id=1&amp;owner_id=2">T</a></li> gives
			// the name "T" and, after HtmlDecode, the Url "view_diary.pl?id=1&owner_id=2".
			foreach (Match m in Regex.Matches(html, factory["ItemPattern"])) {
				MixiObject item = new MixiObject(itemType, WebUtility.HtmlDecode(m.Groups["name"].Value));
				item["Url"] = WebUtility.HtmlDecode(m.Groups["url"].Value);
				item.Visited = visited.Contains(item["Url"]);
				items.Add(item);
			}
			// FACTORY は最後に置く (SideBar は MaxChildren 個まで数えて表示する)
			items.AddRange(factoryList);
			// The children are replaced, not merged. If the pattern matches nothing, the folder is
			// left holding only its factories.
			this.Children.Clear();
			this.Children.AddRange(items);
		}
	}
}
