using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Mixi.Http;
using Mixi.Object;
using mixibrowse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mixibrowse.Tests
{
	// The program as Main joins it, with the site stand-in and the cookie file of a login.
	public static class Program
	{
		public const string Session = "sample-session-0001";
		public static readonly string[] Pages = { "new_friend_diary.pl", "new_comment.pl", "list_friend.pl", "new_bbs.pl", "list_community.pl" };
		private static SiteStub.Site site;

		public static int Port {
			get { return site.Port; }
		}

		// Main's settings (MixiBrowse.Settings) with the proxy on the site stand-in, no tree file,
		// and every page fetched again on the next tour.
		public static Settings Start()
		{
			if (site == null) {
				site = new SiteStub.Site(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xml"));
				Thread thread = new Thread(site.Run);
				thread.IsBackground = true;
				thread.Start();
			}
			SetCookie(Session);
			Settings settings = new Settings();
			settings.TourOnStartUp = false;
			settings.ProxyIE = false;
			settings.ProxyOriginal = true;
			settings.ProxyServer = "127.0.0.1:" + Port;
			typeof(MixiBrowse).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
			File.Delete(MixiObjectRoot.FilePath);
			Refetch();
			return settings;
		}

		// the pages of the last tour are not taken from the one-minute cache
		public static void Refetch()
		{
			foreach (string page in Pages) {
				HttpRequestCenter.Instance.GetHttpPage("http://mixi.jp/" + page).LastUpdate = DateTime.MinValue;
			}
		}

		// the site's session cookie, after the site's other cookies
		public static void SetCookie(string session, params string[] others)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cookies.txt");
			string lines = "";
			foreach (string other in others) lines += "mixi.jp\t" + other + "\n";
			File.WriteAllText(path, lines + "mixi.jp\tBF_SESSION=" + session + "\n");
			Environment.SetEnvironmentVariable("WININET_COOKIES", path);
		}

		public static Form1 Open(Settings settings)
		{
			Form1 form = new Form1(settings);
			form.Show();
			Application.DoEvents();
			return form;
		}

		public static SideBar SideBar(Form1 form)
		{
			foreach (Control c in form.Controls) {
				if (c is SideBar) return (SideBar)c;
			}
			return null;
		}

		// the sidebar after a tour of the form's tree
		public static SideBar Toured(Form1 form)
		{
			UpdateForm.Tour(form.MixiObjectRoot, null);
			SideBar sideBar = SideBar(form);
			sideBar.UpdateTab();
			return sideBar;
		}

		// a menu item by the start of each level's text, such as ("表示", "移動", "前へ戻る")
		public static MenuItem Menu(Form1 form, params string[] path)
		{
			Menu menu = form.Menu;
			foreach (string text in path) {
				foreach (MenuItem item in menu.MenuItems) {
					if (item.Text.StartsWith(text)) {
						menu = item;
						break;
					}
				}
			}
			return (MenuItem)menu;
		}

		public static void Popup(MenuItem item)
		{
			typeof(MenuItem).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { EventArgs.Empty });
		}

		public static MxWebBrowser Browser(Form1 form)
		{
			return form.BrowserPane.GetCurBrowser();
		}

		public static MixiObjectFactoryFolder Folder(MixiObjectRoot root, int tab, int index)
		{
			return (MixiObjectFactoryFolder)((MixiObject)root.Children[tab]).Children[index];
		}

		public static void WaitFor(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(20);
			while (!done() && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}
	}
}
