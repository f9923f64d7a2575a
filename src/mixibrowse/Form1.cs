/*
 * Hosts the main window: a sidebar, a splitter and a browser pane around a shared MixiObjectRoot.
 * The root is loaded from its file in the constructor and saved back when the window closes.
 * Window geometry, sidebar width and bar visibility are read from a Settings object in form_Load
 * and written back to it on closing. Most menu items, and the keys caught in ProcessCmdKey,
 * forward to the current browser from BrowserPane.GetCurBrowser as OLE commands or navigation
 * calls. Tours update root either modally on the UI thread through UpdateForm, or on a worker
 * thread started at start-up or by a 2-second timer; both paths share the touring flag and
 * lastTour.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

using SHDocVw;

namespace mixibrowse
{
	/// <summary>
	/// メイン画面のクラス
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Owns the timer, because the timer is created with this container, so Dispose releases it
		/// together with the form.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuFavoriteAdd;
        private System.Windows.Forms.MenuItem menuTour;
        private System.Windows.Forms.MenuItem menuItem19;
        private System.Windows.Forms.MenuItem menuToolSetting;
        private System.Windows.Forms.MenuItem menuPeriodicTour;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem12;
        private System.Windows.Forms.MenuItem menuItem13;
        private System.Windows.Forms.MenuItem menuMoveHome;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.MenuItem menuShowSidebar;
        private System.Windows.Forms.MenuItem menuAbout;
        private System.Windows.Forms.MenuItem menuFocusSidebar;
        private System.Windows.Forms.MenuItem menuFocusBrowser;
        private System.Windows.Forms.MenuItem menuItem16;
        private System.Windows.Forms.MenuItem menuReload;
        private System.Windows.Forms.MenuItem menuPause;
        private System.Windows.Forms.MenuItem menuGoBack;
        private System.Windows.Forms.MenuItem menuGoForward;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuCut;
        private System.Windows.Forms.MenuItem menuCopy;
        private System.Windows.Forms.MenuItem menuPaste;
        private System.Windows.Forms.MenuItem menuSelectAll;
        private System.Windows.Forms.MenuItem menuItem15;
        private System.Windows.Forms.MenuItem menuItem17;
        private System.Windows.Forms.MenuItem menuFind;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuSaveAs;
        private System.Windows.Forms.MenuItem menuOpen;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem18;
        private System.Windows.Forms.MenuItem menuViewSource;
        private System.Windows.Forms.MenuItem menuPrint;
        private System.Windows.Forms.MenuItem menuProperty;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuInternetOption;
        private System.Windows.Forms.MenuItem menuPrintPreview;
        private System.Windows.Forms.MenuItem menuViewStatusBar;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.MenuItem menuFontLargest;
        private System.Windows.Forms.MenuItem menuFontLarge;
        private System.Windows.Forms.MenuItem menuFontMedium;
        private System.Windows.Forms.MenuItem menuFontSmaller;
        private System.Windows.Forms.MenuItem menuFontSmallest;
        private System.Windows.Forms.MenuItem menuItem14;
        private System.Windows.Forms.MenuItem menuViewExplorerBarDisplay;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.StatusBarPanel statusBarText;
        private System.Windows.Forms.Splitter splitter1;
        private SideBar sideBar;
        private BrowserPane browserPane;
        private Settings settings;
        /// <summary>
        /// Created and loaded in the constructor before any control exists, handed to UpdateForm by
        /// both tour paths, and saved by SaveSettings when the window closes.
        /// </summary>
        private Mixi.Object.MixiObjectRoot root;
        /// <summary>
        /// Ticks every 2000 ms from the moment the form is built. Each tick only decides whether a
        /// periodic tour is due.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        /// <summary>
        /// Holds default(DateTime) until the first tour finishes. So with PeriodicTour already on,
        /// the first timer tick finds the span long passed and starts a tour within about 2 seconds
        /// of start-up.
        /// </summary>
        private DateTime lastTour;
        private System.Windows.Forms.StatusBarPanel statusTour;
        /// <summary>
        /// True while any tour, modal or background, is running. Read by Tour, TourBackground and
        /// TourBackgroundProc on two different threads.
        /// </summary>
        private bool touring = false;
        private System.Windows.Forms.MenuItem menuHelpCommunity;
        private System.Windows.Forms.MenuItem menuHelpSite;
        /// <summary>
        /// Keeps only the most recently started worker; each TourBackground call replaces it.
        /// </summary>
        private Thread threadTour;
        private System.Windows.Forms.MenuItem menuItem22;
        #region アクセサ
        /// <summary>
        /// Form1.Splitter のアクセサ
        /// </summary>
        /// <value>Form1.Splitter の値</value>
        public System.Windows.Forms.Splitter Splitter
        {
            set { }
            get { return this.splitter1; }
        }

        /// <summary>
        /// Form1.BrowserPane のアクセサ
        /// </summary>
        /// <value>Form1.BrowserPane の値</value>
        public BrowserPane BrowserPane
        {
            set { }
            get { return this.browserPane; }
        }

        /// <summary>
        /// Form1.StatusBar のアクセサ
        /// </summary>
        /// <value>Form1.StatusBar の値</value>
        public System.Windows.Forms.StatusBar StatusBar
        {
            get { return this.statusBar1; }
        }

        /// <summary>
        /// Hands out the same root instance that the tours update and SaveSettings writes, not a
        /// copy.
        /// </summary>
        public Mixi.Object.MixiObjectRoot MixiObjectRoot
        {
            get { return root; }
        }
        #endregion

        #region 初期化・終了
        public Form1(Settings settings)
        {
			// Runs before InitializeComponent, so MixiBrowse.Form already points at this form and
			// root is filled before any control is created or browserPane.Init runs.
			LoadMixiObject();

            InitializeComponent();
            this.browserPane.Init(this);
            // settings is assigned only after browserPane.Init, so Init and anything it triggers
            // must not read this.settings. LoadSettings needs both settings and the controls, and
            // runs in form_Load, once the font scaling is done and the sidebar has loaded.
            this.settings = settings;
        }

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components holds the timer, so disposing the form also stops periodic ticks.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #endregion

        #region 起動時処理
        private void LoadMixiObject()
        {
			// MixiObject の読み込み
			MixiBrowse.Form = this;
			root = new Mixi.Object.MixiObjectRoot();
			// With no saved file, an empty root is initialised, and the load and its error box are
			// skipped.
			if (!System.IO.File.Exists(Mixi.Object.MixiObjectRoot.FilePath))
			{
				root.Init();
                return;
			}

			try
			{
				root.Load(Mixi.Object.MixiObjectRoot.FilePath);
			}
			catch (Exception e)
			{
				// A file that exists but cannot be read is reported and replaced by a fresh root.
				// The next SaveSettings then overwrites the old file with that fresh root.
				MessageBox.Show("MixiObjectの読み取りに失敗しました :\n" + e.Message, "エラー");
				root.Init();
			}
        }
        
        /// <summary>
        /// 設定に保存された，ウィンドウの位置情報を取得し，適用する
        /// </summary>
        public void LoadSettings()
        {
            // サイズ位置情報取得
            if (this.settings.IsMaximized)
            {
                // A maximized window keeps the designer location and size as its restore bounds,
                // because the saved location and size are not applied on this branch.
                this.WindowState = FormWindowState.Maximized;
            }
            else if (this.settings.WindowSize.IsEmpty ||
                this.IsOutOfScreen(settings.WindowLocation, settings.WindowSize))
            {
                // Falls back to the designer size, centred, when no size was ever saved or the
                // saved rectangle would lie entirely off the primary screen's working area.
                this.Size = this.DefaultSize;
                this.CenterToScreen();
            }
            else
            {
                this.Location = this.settings.WindowLocation;
                // ClientSize is restored, not Size, to match SaveSettings, which stores
                // ClientSize; the menu and borders therefore do not grow the window on each run.
                this.ClientSize = this.settings.WindowSize;
                this.WindowState = this.settings.IsMaximized ? FormWindowState.Maximized : FormWindowState.Normal;
            }
            // -1 marks a width never saved, and the sidebar then keeps its designer width of 240.
            if (this.settings.SideBarWidth != -1) this.sideBar.Width = this.settings.SideBarWidth;

            this.statusBar1.Visible = this.settings.showStatusBar;
            this.sideBar.SetVisible(this.settings.showSideBar);
			// The splitter follows the same setting as the sidebar, so it is never shown next to a
			// hidden sidebar.
			this.splitter1.Visible = this.settings.showSideBar;
		}

        /// <summary>
        /// ウィンドウ情報を設定に保存する
        /// </summary>
        public void SaveSettings()
        {
			// ウィンドウ情報、サイドバーの幅を保存
			Rectangle rect = new Rectangle(this.Location, this.ClientSize);
            this.settings.WindowLocation = rect.Location;
            this.settings.WindowSize = rect.Size;
            this.settings.IsMaximized = (this.WindowState == FormWindowState.Maximized);
            // The sidebar width is stored as it is now, even while the sidebar is hidden.
            this.settings.SideBarWidth = this.sideBar.Width;

			// MixiObject を保存する
			try
			{
				// A failed save only shows the message. form_Closing does not cancel, so the
				// window still closes and the unsaved root is lost.
				root.Save(Mixi.Object.MixiObjectRoot.FilePath);
			}
			catch (System.Exception e)
			{
				MessageBox.Show(e.Message);
			}
        }

        /// <summary>
        /// ウィンドウが完全に画面外にあるかどうか
        /// 完全に画面外だった場合，真
        /// </summary>
        /// <returns>画面外ならば真</returns>
        private bool IsOutOfScreen(Point location, Size size)
        {
            // Only the working area's width and height are used, not its X and Y, so the test
            // treats the primary screen as starting at (0,0).
            Rectangle screenRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

            // 完全に画面外でなければ偽
            bool ret =
                location.X + size.Width >= 0 &&
                location.Y + size.Height >= 0 &&
                location.X <= screenRect.Width &&
                location.Y <= screenRect.Height;

            // Example with a 1024x768 work area: location (-700,100) and size 672x441 give
            // -700+672 = -28 < 0, so ret is false and the method returns true. Touching an edge
            // exactly still counts as on screen.
            return !ret;
        }
        #endregion
        #region 自動生成コード
        /// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuPrint = new System.Windows.Forms.MenuItem();
            this.menuPrintPreview = new System.Windows.Forms.MenuItem();
            this.menuProperty = new System.Windows.Forms.MenuItem();
            this.menuItem18 = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuCut = new System.Windows.Forms.MenuItem();
            this.menuCopy = new System.Windows.Forms.MenuItem();
            this.menuPaste = new System.Windows.Forms.MenuItem();
            this.menuItem17 = new System.Windows.Forms.MenuItem();
            this.menuSelectAll = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuFind = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuViewStatusBar = new System.Windows.Forms.MenuItem();
            this.menuShowSidebar = new System.Windows.Forms.MenuItem();
            this.menuViewExplorerBarDisplay = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.menuFocusSidebar = new System.Windows.Forms.MenuItem();
            this.menuFocusBrowser = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem13 = new System.Windows.Forms.MenuItem();
            this.menuGoBack = new System.Windows.Forms.MenuItem();
            this.menuGoForward = new System.Windows.Forms.MenuItem();
            this.menuItem16 = new System.Windows.Forms.MenuItem();
            this.menuMoveHome = new System.Windows.Forms.MenuItem();
            this.menuPause = new System.Windows.Forms.MenuItem();
            this.menuReload = new System.Windows.Forms.MenuItem();
            this.menuItem19 = new System.Windows.Forms.MenuItem();
            this.menuTour = new System.Windows.Forms.MenuItem();
            this.menuPeriodicTour = new System.Windows.Forms.MenuItem();
            this.menuItem14 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.menuFontLargest = new System.Windows.Forms.MenuItem();
            this.menuFontLarge = new System.Windows.Forms.MenuItem();
            this.menuFontMedium = new System.Windows.Forms.MenuItem();
            this.menuFontSmaller = new System.Windows.Forms.MenuItem();
            this.menuFontSmallest = new System.Windows.Forms.MenuItem();
            this.menuItem15 = new System.Windows.Forms.MenuItem();
            this.menuViewSource = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuFavoriteAdd = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.menuInternetOption = new System.Windows.Forms.MenuItem();
            this.menuToolSetting = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuAbout = new System.Windows.Forms.MenuItem();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarText = new System.Windows.Forms.StatusBarPanel();
            this.statusTour = new System.Windows.Forms.StatusBarPanel();
            this.sideBar = new mixibrowse.SideBar();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.browserPane = new mixibrowse.BrowserPane();
            this.menuHelpCommunity = new System.Windows.Forms.MenuItem();
            this.menuHelpSite = new System.Windows.Forms.MenuItem();
            this.menuItem22 = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusTour)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem4,
            this.menuItem3,
            this.menuItem2,
            this.menuItem10,
            this.menuItem7});
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuOpen,
            this.menuSaveAs,
            this.menuItem8,
            this.menuPrint,
            this.menuPrintPreview,
            this.menuProperty,
            this.menuItem18,
            this.menuExit});
            this.menuItem1.Text = "ファイル(&F)";
            // 
            // menuOpen
            // 
            this.menuOpen.Index = 0;
            this.menuOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuOpen.Text = "開く(&O)";
            this.menuOpen.Visible = false;
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuSaveAs
            // 
            this.menuSaveAs.Index = 1;
            this.menuSaveAs.Text = "名前をつけて保存(&A)...";
            this.menuSaveAs.Click += new System.EventHandler(this.menuSaveAs_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 2;
            this.menuItem8.Text = "-";
            // 
            // menuPrint
            // 
            this.menuPrint.Index = 3;
            this.menuPrint.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.menuPrint.Text = "印刷(&P)...";
            this.menuPrint.Click += new System.EventHandler(this.menuPrint_Click);
            // 
            // menuPrintPreview
            // 
            this.menuPrintPreview.Index = 4;
            this.menuPrintPreview.Text = "印刷プレビュー(&V)...";
            this.menuPrintPreview.Click += new System.EventHandler(this.menuPrintPreview_Click);
            // 
            // menuProperty
            // 
            this.menuProperty.Index = 5;
            this.menuProperty.Text = "プロパティ(&R)...";
            this.menuProperty.Click += new System.EventHandler(this.menuProperty_Click);
            // 
            // menuItem18
            // 
            this.menuItem18.Index = 6;
            this.menuItem18.Text = "-";
            // 
            // menuExit
            // 
            this.menuExit.Index = 7;
            this.menuExit.Text = "終了(&E)";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuCut,
            this.menuCopy,
            this.menuPaste,
            this.menuItem17,
            this.menuSelectAll,
            this.menuItem5,
            this.menuFind});
            this.menuItem4.Text = "編集(&E)";
            // 
            // menuCut
            // 
            this.menuCut.Index = 0;
            this.menuCut.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.menuCut.Text = "切り取り(&T)";
            this.menuCut.Click += new System.EventHandler(this.menuCut_Click);
            // 
            // menuCopy
            // 
            this.menuCopy.Index = 1;
            this.menuCopy.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.menuCopy.Text = "コピー(&C)";
            this.menuCopy.Click += new System.EventHandler(this.menuCopy_Click);
            // 
            // menuPaste
            // 
            this.menuPaste.Index = 2;
            this.menuPaste.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.menuPaste.Text = "貼り付け(&P)";
            this.menuPaste.Click += new System.EventHandler(this.menuPaste_Click);
            // 
            // menuItem17
            // 
            this.menuItem17.Index = 3;
            this.menuItem17.Text = "-";
            // 
            // menuSelectAll
            // 
            this.menuSelectAll.Index = 4;
            this.menuSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.menuSelectAll.Text = "全て選択(&A)";
            this.menuSelectAll.Click += new System.EventHandler(this.menuSelectAll_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 5;
            this.menuItem5.Text = "-";
            // 
            // menuFind
            // 
            this.menuFind.Index = 6;
            this.menuFind.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
            this.menuFind.Text = "このページを検索...(&F)";
            this.menuFind.Click += new System.EventHandler(this.menuFind_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuViewStatusBar,
            this.menuShowSidebar,
            this.menuItem6,
            this.menuItem9,
            this.menuItem12,
            this.menuItem13,
            this.menuPause,
            this.menuReload,
            this.menuItem19,
            this.menuTour,
            this.menuPeriodicTour,
            this.menuItem14,
            this.menuItem11,
            this.menuItem15,
            this.menuViewSource});
            this.menuItem3.Text = "表示(&V)";
            this.menuItem3.Popup += new System.EventHandler(this.menuView_Popup);
            // 
            // menuViewStatusBar
            // 
            this.menuViewStatusBar.Index = 0;
            this.menuViewStatusBar.Text = "ステータスバー(&B)";
            this.menuViewStatusBar.Click += new System.EventHandler(this.menuViewStatusBar_Click);
            // 
            // menuShowSidebar
            // 
            this.menuShowSidebar.Index = 1;
            this.menuShowSidebar.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuViewExplorerBarDisplay});
            this.menuShowSidebar.Text = "サイドバー(&E)";
            // 
            // menuViewExplorerBarDisplay
            // 
            this.menuViewExplorerBarDisplay.Index = 0;
            this.menuViewExplorerBarDisplay.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.menuViewExplorerBarDisplay.Text = "表示/非表示(&V)";
            this.menuViewExplorerBarDisplay.Click += new System.EventHandler(this.menuViewExplorerBarDisplay_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 2;
            this.menuItem6.Text = "-";
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 3;
            this.menuItem9.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFocusSidebar,
            this.menuFocusBrowser});
            this.menuItem9.Text = "フォーカス移動(&F)";
            // 
            // menuFocusSidebar
            // 
            this.menuFocusSidebar.Index = 0;
            this.menuFocusSidebar.Text = "サイドバーへ(&S)\tAlt+C";
            this.menuFocusSidebar.Click += new System.EventHandler(this.menuFocusSidebar_Click);
            // 
            // menuFocusBrowser
            // 
            this.menuFocusBrowser.Index = 1;
            this.menuFocusBrowser.Text = "画面へ(&X)\tAlt+X";
            this.menuFocusBrowser.Click += new System.EventHandler(this.menuFocusBrowser_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 4;
            this.menuItem12.Text = "-";
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 5;
            this.menuItem13.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuGoBack,
            this.menuGoForward,
            this.menuItem16,
            this.menuMoveHome});
            this.menuItem13.Text = "移動(&O)";
            // 
            // menuGoBack
            // 
            this.menuGoBack.Index = 0;
            this.menuGoBack.Text = "前へ戻る(&B)\tAlt+Left";
            this.menuGoBack.Click += new System.EventHandler(this.menuGoBack_Click);
            // 
            // menuGoForward
            // 
            this.menuGoForward.Index = 1;
            this.menuGoForward.Text = "次へ進む(&F)\tAlt+Right";
            this.menuGoForward.Click += new System.EventHandler(this.menuGoForward_Click);
            // 
            // menuItem16
            // 
            this.menuItem16.Index = 2;
            this.menuItem16.Text = "-";
            // 
            // menuMoveHome
            // 
            this.menuMoveHome.Index = 3;
            this.menuMoveHome.Text = "ホーム(&H)\tAlt+Home";
            this.menuMoveHome.Click += new System.EventHandler(this.menuMoveHome_Click);
            // 
            // menuPause
            // 
            this.menuPause.Index = 6;
            this.menuPause.Text = "中止(&P)\tEsc";
            this.menuPause.Click += new System.EventHandler(this.menuPause_Click);
            // 
            // menuReload
            // 
            this.menuReload.Index = 7;
            this.menuReload.Text = "更新(&R)\tF5, Ctrl+R";
            this.menuReload.Click += new System.EventHandler(this.menuReload_Click);
            // 
            // menuItem19
            // 
            this.menuItem19.Index = 8;
            this.menuItem19.Text = "-";
            // 
            // menuTour
            // 
            this.menuTour.Index = 9;
            this.menuTour.Shortcut = System.Windows.Forms.Shortcut.CtrlM;
            this.menuTour.Text = "巡回(&T)";
            this.menuTour.Click += new System.EventHandler(this.menuTour_Click);
            // 
            // menuPeriodicTour
            // 
            this.menuPeriodicTour.Index = 10;
            this.menuPeriodicTour.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftM;
            this.menuPeriodicTour.Text = "定期巡回を行う(&P)";
            this.menuPeriodicTour.Click += new System.EventHandler(this.menuPeriodicTour_Click);
            // 
            // menuItem14
            // 
            this.menuItem14.Index = 11;
            this.menuItem14.Text = "-";
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 12;
            this.menuItem11.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFontLargest,
            this.menuFontLarge,
            this.menuFontMedium,
            this.menuFontSmaller,
            this.menuFontSmallest});
            this.menuItem11.Text = "文字のサイズ(&X)";
            this.menuItem11.Visible = false;
            // 
            // menuFontLargest
            // 
            this.menuFontLargest.Index = 0;
            this.menuFontLargest.Text = "最大(&G)";
            this.menuFontLargest.Click += new System.EventHandler(this.menuFontSize_Click);
            // 
            // menuFontLarge
            // 
            this.menuFontLarge.Index = 1;
            this.menuFontLarge.Text = "大(&L)";
            this.menuFontLarge.Click += new System.EventHandler(this.menuFontSize_Click);
            // 
            // menuFontMedium
            // 
            this.menuFontMedium.Index = 2;
            this.menuFontMedium.Text = "中(&M)";
            this.menuFontMedium.Click += new System.EventHandler(this.menuFontSize_Click);
            // 
            // menuFontSmaller
            // 
            this.menuFontSmaller.Index = 3;
            this.menuFontSmaller.Text = "小(&S)";
            this.menuFontSmaller.Click += new System.EventHandler(this.menuFontSize_Click);
            // 
            // menuFontSmallest
            // 
            this.menuFontSmallest.Index = 4;
            this.menuFontSmallest.Text = "最小(&A)";
            this.menuFontSmallest.Click += new System.EventHandler(this.menuFontSize_Click);
            // 
            // menuItem15
            // 
            this.menuItem15.Index = 13;
            this.menuItem15.Text = "-";
            this.menuItem15.Visible = false;
            // 
            // menuViewSource
            // 
            this.menuViewSource.Index = 14;
            this.menuViewSource.Text = "ソース(&C)";
            this.menuViewSource.Click += new System.EventHandler(this.menuViewSource_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 3;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFavoriteAdd});
            this.menuItem2.Text = "お気に入り(&A)";
            this.menuItem2.Visible = false;
            // 
            // menuFavoriteAdd
            // 
            this.menuFavoriteAdd.Index = 0;
            this.menuFavoriteAdd.Shortcut = System.Windows.Forms.Shortcut.CtrlD;
            this.menuFavoriteAdd.Text = "お気に入りに追加(&A)";
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 4;
            this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuInternetOption,
            this.menuToolSetting});
            this.menuItem10.Text = "ツール(&T)";
            // 
            // menuInternetOption
            // 
            this.menuInternetOption.Index = 0;
            this.menuInternetOption.Shortcut = System.Windows.Forms.Shortcut.ShiftF4;
            this.menuInternetOption.Text = "インターネットオプション(&O)...";
            this.menuInternetOption.Click += new System.EventHandler(this.menuInternetOption_Click);
            // 
            // menuToolSetting
            // 
            this.menuToolSetting.Index = 1;
            this.menuToolSetting.Shortcut = System.Windows.Forms.Shortcut.F4;
            this.menuToolSetting.Text = "設定(&S)...";
            this.menuToolSetting.Click += new System.EventHandler(this.menuToolSetting_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 5;
            this.menuItem7.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpSite,
            this.menuHelpCommunity,
            this.menuItem22,
            this.menuAbout});
            this.menuItem7.Text = "ヘルプ(&H)";
            // 
            // menuAbout
            // 
            this.menuAbout.Index = 3;
            this.menuAbout.Text = "バージョン情報(&A)...";
            this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 421);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarText,
            this.statusTour});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(672, 20);
            this.statusBar1.TabIndex = 0;
            // 
            // statusBarText
            // 
            this.statusBarText.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarText.Width = 506;
            // 
            // statusTour
            // 
            this.statusTour.Width = 150;
            // 
            // sideBar
            // 
            this.sideBar.Dock = System.Windows.Forms.DockStyle.Left;
            this.sideBar.Location = new System.Drawing.Point(0, 0);
            this.sideBar.Name = "sideBar";
            this.sideBar.Size = new System.Drawing.Size(240, 421);
            this.sideBar.TabIndex = 17;
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(240, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 421);
            this.splitter1.TabIndex = 15;
            this.splitter1.TabStop = false;
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 2000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // browserPane
            // 
            this.browserPane.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browserPane.Location = new System.Drawing.Point(243, 0);
            this.browserPane.Name = "browserPane";
            this.browserPane.Size = new System.Drawing.Size(429, 421);
            this.browserPane.TabIndex = 18;
            // 
            // menuHelpCommunity
            // 
            this.menuHelpCommunity.Index = 1;
            this.menuHelpCommunity.Text = "mixi ブラウザ(仮)コミュニティー(&C)";
            this.menuHelpCommunity.Click += new System.EventHandler(this.menuHelpCommunity_Click);
            // 
            // menuHelpSite
            // 
            this.menuHelpSite.Index = 0;
            this.menuHelpSite.Text = "mixi ブラウザ(仮)のサイト(&S)";
            this.menuHelpSite.Click += new System.EventHandler(this.menuHelpSite_Click);
            // 
            // menuItem22
            // 
            this.menuItem22.Index = 2;
            this.menuItem22.Text = "-";
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.ClientSize = new System.Drawing.Size(672, 441);
            this.Controls.Add(this.browserPane);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.sideBar);
            this.Controls.Add(this.statusBar1);
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "mixiブラウザ";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.form_Closing);
            this.Load += new System.EventHandler(this.form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusTour)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		#region フォーム
		private void form_Load(object sender, System.EventArgs e)
		{
			// Settings are applied here rather than in the constructor, because settings is only
			// assigned after browserPane.Init.
			this.LoadSettings();
			if (this.settings.TourOnStartUp)
			{
				// A start-up tour runs on the worker thread, so the window appears without waiting
				// for it.
				this.TourBackground();
			}
		}

        /// <summary>
        /// Handles the shortcuts that the menu items only show as text after a tab, and returns
        /// true so the embedded browser does not also act on them. Handlers receive null EventArgs,
        /// which none of them reads. All other keys go to base, which also fires the Shortcut
        /// values set on menu items, such as Ctrl+M.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            switch(keyData)
            {
                // ページを更新
                case Keys.F5:
                    this.menuReload_Click(this, null);
                    return true;
                case Keys.R | Keys.Control:
                    this.menuReload_Click(this, null);
                    return true;

                // ブラウザで読み込みを停止
                case Keys.Escape:
                    // Escape is consumed here in every case, whether or not a page is loading.
                    this.menuPause_Click(this, null);
                    return true;

                // ホーム ページに移動
                case Keys.Alt | Keys.Home:
                    this.menuMoveHome_Click(this, null);
                    return true;

                // サイドバーにフォーカスする
                case Keys.Alt | Keys.C:
                    this.menuFocusSidebar_Click(this, null);
                    return true;

                // 画面にフォーカスする
                case Keys.Alt | Keys.X:
                    this.menuFocusBrowser_Click(this, null);
                    return true;
                // 次へ進む・前へ戻る (移動メニューと同じ)
                case Keys.Alt | Keys.Right:
                    this.menuGoForward_Click(this, null);
                    return true;
                case Keys.Alt | Keys.Left:
                    this.menuGoBack_Click(this, null);
                    return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }
		#endregion

		#region 時刻・終了合図
		/// <summary>
		/// Example: with PeriodicTourSpan 600 and the last tour at 10:00:00, the first tick after
		/// 10:10:00 starts a tour. Ticks during a running tour reach TourBackground, which returns
		/// because touring is set.
		/// </summary>
		private void timer_Tick(object sender, System.EventArgs e)
		{
			// 定期巡回
			if (this.settings.PeriodicTour && DateTime.Now - this.lastTour > TimeSpan.FromSeconds(this.settings.PeriodicTourSpan))
			{
				this.TourBackground();
			}
		}

		private void form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Settings and root are saved before the form is disposed, while sideBar.Width and
			// ClientSize can still be read.
			this.SaveSettings();
		}
		#endregion

		#region メニュー
		#region ファイルメニューの処理
        private void menuOpen_Click(object sender, System.EventArgs e)
        {
            // Every browser command below starts this way: with no current browser the command
            // does nothing.
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            // ExecWB takes its in and out arguments by ref, so a single null object is passed for
            // both.
            object varReserved = null;
            // DODEFAULT lets the browser control decide whether to prompt the user.
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_OPEN, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuSaveAs_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(OLECMDID.OLECMDID_SAVEAS, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuPrint_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuPrintPreview_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuProperty_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_PROPERTIES, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuExit_Click(object sender, System.EventArgs e)
        {
            // Close raises Closing, so settings and root are saved the same way as when the window
            // is closed directly.
            this.Close();
        }
		#endregion

        #region 編集メニューの処理
        private void menuCut_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_CUT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuCopy_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_COPY, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuPaste_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_PASTE, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuSelectAll_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            w.ExecWB(SHDocVw.OLECMDID.OLECMDID_SELECTALL, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref varReserved, ref varReserved);
        }

        private void menuFind_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            // Exec is used here instead of ExecWB, with a raw command number in place of an
            // OLECMDID value.
            object varReserved = null;
            // 検索ダイアログ
            w.Exec(1, 0, ref varReserved, ref varReserved);
        }
        #endregion

        #region 表示メニューの処理
        private void menuView_Popup(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            // With no current browser, none of the check marks or enabled states is refreshed, so
            // the menu shows whatever they were last time.
            if (w == null) return;

            // ステータスバーの表示
            this.menuViewStatusBar.Checked = this.settings.showStatusBar;
            this.menuViewExplorerBarDisplay.Checked = this.settings.showSideBar;

            // 戻る/次へ 表示
            this.menuGoBack.Enabled = w.Backable;
            // Back and forward are enabled from the current browser each time the menu opens, so
            // they never go stale.
            this.menuGoForward.Enabled = w.Forwardable;

            // 定期巡回
            this.menuPeriodicTour.Checked = this.settings.PeriodicTour;
        }

        private void menuFocusSidebar_Click(object sender, System.EventArgs e)
        {
            this.sideBar.GetActiveTree().Focus();
        }

        private void menuFocusBrowser_Click(object sender, System.EventArgs e)
        {
            this.browserPane.GetCurBrowser().FocusToHtml();
        }

        private void menuViewStatusBar_Click(object sender, System.EventArgs e)
        {
            // The setting and the bar's visibility change together, and the popup check mark reads
            // the setting.
            this.settings.showStatusBar = !this.settings.showStatusBar;
            this.statusBar1.Visible = this.settings.showStatusBar;
        }

        private void menuViewExplorerBarDisplay_Click(object sender, System.EventArgs e)
        {
            // The new state is the opposite of settings.showSideBar. This handler changes neither
            // that setting nor splitter1 itself.
            this.sideBar.SetVisible(!this.settings.showSideBar);
        }
        #endregion

        #region 移動メニューの処理
        private void menuMoveHome_Click(object sender, System.EventArgs e)
        {
            // Navigates the current tab to the site root. It is used both by the menu item and by
            // Alt+Home in ProcessCmdKey.
            this.browserPane.GetCurBrowser().Navigate("http://mixi.jp/");
        }

        private void menuGoBack_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            w.GoBack();
        }

        private void menuGoForward_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            w.GoForward();
        }
        #endregion

        #region 表示メニューの処理(続)
        private void menuReload_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            // Refresh2 is called with a null level, leaving the refresh depth to the browser
            // control's default.
            w.Refresh2(ref varReserved);
        }

        private void menuPause_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            w.Stop();
        }

        private void menuTour_Click(object sender, System.EventArgs e)
        {
            // The manual tour runs synchronously on the UI thread inside a modal dialog.
            this.Tour();
        }

        private void menuPeriodicTour_Click(object sender, System.EventArgs e)
        {
            // Takes effect at the next timer tick. If a full span has already passed since
            // lastTour, a tour starts within about 2 seconds.
            this.settings.PeriodicTour = !this.settings.PeriodicTour;
        }

        private void menuViewSource_Click(object sender, System.EventArgs e)
        {
            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;

            // ソース表示
            w.Exec(2, 0, ref varReserved, ref varReserved);
        }

        private void menuFontSize_Click(object sender, System.EventArgs e)
        {
            int size = 0;
            // Maps the five menu items to 4 (largest) down to 0 (smallest). For example,
            // menuFontLarge gives 3.
            if (sender.Equals(this.menuFontLargest))
            {
                size = 4;
            }
            else if (sender.Equals(this.menuFontLarge))
            {
                size = 3;
            }
            else if (sender.Equals(this.menuFontMedium))
            {
                size = 2;
            }
            else if (sender.Equals(this.menuFontSmaller))
            {
                size = 1;
            }
            else if (sender.Equals(this.menuFontSmallest))
            {
                size = 0;
            }
            else
            {
                // An unknown sender returns before any browser is looked up.
                return;
            }

            MxWebBrowser w = this.browserPane.GetCurBrowser();
            if (w == null) return;

            object varReserved = null;
            // The size is boxed into an object because ExecWB takes its input by ref object; it
            // goes in as the first argument of OLECMDID_ZOOM.
            object nSizeCode = size;
            w.ExecWB(OLECMDID.OLECMDID_ZOOM, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, ref nSizeCode, ref varReserved);

        }
        #endregion

        #region ツールメニューの処理
        private void menuInternetOption_Click(object sender, System.EventArgs e)
        {
            // インターネットオプションが表示
            Process.Start("inetcpl.cpl");
        }

        private void menuToolSetting_Click(object sender, System.EventArgs e)
        {
            SettingForm form = new SettingForm();
            // Dispose follows because a form shown with ShowDialog is not disposed when it closes.
            form.ShowDialog(this);
            form.Dispose();
        }
        #endregion

        #region ヘルプメニューの処理
        private void menuHelpSite_Click(object sender, System.EventArgs e)
        {
            this.browserPane.GetCurBrowser().Navigate("http://www.mb-site.example/program/mb/");
        }

        private void menuHelpCommunity_Click(object sender, System.EventArgs e)
        {
            this.browserPane.GetCurBrowser().Navigate("http://mixi.jp/view_community.pl?id=38771");
        }

        private void menuAbout_Click(object sender, System.EventArgs e)
        {
            About dlg = new About();
            dlg.ShowDialog(this);
        }
        #endregion
        #endregion

        #region 巡回
        /// <summary>
        /// A manual tour runs on the UI thread inside a modal UpdateForm. The touring flag keeps a
        /// timer tick from starting a background tour while the dialog is open, and a second Ctrl+M
        /// from starting a second tour. It is tested and set under a lock, as the worker does.
        /// </summary>
        private void Tour()
        {
			lock (this) {
				if (this.touring) return;
				this.touring = true;
			}
			this.statusTour.Text = "巡回中です...";

			// ShowDialog blocks until the tour dialog closes, but timer ticks still arrive during
			// it and see touring set.
			UpdateForm form = new UpdateForm(root);
			form.ShowDialog(this);
			form.Dispose();

			// The sidebar tab is refreshed only after the dialog has closed, once root holds the
			// new data.
			this.sideBar.UpdateTab();

			// ステータスバー表示
			this.lastTour = DateTime.Now;
			// lastTour is reset after a manual tour, so the periodic countdown starts again from
			// now.
			this.statusTour.Text = this.lastTour.ToString() + " 巡回";
			this.touring = false;
        }

		/// <summary>
		/// 定期巡回を行います(メインスレッドは Form.Invoke で解除)
		/// </summary>
		private void TourBackground()
		{
			// This only checks the flag and does not set it. The worker sets it under a lock, so of
			// two threads started by two ticks close together only the first one tours.
			if (this.touring) return;
			// The status text is set here, on the UI thread: at start-up (Load) the window may
			// not have the handle yet that the worker would Invoke on.
			this.statusTour.Text = "定期巡回中です...";

			// バックグラウンド処理 (the process does not wait for it when the window closes)
			this.threadTour = new Thread(new ThreadStart(this.TourBackgroundProc));
			// The thread is started without a wait; the caller returns to the message loop at
			// once.
			threadTour.IsBackground = true;
			threadTour.Start();
		}

		/// <summary>
		/// Runs on a worker thread started by TourBackground. The closing status text, the sidebar
		/// tab and the error box go through Invoke; the touring flag and lastTour are set straight
		/// from this thread.
		/// </summary>
		private void TourBackgroundProc()
		{
			// Checked a second time, under the lock that Tour also takes, because TourBackground
			// only tests the flag before the thread starts. touring is cleared only after the
			// status text is updated, so a second tour cannot start while this one is still running.
			lock (this) {
				if (this.touring) return;
				this.touring = true;
			}

			// 定期巡回
			try
			{
				// UpdateForm.Tour runs on this worker thread, with no dialog.
				UpdateForm.Tour(root, null);
				// Invoke runs UpdateTab on the UI thread and waits for it, because controls can
				// only be touched there.
				this.Invoke(new MethodInvoker(this.sideBar.UpdateTab));
			}
			catch (System.Exception e)
			{
				// The window has closed during the tour: there is nothing left to show it on.
				if (this.IsDisposed) return;
				// The error box is shown on the UI thread with the form as owner. Until it is
				// dismissed, touring stays true and no other tour can start.
				this.Invoke(new MethodInvoker(delegate { MessageBox.Show(this, "■■■ エラーが発生しました ■■■\r\n" +
					e.Message + "\r\n\r\n" +
					"■■■ 詳細情報 ■■■\r\n" + e.ToString(), "定期巡回中にエラーが発生しました"); }));
			}
			finally
			{
				// lastTour is set even when the tour failed, so the next periodic attempt waits a
				// full span.
				this.lastTour = DateTime.Now;
			}
			// Updates the status panel through Invoke, since this code still runs on the worker
			// thread.
			this.Invoke(new MethodInvoker(delegate { this.statusTour.Text = this.lastTour.ToString() + " 巡回"; }));

			// Cleared last, after the status text, so a timer tick cannot start a new tour while
			// this one is still finishing.
			this.touring = false;
		}
		#endregion
	}
}
