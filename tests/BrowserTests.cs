using System.Reflection;
using System.Windows.Forms;
using mixibrowse;
using Xunit;

namespace mixibrowse.Tests
{
	public class BrowserTests
	{
		[Fact]
		public void MenuCommand_ReachesTheBrowser()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				Program.Menu(form, "編集", "コピー").PerformClick();
				// ExecWB appends pvaIn only when it is not null, so the bare name means the copy
				// command was sent without an argument.
				Assert.Equal("OLECMDID_COPY", Program.Browser(form).LastCommand);
			}
		}

		[Fact]
		public void FontSizeMenu_MapsItemsToZoomLevels()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				string[] items = { "最大", "大", "中", "小", "最小" };
				for (int i = 0; i < items.Length; i++) {
					Program.Menu(form, "表示", "文字のサイズ", items[i]).PerformClick();
					// Zoom levels run downward: i = 0 (最大) expects "OLECMDID_ZOOM 4", and i = 4
					// (最小) expects 0.
					Assert.Equal("OLECMDID_ZOOM " + (4 - i), Program.Browser(form).LastCommand);
				}
			}
		}

		[Fact]
		public void BackAndForward_AreEnabledOnlyWhenTheBrowserCanGoThere()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				MxWebBrowser browser = Program.Browser(form);
				browser.Navigate("http://mixi.jp/home.pl");
				browser.Navigate("http://mixi.jp/list_friend.pl");
				// Enabled is read after popping up the 表示 menu. After two navigations the stub's
				// history sits at its last entry, so back is possible and forward is not.
				Program.Popup(Program.Menu(form, "表示"));
				Assert.True(Program.Menu(form, "表示", "移動", "前へ戻る").Enabled);
				Assert.False(Program.Menu(form, "表示", "移動", "次へ進む").Enabled);

				Program.Menu(form, "表示", "移動", "前へ戻る").PerformClick();
				Assert.Equal("http://mixi.jp/home.pl", browser.LocationURL);
				Program.Popup(Program.Menu(form, "表示"));
				Assert.True(Program.Menu(form, "表示", "移動", "次へ進む").Enabled);

				Program.Menu(form, "表示", "移動", "次へ進む").PerformClick();
				Assert.Equal("http://mixi.jp/list_friend.pl", browser.LocationURL);
				Program.Popup(Program.Menu(form, "表示"));
				Assert.False(Program.Menu(form, "表示", "移動", "次へ進む").Enabled);

				// the keys shown on the menu, taken before the browser sees them
				Key(form, Keys.Alt | Keys.Left);
				Assert.Equal("http://mixi.jp/home.pl", browser.LocationURL);
				Key(form, Keys.Alt | Keys.Right);
				Assert.Equal("http://mixi.jp/list_friend.pl", browser.LocationURL);
			}
		}

		private static void Key(Form1 form, Keys keys)
		{
			object[] args = { new Message(), keys };
			// ProcessCmdKey is protected, so it is called through reflection; true means the form
			// handled the key itself.
			Assert.True((bool)typeof(Form1).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args));
		}

		// the stand-in answers an unknown command group with OLECMDERR_E_UNKNOWNGROUP
		[Fact]
		public void FindAndViewSource_GoToTheBrowserInIEsCommandGroup()
		{
			using (Form1 form = Program.Open(Program.Start())) {
				Program.Menu(form, "編集", "このページを検索").PerformClick();
				// The stub records 検索 and ソース only for ids 1 and 2 in CGID_IWebBrowser, so these
				// values show that the form used that group.
				Assert.Equal("検索", Program.Browser(form).LastCommand);
				Program.Menu(form, "表示", "ソース").PerformClick();
				Assert.Equal("ソース", Program.Browser(form).LastCommand);
			}
		}
	}
}
