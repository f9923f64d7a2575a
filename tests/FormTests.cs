using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Mixi.Object;
using mixibrowse;
using Xunit;

namespace mixibrowse.Tests
{
	public class FormTests
	{
		[Fact]
		public void Start_OpensTheStartUpPageAndTheTabsOfTheDefaultTree()
		{
			Settings settings = Program.Start();
			settings.StartUpUrl = "http://mixi.jp/home.pl";
			using (Form1 form = Program.Open(settings)) {
				Assert.Equal("http://mixi.jp/home.pl", Program.Browser(form).LocationURL);
				SideBar sideBar = Program.SideBar(form);
				TabControl tabs = (TabControl)sideBar.Controls[1];
				Assert.Equal(new string[] { "マイミク", "コミュニティ" }, new string[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
				// The active tree holds the three folders that MixiObjectRoot.Init puts under the
				// マイミク tab.
				Assert.Equal(3, sideBar.GetActiveTree().Nodes.Count);
			}
		}

		[Fact]
		public void Start_WithTourOnStartUp_ToursInTheBackground()
		{
			Settings settings = Program.Start();
			settings.TourOnStartUp = true;
			using (Form1 form = Program.Open(settings)) {
				// The tour runs in the background, so the test waits for the second status panel
				// to end with " 巡回" before counting.
				Program.WaitFor(() => form.StatusBar.Panels[1].Text.EndsWith(" 巡回"));
				Assert.EndsWith(" 巡回", form.StatusBar.Panels[1].Text);
				Assert.Equal(4, Program.SideBar(form).GetActiveTree().Nodes[0].Nodes.Count);
			}
		}

		[Fact]
		public void Start_RestoresTheSavedWindowAndToursWithTheSideBarHidden()
		{
			Settings settings = Program.Start();
			settings.WindowLocation = new Point(20, 20);
			settings.WindowSize = new Size(900, 600);
			settings.SideBarWidth = 250;
			settings.showSideBar = false;
			using (Form1 form = Program.Open(settings)) {
				SideBar sideBar = Program.SideBar(form);
				Assert.Equal(new Size(900, 600), form.ClientSize);
				Assert.Equal(250, sideBar.Width);
				Assert.False(sideBar.Visible);

				Program.Menu(form, "表示", "巡回").PerformClick();
				Program.Menu(form, "表示", "サイドバー", "表示/非表示").PerformClick();
				// A tour run while the side bar is hidden still fills the tree, which shows once
				// the bar is turned back on.
				Assert.Equal(4, sideBar.GetActiveTree().Nodes[0].Nodes.Count);
			}
		}

		[Fact]
		public void Close_SavesTheWindowAndTheTree()
		{
			Settings settings = Program.Start();
			Form1 form = Program.Open(settings);
			UpdateForm.Tour(form.MixiObjectRoot, null);
			MixiObjectFactoryFolder folder = Program.Folder(form.MixiObjectRoot, 0, 0);
			((MixiObject)folder.Children[1]).Visited = true;
			folder.Expanded = true;
			// The description is taken before the exit, so comparing it with the reloaded file
			// checks that closing wrote exactly this tree.
			string before = Describe(form.MixiObjectRoot);
			SideBar sideBar = Program.SideBar(form);

			Program.Menu(form, "ファイル", "終了").PerformClick();
			// Pending window messages are run before the saved settings and file are checked.
			Application.DoEvents();

			Assert.Equal(form.Location, settings.WindowLocation);
			Assert.Equal(form.ClientSize, settings.WindowSize);
			Assert.Equal(sideBar.Width, settings.SideBarWidth);
			MixiObjectRoot loaded = new MixiObjectRoot();
			loaded.Load(MixiObjectRoot.FilePath);
			Assert.Equal(before, Describe(loaded));
			Assert.Contains("DIARY 新しいカメラ (はなこ) visited=True [Url=view_diary.pl?id=5002&owner_id=1002]", before);
		}

		[Fact]
		public void Load_RejectsAFileThatIsNotATree()
		{
			Program.Start();
			// An unterminated start tag makes XmlDocument.Load throw. The second file is
			// well-formed, but its root has no Type attribute, so GetAttribute gives an empty
			// string that is not "ROOT", and Load throws its own XmlException.
			File.WriteAllText(MixiObjectRoot.FilePath, "<MixiObject Type=\"ROOT\"");
			Assert.ThrowsAny<Exception>(() => new MixiObjectRoot().Load(MixiObjectRoot.FilePath));
			File.WriteAllText(MixiObjectRoot.FilePath, "<Settings />");
			Assert.ThrowsAny<Exception>(() => new MixiObjectRoot().Load(MixiObjectRoot.FilePath));
		}

		[Fact]
		public void SideBar_ItemClickOpensTheItemAndGreysIt()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				SideBar sideBar = Program.Toured(form);
				TreeNode item = sideBar.GetActiveTree().Nodes[0].Nodes[1];
				// The browser is given the site root plus the item's relative Url, and the item is
				// marked visited and greyed.
				sideBar.tree_NodeClicked(item);
				Assert.Equal("http://mixi.jp/view_diary.pl?id=5002&owner_id=1002", Program.Browser(form).LocationURL);
				Assert.True(((MixiObject)item.Tag).Visited);
				Assert.Equal(SystemColors.GrayText, item.ForeColor);

				// 巡回 with the focus in the tree
				sideBar.GetActiveTree().Focus();
				Program.Menu(form, "表示", "巡回").PerformClick();
				// The second tour rebuilds the items, and page_DownloadComplete copies Visited
				// over by Url. The clicked item therefore stays grey, while the first item stays
				// in the normal colour.
				Assert.Equal(SystemColors.GrayText, sideBar.GetActiveTree().Nodes[0].Nodes[1].ForeColor);
				Assert.Equal(SystemColors.WindowText, sideBar.GetActiveTree().Nodes[0].Nodes[0].ForeColor);
			}
		}

		[Fact]
		public void SideBar_OnePressOnAFolderTogglesItOnce()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				SideBar sideBar = Program.Toured(form);
				TreeView tree = sideBar.GetActiveTree();
				TreeNode folder = tree.Nodes[0];

				// Press raises MouseDown, Click and MouseUp as one real click does. Each press
				// must toggle the node exactly once, both on screen and in the model's Expanded
				// flag.
				Press(tree, folder);
				Assert.True(folder.IsExpanded);
				Assert.True(((MixiObjectComponent)folder.Tag).Expanded);
				Press(tree, folder);
				Assert.False(folder.IsExpanded);
				Assert.False(((MixiObjectComponent)folder.Tag).Expanded);
			}
		}

		[Fact]
		public void SideBar_ShowsAtMostMaxChildrenItemsAndNoFactory()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				SideBar sideBar = Program.Toured(form);
				MixiObjectFactoryFolder folder = Program.Folder(form.MixiObjectRoot, 0, 0);
				folder.MaxChildren = 2;
				sideBar.UpdateTab();
				// A MaxChildren of 2 limits the first folder to two nodes, and 0 shows all four
				// items. The factory, which page_DownloadComplete puts last, never becomes a node.
				Assert.Equal(2, sideBar.GetActiveTree().Nodes[0].Nodes.Count);
				folder.MaxChildren = 0;
				sideBar.UpdateTab();
				Assert.Equal(4, sideBar.GetActiveTree().Nodes[0].Nodes.Count);
				foreach (TreeNode node in sideBar.GetActiveTree().Nodes[0].Nodes) {
					Assert.NotEqual(MixiObjectType.FACTORY, ((MixiObject)node.Tag).Type);
				}
			}
		}

		[Fact]
		public void ViewToggles_HideTheBarsAndFocusMoves()
		{
			Settings settings = Program.Start();
			using (Form1 form = Program.Open(settings)) {
				Program.Menu(form, "表示", "ステータスバー").PerformClick();
				Assert.False(form.StatusBar.Visible);
				// Hiding a bar also clears its flag in settings, and hiding the side bar hides its
				// splitter too.
				Assert.False(settings.showStatusBar);
				Program.Menu(form, "表示", "サイドバー", "表示/非表示").PerformClick();
				Assert.False(Program.SideBar(form).Visible);
				Assert.False(form.Splitter.Visible);
				Assert.False(settings.showSideBar);
				Program.Menu(form, "表示", "フォーカス移動", "画面へ").PerformClick();
				// The stub records フォーカス only from the focus method of its Document object, so
				// this shows the command went through the page's document.
				Assert.Equal("フォーカス", Program.Browser(form).LastCommand);
			}
		}

		[Fact]
		public void Help_OpensTheSitePageAndAboutShowsTheVersion()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				Program.Menu(form, "ヘルプ", "mixi ブラウザ(仮)のサイト").PerformClick();
				Assert.Equal("http://www.mb-site.example/program/mb/", Program.Browser(form).LocationURL);
			}
			using (About about = new About()) {
				// About puts "バージョン " before VersionText, hence Contains rather than Equal.
				Assert.Contains(MixiBrowse.VersionText, Find(about, "labelVersion").Text);
			}
		}

		[Fact]
		public void StatusText_ShowsAndASiteLinkForANewWindowOpensInThePane()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				MxWebBrowser browser = Program.Browser(form);
				browser.Navigate("http://mixi.jp/home.pl");
				// The stub raises StatusTextChange with the new URL on every move, and the form
				// shows that URL in the first panel.
				Assert.Equal("http://mixi.jp/home.pl", form.StatusBar.Panels[0].Text);

				object url = "http://mixi.jp/list_friend.pl", target = "_blank", nil = null;
				browser.Navigate2(ref url, ref nil, ref target, ref nil, ref nil);
				// With target "_blank" the stub raises NewWindow3; a mixi link ends up in the
				// pane, so LocationURL moves to it.
				Assert.Equal("http://mixi.jp/list_friend.pl", browser.LocationURL);

				// another site's window opens, whatever the status bar holds
				url = "http://www.example.com/";
				browser.Navigate2(ref url, ref nil, ref target, ref nil, ref nil);
				// The recorded text shows NewWindow3 was not cancelled, and the pane stays put,
				// even though the stub has just put a mixi URL in the status text.
				Assert.Equal("新しいウィンドウ http://www.example.com/", browser.LastCommand);
				Assert.Equal("http://mixi.jp/list_friend.pl", browser.LocationURL);
			}
		}

		// Windows' Internet Options: stubs/inetcpl.cpl on PATH
		[Fact]
		public void InternetOptions_RunsInetcpl()
		{
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
			using (Form1 form = Program.Open(Program.Start())) {
				// There is no assertion, so the test passes when the click does not throw.
				Program.Menu(form, "ツール", "インターネットオプション").PerformClick();
			}
		}

		[Fact]
		public void Settings_OkKeepsThemAndCancelDropsThem()
		{
			Settings settings = Program.Start();
			using (SettingForm form = new SettingForm()) {
				form.Show();
				((TextBox)Find(form, "textStartUp")).Text = "http://mixi.jp/home.pl";
				((RadioButton)Find(form, "radioProxyOriginal")).Checked = true;
				Find(form, "proxyServer").Text = "127.0.0.1:3128";
				((CheckBox)Find(form, "checkPeriodicTour")).Checked = true;
				((NumericUpDown)Find(form, "numericPeriodicTourSpan")).Value = 15;
				((Button)Find(form, "buttonOK")).PerformClick();
			}
			Assert.Equal("http://mixi.jp/home.pl", settings.StartUpUrl);
			Assert.False(settings.ProxyIE);
			Assert.Equal("127.0.0.1:3128", settings.ProxyServer);
			Assert.True(settings.PeriodicTour);
			// The span is entered in minutes and stored in seconds: 15 becomes 900, and the form
			// shows 15 again when it is reopened.
			Assert.Equal(900, settings.PeriodicTourSpan);

			using (SettingForm form = new SettingForm()) {
				form.Show();
				Assert.Equal(15m, ((NumericUpDown)Find(form, "numericPeriodicTourSpan")).Value);
				((RadioButton)Find(form, "radioProxyIE")).Checked = true;
				((Button)Find(form, "buttonCancel")).PerformClick();
			}
			// Cancel leaves the settings as they were, so ProxyIE stays false although the IE
			// radio button was checked.
			Assert.False(settings.ProxyIE);
		}

		private static Control Find(Form form, string name)
		{
			// The search includes nested controls; a name that is not found throws
			// IndexOutOfRangeException on the empty result.
			return form.Controls.Find(name, true)[0];
		}

		// one left press on the node as the control raises it: MouseDown, Click, MouseUp
		private static void Press(TreeView tree, TreeNode node)
		{
			// The point is four pixels inside the node's bounds, so it falls within the node
			// rather than on its edge.
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 4, node.Bounds.Y + 4, 0);
			Raise(tree, "OnMouseDown", e);
			Raise(tree, "OnClick", e);
			Raise(tree, "OnMouseUp", e);
		}

		private static void Raise(Control control, string name, EventArgs e)
		{
			// The On methods are protected members of Control. Invoking them through reflection
			// still runs the TreeView's overrides, because MethodInfo.Invoke dispatches virtual
			// methods.
			typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		private static string Describe(MixiObject o)
		{
			// Each node gives one line, depth first, so the order of children is compared too.
			string text = o.Type + " " + o.Name + " visited=" + o.Visited;
			if (o is MixiObjectComponent) text += " expanded=" + ((MixiObjectComponent)o).Expanded;
			if (o is MixiObjectFactoryFolder) text += " max=" + ((MixiObjectFactoryFolder)o).MaxChildren;
			// The keys are read in a fixed order, so the text does not depend on the Hashtable's
			// enumeration order.
			foreach (string key in new string[] { "Url", "ItemType", "CompleteRange", "ItemPattern" }) {
				if (o[key] != null) text += " [" + key + "=" + o[key] + "]";
			}
			foreach (MixiObject c in o.Children) {
				text += "\n" + Describe(c);
			}
			return text;
		}
	}
}
