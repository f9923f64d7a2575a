/*
 * Builds the browser's side panel: one tab per TAB-type child of the object root, each holding a
 * TreeViewEx filled from that tab's children. A left click or Enter on a leaf opens its page in
 * the current browser and greys it as visited; on any other node it toggles expansion. The
 * Expanded flag of each component mirrors the tree, so a rebuild by UpdateTab restores it.
 * TreeViewEx merges mouse and notification clicks into one ItemClick. UpdateForm runs Tour on a
 * worker thread and shows its log lines.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AxSHDocVw;
using SHDocVw;
using mshtml;
using Mixi.Http;
using Mixi.Object;

namespace mixibrowse
{
	// -------------------------------------------
	// mixibrowse.SideBar
	// サイドバーコントロール
	// -------------------------------------------
	public class SideBar : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ImageList imageList;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Taken from the parent form in sideBar_Load; UpdateTab reads root.Children, so it cannot
		/// run before root is set.
		/// </summary>
		private MixiObjectRoot root;
		private System.Windows.Forms.Button buttonClose;
		/// <summary>
		/// Stays null when the parent is not a Form1, because sideBar_Load then returns early.
		/// </summary>
		private Form1 form;
		
		/// <summary>
		/// Kept current by tab_SelectedIndexChanged; tree_KeyDown reads activeTree to find the
		/// selected node.
		/// </summary>
		private TabPage activeTab;
		private TreeView activeTree;
		
		// -------------------------------------------
		// mixibrowse.SideBar.SideBar()
		// コンストラクタ
		// -------------------------------------------
		public SideBar() {
			InitializeComponent();
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.Dispose(bool)
		// リソース解放処理
		// -------------------------------------------
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.InitializeComponent()
		// 初期化処理
		// -------------------------------------------
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SideBar));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.buttonClose = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tabControl.Location = new System.Drawing.Point(0, 24);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(240, 368);
			this.tabControl.TabIndex = 1;
			this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tab_SelectedIndexChanged);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.buttonClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(240, 22);
			this.panel1.TabIndex = 1;
			this.panel1.Resize += new System.EventHandler(this.panel_Resize);
			this.panel1.Paint += new System.Windows.Forms.PaintEventHandler(this.panel_Paint);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonClose.Location = new System.Drawing.Point(220, 3);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(16, 16);
			this.buttonClose.TabIndex = 0;
			this.buttonClose.TabStop = false;
			this.buttonClose.Text = "×";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// SideBar
			// 
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tabControl);
			this.Name = "SideBar";
			this.Size = new System.Drawing.Size(240, 392);
			this.Load += new System.EventHandler(this.sideBar_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.GetActiveTree()
		// 現在表示されているTreeViewを取得する
		// -------------------------------------------
		public TreeView GetActiveTree() {
			// Searches the selected page afresh on each call and returns its first TreeView, or
			// null when no tab is selected or the page has no tree.
			TabPage page = this.tabControl.SelectedTab;
			if (page == null) {
				return null;
			}
			
			foreach (Control c in page.Controls) {
				if (c is TreeView) {
					return (TreeView)c;
				}
			}
			return null;
		}

		// -------------------------------------------
		// mixibrowse.SideBar.UpdateTab()
		// タブとツリーの初期化処理
		// -------------------------------------------
		public void UpdateTab() {
			// Rebuilds every tab from root on each call; the old pages and their trees are
			// discarded, so expansion state survives only through each component's Expanded flag.
			// A tree that is the active control, focused or not (after the tour dialog closes),
			// hands it to the tab control first: Mono throws when the page with it is removed.
			if (this.tabControl.Contains(this.ActiveControl)) this.tabControl.Focus();
			this.tabControl.TabPages.Clear();
			
			int i=0;
			foreach (MixiObject o in root.Children) {
				// Children of any other type are skipped and get no tab.
				if (o.Type == MixiObjectType.TAB) {
					TabPage page = new TabPage(o.Name);
					page.Location = new System.Drawing.Point(4, 4);
					page.Name = "tabPage" + i.ToString();
					page.Size = new System.Drawing.Size(232, 343);
					page.TabIndex = i;
					
					// With lines and plus/minus glyphs hidden, folders have no expand button; they
					// open and close through tree_NodeClicked on a click or Enter.
					TreeViewEx tree = new TreeViewEx();
					tree.Dock = System.Windows.Forms.DockStyle.Fill;
					tree.FullRowSelect = true;
					tree.HideSelection = false;
					tree.HotTracking = true;
					tree.ImageList = this.imageList;
					tree.Name = "tree" + i.ToString();
					tree.ShowLines = false;
					tree.ShowPlusMinus = false;
					tree.ShowRootLines = false;
					tree.ItemHeight = 18;
					tree.Size = new System.Drawing.Size(232, 343);
					tree.TabIndex = i;
					tree.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tree_KeyDown);
					tree.ItemClick += new ItemClickEventHandler(this.tree_ItemClick);
					tree.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterExpand);
					tree.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterCollapse);

					// The tree is placed on its page and the page on the tab control before its
					// nodes are filled.
					page.Controls.Add(tree);
					
					tabControl.TabPages.Add(page);
					
					foreach (object c in o.Children) {
						UpdateTree(c, tree.Nodes);
					}
				}
			}
			
			// Called directly so that activeTab and activeTree point at the rebuilt page and tree,
			// not at the discarded ones.
			this.tab_SelectedIndexChanged(this, null);
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.UpdateTree()
		// TreeViewの初期化処理
		// -------------------------------------------
		private void UpdateTree(object obj, TreeNodeCollection addedNodes) {
			// Children that are not MixiObject instances are ignored here, and so are their
			// subtrees.
			if (!(obj is MixiObject)) {
				return;
			}
			MixiObject o = obj as MixiObject;
			TreeNode node = new TreeNode(o.Name);
			node.Tag = o;
			// Visited is kept on the object, so the grey colour survives a rebuild of the tree.
			node.ForeColor = o.Visited ? SystemColors.GrayText : SystemColors.WindowText;
			
			switch(o.Type) {
				// Factory objects return before the node is added, so neither they nor their
				// children appear.
				case MixiObjectType.FACTORY:
					return;
				case MixiObjectType.COMMUNITY:
					// Image slots used here: 0 closed folder, 2 diary, 3 community and diary
					// comment, 4 BBS, 5 person. Slot 1, the open folder, is set by SetFolderIcon.
					node.ImageIndex = node.SelectedImageIndex = 3;
					break;
				case MixiObjectType.DIARY:
					node.ImageIndex = node.SelectedImageIndex = 2;
					break;
				case MixiObjectType.DIARYCOMMENT:
					node.ImageIndex = node.SelectedImageIndex = 3;
					break;
				case MixiObjectType.BBS:
					node.ImageIndex = node.SelectedImageIndex = 4;
					break;
				case MixiObjectType.PERSON:
					node.ImageIndex = node.SelectedImageIndex = 5;
					break;
				case MixiObjectType.FOLDER:
					node.ImageIndex = node.SelectedImageIndex = 0;
					break;
			}
			addedNodes.Add(node);
			
			if (!o.IsLeaf) {
				MixiObjectComponent comp = (MixiObjectComponent)o;
				// A MaxChildren of 0 or -1 means no limit; other components have no limit either.
				int max = -1;
				if (comp is MixiObjectFactoryFolder) {
					max = ((MixiObjectFactoryFolder)comp).MaxChildren;
				}
				if (max == -1 || max == 0) {
					max = -1;
				}
				
				int count = 0;
				foreach (object c in comp.Children) {
					UpdateTree(c, node.Nodes);
					++count;
					
					// count includes children that UpdateTree skips. For example, max 3 with
					// children [factory, a, b, c] stops after b, so only a and b show.
					if (max != -1 && count >= max) {
						break;
					}
				}

				// Expanding after the children are added restores the open state saved by
				// tree_AfterExpand in an earlier tree.
				if (comp.Expanded) {
					node.Expand();
				}
			}
		}

		// -------------------------------------------
		// mixibrowse.SideBar.tree_NodeClicked()
		// ツリーをクリックした、もしくはEnterを押した
		// -------------------------------------------
		public void tree_NodeClicked(TreeNode selectedNode) {
			// Does nothing for a null node or for a node whose Tag is not a MixiObject.
			if (selectedNode == null) {
				return;
			}
			if (selectedNode.Tag == null) {
				return;
			}
			if (!(selectedNode.Tag is MixiObject)) {
				return;
			}

			MixiObject o = (MixiObject)selectedNode.Tag;
			if (o.IsLeaf) {
				// The object's "Url" value is appended to the site root and opened in the current
				// browser pane.
				this.form.BrowserPane.GetCurBrowser().Navigate("http://mixi.jp/" + o["Url"]);
				o.Visited = true;
				selectedNode.ForeColor = SystemColors.GrayText;
			} else {
				if (selectedNode.IsExpanded) {
					// Non-leaf nodes toggle; the collapse or expand then reaches
					// tree_AfterCollapse or tree_AfterExpand, which save the new state.
					selectedNode.Collapse();
				} else {
					selectedNode.Expand();
				}
			}
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.SetFolderIcon()
		// ノードが開くor閉じると、ノードのアイコンを変更する
		// -------------------------------------------
		private void SetFolderIcon(TreeViewEventArgs e) {
			// Gives 1 (open folder) for an Expand action and 0 (closed folder) otherwise, whatever
			// the node's type, so a toggled community node also gets folder images.
			e.Node.ImageIndex = e.Node.SelectedImageIndex = (e.Action == TreeViewAction.Expand) ? 1 : 0;
		}

		// -------------------------------------------
		// mixibrowse.SideBar.tree_ItemClick()
		// ツリーアイテムがクリックされた
		// -------------------------------------------
		private void tree_ItemClick(object sender, ItemClickEventArgs e) {
			// Only the left button acts; a right press still selects the node, through
			// TreeViewEx's MouseDown.
			if (e.Button == MouseButtons.Left) {
				TreeNode node = e.Node;
				tree_NodeClicked(node);
			}
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.tree_KeyDown()
		// ツリービュー上でEnterキーを押した
		// -------------------------------------------
		private void tree_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Enter) {
				// Uses the tree cached for the selected tab rather than the sender; they are the
				// same tree when the visible tree has focus.
				TreeNode node = this.activeTree.SelectedNode;
				tree_NodeClicked(node);
			}
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.tree_AfterExpand()
		// ツリーアイテムが開かれたので
		// フォルダーアイコンを開いたものに変えて
		// ノードが開かれているというフラグをたてる
		// -------------------------------------------
		private void tree_AfterExpand(object sender, TreeViewEventArgs e) {
			this.SetFolderIcon(e);
			// Saves the open state on the object so that UpdateTree can restore it after a
			// rebuild.
			if (e.Node.Tag is MixiObjectComponent) {
				((MixiObjectComponent)e.Node.Tag).Expanded = true;
			}
		}

		// -------------------------------------------
		// mixibrowse.SideBar.tree_AfterCollapse()
		// ツリーアイテムが閉じられたので
		// フォルダーアイコンを閉じたものに変えて
		// ノードが閉じられているというフラグをたてる
		// -------------------------------------------
		private void tree_AfterCollapse(object sender, TreeViewEventArgs e) {
			this.SetFolderIcon(e);
			// Saves the closed state so that the node stays closed after a rebuild.
			if (e.Node.Tag is MixiObjectComponent) {
				((MixiObjectComponent)e.Node.Tag).Expanded = false;
			}
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.sideBar_Load()
		// ロード処理
		// -------------------------------------------
		private void sideBar_Load(object sender, System.EventArgs e) {
			try {
				// A parent that is not a Form1 makes the cast throw, and the side bar stays empty.
				// A null parent casts to null, and the NullReferenceException that follows is
				// shown by the handler below.
				this.form = (Form1)this.Parent;
			} catch (Exception) {
				return;
			}

			try {
				this.root = form.MixiObjectRoot;
				this.UpdateTab();
			} catch (Exception err) {
				// Any failure while reading the root or building the tabs is shown in full in a
				// message box instead of leaving this handler.
				MessageBox.Show(err.ToString());
			}
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.panel_Paint()
		// コントロールボタンのパネルに線を描く
		// -------------------------------------------
		private void panel_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			Graphics g = e.Graphics;
			// Draws an etched border around the whole button panel.
			System.Windows.Forms.ControlPaint.DrawBorder3D(g, 0, 0, this.panel1.Width, this.panel1.Height, Border3DStyle.Etched);
		}

		// -------------------------------------------
		// mixibrowse.SideBar.panel_Resize()
		// コントロールボタンパネルの大きさが変わったら描画しなおし
		// -------------------------------------------
		private void panel_Resize(object sender, System.EventArgs e) {
			// Invalidating the whole panel makes the border redraw at the new size rather than
			// only in the newly exposed strip.
			this.panel1.Invalidate(false);
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.buttonClose_Click()
		// サイドバー表示/非表示フラグを更新
		// -------------------------------------------
		private void buttonClose_Click(object sender, System.EventArgs e) {
			// Flips the saved flag; since the button is only reachable while the bar is visible,
			// this normally hides it.
			SetVisible(!MixiBrowse.Settings.showSideBar);
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.SetVisible()
		// サイドバー表示/非表示設定
		// -------------------------------------------
		public void SetVisible(bool visible) {
			// Saves the flag in Settings and hides or shows the bar together with the parent
			// form's splitter; the parent is assumed to be a Form1.
			MixiBrowse.Settings.showSideBar = visible;
			this.Visible = visible;
			((Form1)this.Parent).Splitter.Visible = visible;
		}
		
		// -------------------------------------------
		// mixibrowse.SideBar.tab_SelectedIndexChanged()
		// タブが変更されたら今のツリーコントロールを取得しなおす
		// -------------------------------------------
		private void tab_SelectedIndexChanged(object sender, System.EventArgs e) {
			// activeTree stays null when no tab is selected or the page holds no TreeView.
			this.activeTab = this.tabControl.SelectedTab;
			this.activeTree = null;
			
			if (this.activeTab == null) {
				return;
			}
			foreach (Control c in this.activeTab.Controls) {
				if (c is TreeView) {
					this.activeTree = (TreeView)c;
					return;
				}
			}
		}
	}

	// -------------------------------------------
	// mixibrowse.SideBarSettings
	// サイドバー設定フォーム
	// -------------------------------------------
	public class SideBarSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds a single tree view with no nodes, handlers or data set.
		/// </summary>
		private System.Windows.Forms.TreeView treeView1;
		private System.ComponentModel.Container components = null;

		// -------------------------------------------
		// mixibrowse.SideBarSettings.SideBarSettings()
		// コンストラクタ
		// -------------------------------------------
		public SideBarSettings()
		{
			InitializeComponent();
		}
		
		// -------------------------------------------
		// mixibrowse.SideBarSettings.Dispose()
		// リソース解放処理
		// -------------------------------------------
		protected override void Dispose( bool disposing ) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		// -------------------------------------------
		// mixibrowse.SideBarSettings.InitializeComponent()
		// デザイナが生成したコード
		// -------------------------------------------
		private void InitializeComponent()
		{
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// treeView1
			// 
			this.treeView1.ImageIndex = -1;
			this.treeView1.Location = new System.Drawing.Point(8, 16);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = -1;
			this.treeView1.Size = new System.Drawing.Size(168, 248);
			this.treeView1.TabIndex = 0;
			// 
			// SideBarSettings
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(352, 293);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.treeView1});
			this.Name = "SideBarSettings";
			this.Text = "SideBarSettings";
			this.ResumeLayout(false);

		}
		#endregion
	}

	// -------------------------------------------
	// mixibrowse.ItemClickEventArgs
	// mixibrowse.SideBar用 Key/Mouseイベントパラメータ
	// -------------------------------------------
	public class ItemClickEventArgs : EventArgs
	{
		/// <summary>
		/// Immutable: node and button are fixed by the constructor.
		/// </summary>
		private TreeNode node;
		private MouseButtons button;
		
		/// <summary>
		/// The node under the pointer when the button went down, never null when TreeViewEx raises
		/// the event.
		/// </summary>
		public TreeNode Node {
			get {
				return node;
			}
		}
		
		public MouseButtons Button {
			get {
				return button;
			}
		}
		
		public ItemClickEventArgs(TreeNode node, MouseButtons button) {
			this.node = node;
			this.button = button;
		}
	}
		
	// -------------------------------------------
	// mixibrowse.TreeViewEx
	// TreeViewの拡張
	// -------------------------------------------
	public class TreeViewEx : TreeView
	{
		private bool mouseDown;
		/// <summary>
		/// True from MouseDown until a drag starts; while false, no ItemClick is raised.
		/// </summary>
		private bool clickItem;
		/// <summary>
		/// The node pressed on; cleared after ItemClick is raised, so each press reports at most
		/// once.
		/// </summary>
		private TreeNode mouseDownNode;
		private MouseButtons mouseDownButton;
		
		public event ItemClickEventHandler ItemClick;
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.TreeViewEx()
		// コンストラクタ
		// -------------------------------------------
		public TreeViewEx() {
			// Click, MouseUp and the reflected NM_CLICK all lead to TreeViewEx_Click; the guards
			// there make only the first of them raise ItemClick.
			this.MouseDown += new MouseEventHandler(TreeViewEx_MouseDown);
			this.MouseUp += new MouseEventHandler(TreeViewEx_MouseUp);
			this.Click += new EventHandler(TreeViewEx_Click);
			this.ItemDrag += new ItemDragEventHandler(TreeViewEx_ItemDrag);
		}
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.WndProc()
		// メッセージを横取りする
		// -------------------------------------------
		protected override void WndProc(ref System.Windows.Forms.Message message) {
			//=== OCM_NOTIFY / NM_CLICK ===
			if (message.Msg == (int)Win32.OCM.OCM_NOTIFY) {
				// OCM_NOTIFY is a notification reflected back to the control. Click is raised from
				// here, since this notification can arrive without a normal Click event.
				Win32.NMHDR hdr = (Win32.NMHDR)Marshal.PtrToStructure(message.LParam, typeof(Win32.NMHDR) );
				if (hdr.code == (int)Win32.NM.NM_CLICK) {
					// MouseUp also calls TreeViewEx_Click; TreeViewEx_Click clears mouseDownNode
					// once it has raised ItemClick, so a single press raises it only once.
					TreeViewEx_Click(this, new EventArgs());
				}
			}
			
			// Every message, including the NM_CLICK already handled, still goes on to the base
			// TreeView.
			base.WndProc (ref message);
		}
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.TreeViewEx_MouseDown()
		// ツリービュー上でのマウスボタンが押された
		// -------------------------------------------
		private void TreeViewEx_MouseDown(object sender, MouseEventArgs e) {
			this.mouseDown = true;
			this.clickItem = true;
			this.mouseDownButton = e.Button;
			// GetNodeAt returns null on empty space, which clears the selection and means no
			// ItemClick for this press.
			this.mouseDownNode = this.GetNodeAt(e.X, e.Y);
			// Selecting on the press lets right clicks select nodes too and lets Enter act on the
			// node that was pressed.
			this.SelectedNode = this.mouseDownNode;
		}
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.TreeViewEx_MouseUp()
		// ツリービュー上でのマウスボタンが離された
		// -------------------------------------------
		private void TreeViewEx_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			// The release raises ItemClick unless a drag has cleared clickItem or an earlier path
			// has already raised it.
			if (this.clickItem) {
				this.TreeViewEx_Click(this, new EventArgs());
			}
			this.mouseDown = false;
			// Cleared on every release, so a later Click or NM_CLICK without a new press raises
			// nothing.
			this.mouseDownNode = null;
		}
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.TreeViewEx_Click()
		// ツリービュー上でのマウスクリック
		// -------------------------------------------
		private void TreeViewEx_Click(object sender, EventArgs e) {
			// ItemClick is null when no handler is attached, and then nothing is raised.
			if (this.clickItem && this.ItemClick != null && this.mouseDownNode != null) {
				ItemClickEventArgs args = new ItemClickEventArgs(this.mouseDownNode, this.mouseDownButton);
				this.ItemClick(this, args);
				this.mouseDownNode = null;
			}
		}
		
		// -------------------------------------------
		// mixibrowse.TreeViewEx.TreeViewEx_ItemDrag()
		// ドラッグしているときはクリックイベントが
		// 発生しないようにする
		// -------------------------------------------
		private void TreeViewEx_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
			// The flag stays false until the next MouseDown, so the release that ends a drag opens
			// nothing.
			this.clickItem = false;
		}
	}
	
	//======================================================================
	// mixibrowse.UpdateForm
	// アップデート用フォーム
	//======================================================================
	public class UpdateForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.TextBox textBox;
		private System.ComponentModel.Container components = null;
		
		/// <summary>
		/// The object tree whose factory folders are refreshed by Tour.
		/// </summary>
		private MixiObjectRoot root;
		/// <summary>
		/// Set to null by ThreadProc when it ends and by buttonCancel_Click, so the other readers
		/// check for null.
		/// </summary>
		private System.Threading.Thread updateThread;

		//-----------------------------------------------------
		//	[constructor]
		//-----------------------------------------------------
		public UpdateForm(MixiObjectRoot root) {
			this.InitializeComponent();
			this.root = root;
			
			// The download runs on its own thread, started once the dialog is shown and its window
			// is there to Invoke on (Shown), so the dialog can accept Cancel while pages are fetched.
			this.updateThread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadProc));
			this.Shown += new System.EventHandler(this.form_Shown);
		}

		private void form_Shown(object sender, System.EventArgs e) {
			this.updateThread.Start();
		}

		//-----------------------------------------------------
		//	Dispose
		//-----------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// A tour still running when the dialog goes (closed from the title bar) stops,
				// as with 中断, and touches the dialog no more. The thread clears the field as it
				// ends, so it is read once.
				System.Threading.Thread thread = this.updateThread;
				if (thread != null) {
					thread.Abort();
				}
			}
			base.Dispose( disposing );
		}

		//-----------------------------------------------------
		//	ThreadProc
		//-----------------------------------------------------
		protected void ThreadProc() {
			// Folders pass log lines to LogUpdate on the worker thread, and LogUpdate moves them
			// to the UI thread.
			LogUpdateHandler handler = new LogUpdateHandler(this.LogUpdate);
			try {
				// On success the form closes itself. On failure the error text stays in the box
				// and the button turns into a close button. The controls are changed on the UI
				// thread only (Invoke).
				Tour(root, handler);
				// Invoke blocks the worker until Close has run on the UI thread.
				this.Invoke(new MethodInvoker(this.Close));
			} catch (System.Threading.ThreadAbortException) {
				// 中断: the dialog is closing, so its controls are left alone.
			} catch (System.Exception e) {
				// Called on the worker, so LogUpdate marshals the text to the UI thread.
				this.LogUpdate("\r\n■■■ エラーが発生しました ■■■\r\n"
					+ e.Message
					+ "\r\n\r\n■■■ 詳細情報 ■■■\r\n"
					+ e.ToString());
				// Once the thread has ended, the button no longer aborts anything and only closes
				// the dialog.
				this.Invoke(new MethodInvoker(delegate { this.buttonCancel.Text = "閉じる"; }));
			} finally {
				this.updateThread = null;
			}
		}
		
		//-----------------------------------------------------
		//	LogUpdate
		//-----------------------------------------------------
		public void LogUpdate(string line) {
			// Calls itself again on the UI thread; Invoke is synchronous, so the worker waits
			// until the line is shown.
			if (this.InvokeRequired) {
				this.Invoke(new LogUpdateHandler(this.LogUpdate), new object[] { line });
				return;
			}
			// The whole text is reassigned for each line, and each line ends in CRLF.
			this.textBox.Text += line + "\r\n";
			// Moving the caret to the end and scrolling to it keeps the newest line in view.
			this.textBox.Select(this.textBox.Text.Length, 0);
			this.textBox.ScrollToCaret();
		}
		
		//-----------------------------------------------------
		//	デザイナが生成したコード
		//-----------------------------------------------------
		private void InitializeComponent() {
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(8, 200);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "中断";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// textBox
			// 
			this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox.Location = new System.Drawing.Point(8, 8);
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.ReadOnly = true;
			this.textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.textBox.Size = new System.Drawing.Size(392, 184);
			this.textBox.TabIndex = 1;
			this.textBox.Text = "";
			this.textBox.WordWrap = false;
			// 
			// UpdateForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(408, 229);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.textBox,
																		  this.buttonCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UpdateForm";
			this.Text = "ページを取得しています";
			this.ResumeLayout(false);

		}

		//-----------------------------------------------------
		//	buttonCancel_Click
		//-----------------------------------------------------
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Aborts a running tour, which ThreadProc catches as ThreadAbortException and ignores.
			// Esc reaches this handler too, because this button is the form's CancelButton.
			if (updateThread != null) {
				updateThread.Abort();
				updateThread = null;
			}
			
			this.Close();
		}
		
		//-----------------------------------------------------
		//	Tour
		//-----------------------------------------------------
		public static void Tour(MixiObjectRoot root, LogUpdateHandler handler) {
			// Goes exactly two levels down: each tab under the root, then each direct child of a
			// tab. Only children that are MixiObjectFactoryFolder instances are updated; folders
			// nested deeper are not.
			foreach (MixiObject tab in root.Children) {
				foreach (MixiObject child in tab.Children) {
					if (child is MixiObjectFactoryFolder) {
						MixiObjectFactoryFolder folder = (MixiObjectFactoryFolder)child;
						
						try {
							if (handler != null) {
								// A null handler is allowed; the folders then update without
								// logging.
								folder.LogUpdate += handler;
							}
							// An exception from Update ends the whole tour, so the folders after
							// it are not updated.
							folder.Update();
						} finally {
							if (handler != null) {
								// The handler is detached even when Update throws, so no folder
								// keeps a reference to the form.
								folder.LogUpdate -= handler;
							}
						}
					}
				}
			}
		}
	}
}
