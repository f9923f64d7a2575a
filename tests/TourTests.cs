/*
 * Tests that run tours of the mixi object tree against a local site through the Program helpers
 * and check the filled folders, the log lines, the sidebar and the status bar. Each test calls
 * Program.Start first, which resets the settings, session cookie, tree file and page cache that
 * all tests share. Items keeps a folder's children that are not of type FACTORY, and Count counts
 * log lines that match exactly.
 */
using System;
using System.Collections;
using System.Net;
using Mixi.Http;
using Mixi.Object;
using mixibrowse;
using Xunit;

namespace mixibrowse.Tests
{
	public class TourTests
	{
		[Fact]
		public void TourMenu_FillsEveryFolderAndTheSideBarShowsThem()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				// Each level is matched by the start of its text, so this reaches the tour item
				// under the view menu and runs it.
				Program.Menu(form, "表示", "巡回").PerformClick();

				MixiObjectRoot root = form.MixiObjectRoot;
				// Folder takes tab then index: three folders on the first tab and two on the
				// second.
				int[] counts = { Items(Program.Folder(root, 0, 0)).Count, Items(Program.Folder(root, 0, 1)).Count, Items(Program.Folder(root, 0, 2)).Count,
					Items(Program.Folder(root, 1, 0)).Count, Items(Program.Folder(root, 1, 1)).Count };
				Assert.Equal(new int[] { 4, 2, 3, 3, 2 }, counts);
				// The first node of the active tree has one child per entry of the first folder,
				// four here.
				Assert.Equal(4, Program.SideBar(form).GetActiveTree().Nodes[0].Nodes.Count);
				Assert.EndsWith(" 巡回", form.StatusBar.Panels[1].Text);
			}
		}

		[Fact]
		public void Tour_ReadsEachEntryAndLogsEachFetch()
		{
			Program.Start();
			MixiObjectRoot root = new MixiObjectRoot();
			root.Init();
			ArrayList log = new ArrayList();
			UpdateForm.Tour(root, delegate(string line) { log.Add(line); });

			// the proxy setting has neither http:// nor a trailing /
			Assert.Equal("http://127.0.0.1:" + Program.Port + "/", HttpRequestCenter.Instance.Proxy.Address.ToString());
			MixiObject newest = (MixiObject)Items(Program.Folder(root, 0, 0))[0];
			Assert.Equal(MixiObjectType.DIARY, newest.Type);
			Assert.Equal("鍋パーティー & 片付け (たろう)", newest.Name);
			Assert.Equal("view_diary.pl?id=5004&owner_id=1001", newest["Url"]);
			MixiObject topic = (MixiObject)Items(Program.Folder(root, 1, 0))[0];
			Assert.Equal(MixiObjectType.BBS, topic.Type);
			Assert.Equal("view_bbs.pl?id=7003&comm_id=2001", topic["Url"]);
			// One completion line for each of the five pages in Program.Pages.
			Assert.Equal(5, Count(log, "ダウンロード終了しました"));
			Assert.Contains("マイミク一覧 : http://mixi.jp/list_friend.pl", log.ToArray());
		}

		[Fact]
		public void TourAgain_KeepsVisitedMarksAndLogsEachLineOnce()
		{
			Program.Start();
			MixiObjectRoot root = new MixiObjectRoot();
			root.Init();
			UpdateForm.Tour(root, null);
			MixiObjectFactoryFolder folder = Program.Folder(root, 0, 0);
			MixiObject seen = (MixiObject)Items(folder)[2];
			seen.Visited = true;

			// Without this the second tour would read the cached pages instead of fetching them
			// again.
			Program.Refetch();
			ArrayList log = new ArrayList();
			UpdateForm.Tour(root, delegate(string line) { log.Add(line); });

			ArrayList items = Items(folder);
			Assert.Equal(4, items.Count);
			// The entry is a new object, yet its visited mark carries over from the earlier tour.
			Assert.NotSame(seen, items[2]);
			Assert.True(((MixiObject)items[2]).Visited);
			Assert.False(((MixiObject)items[1]).Visited);
			Assert.Equal(5, Count(log, "ダウンロード終了しました"));
			// After the refill, the FACTORY child is still the folder's last child.
			Assert.Equal(MixiObjectType.FACTORY, ((MixiObject)folder.Children[folder.Children.Count - 1]).Type);
		}

		[Fact]
		public void TourWithoutTheSession_LeavesTheItemsAsTheyWere()
		{
			Program.Start();
			MixiObjectRoot root = new MixiObjectRoot();
			root.Init();
			UpdateForm.Tour(root, null);
			ArrayList before = Items(Program.Folder(root, 0, 2));

			// A session value the site does not accept.
			Program.SetCookie("logged-out");
			Program.Refetch();
			UpdateForm.Tour(root, null);

			Assert.Equal(before, Items(Program.Folder(root, 0, 2)));
			Assert.Equal(3, before.Count);

			// the session again, behind another cookie of the site
			Program.SetCookie(Program.Session, "lang=ja");
			Program.Refetch();
			// A fresh root, so the count comes from this tour alone.
			root = new MixiObjectRoot();
			root.Init();
			UpdateForm.Tour(root, null);
			Assert.Equal(3, Items(Program.Folder(root, 0, 2)).Count);
		}

		[Fact]
		public void Tour_DownloadErrorGoesOutOfTheTour()
		{
			Settings settings = Program.Start();
			// A proxy on port 1 makes the download fail, and the WebException leaves Tour instead
			// of being logged.
			settings.ProxyServer = "127.0.0.1:1";
			MixiObjectRoot root = new MixiObjectRoot();
			root.Init();
			Assert.Throws<WebException>(() => UpdateForm.Tour(root, null));
		}

		private static ArrayList Items(MixiObjectFactoryFolder folder)
		{
			ArrayList items = new ArrayList();
			foreach (MixiObject o in folder.Children) {
				if (o.Type != MixiObjectType.FACTORY) items.Add(o);
			}
			return items;
		}

		private static int Count(ArrayList log, string line)
		{
			int n = 0;
			foreach (string l in log) {
				if (l == line) n++;
			}
			return n;
		}
	}
}
