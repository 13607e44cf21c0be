/*
 * A TreeView whose nodes each carry a FolderInfo in Tag, and that FolderInfo supplies the caption,
 * the images and which actions are allowed. Assigning XPodDb builds a FolderInfo.Factory and calls
 * RebuildTree. Child nodes are loaded only when a node expands, with a placeholder child until
 * then. Rename, delete, insert, paste and drop call FolderInfo operations and then update the
 * matching nodes; paste and drop also save the database and raise PlayListContentChanged. During a
 * drag the selection follows the drop target with AfterSelect notifications muted, and the earlier
 * selection is put back when the drag ends.
 */
using System;
using System.Windows.Forms;

using Britero.Lib;

using XPod.Core;
using XPod.GUI.Ini;

namespace XPod.GUI.Lib
{
	/// <summary>
	/// PlayListView の概要の説明です。
	/// </summary>
	public class PlayListView: TreeView
	{
		private XPodDb m_XPodDb = null;
		/// <summary>
		/// Built from m_XPodDb in the XPodDb setter, and null whenever the database is null.
		/// </summary>
		private FolderInfo.Factory m_FolderInfoFactory = null;
		private System.Windows.Forms.TreeNode m_RootNode = null;
		/// <summary>
		/// Set by MakeNode whenever it builds a node for a FolderInfo.Browse, so the most recently
		/// built such node wins; m_PlayListsNode works the same way for FolderInfo.PlayListFolders.
		/// </summary>
		private System.Windows.Forms.TreeNode m_BrowseNode = null;
		private System.Windows.Forms.TreeNode m_PlayListsNode = null;

		/// <summary>
		/// Fires after 1 ms so a drop is handled after the DragDrop handler has returned.
		/// </summary>
		private System.Windows.Forms.Timer TimerDrop;
		private System.ComponentModel.IContainer components;

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.TimerDrop = new System.Windows.Forms.Timer(this.components);
			// 
			// TimerDrop
			// 
			this.TimerDrop.Interval = 1;
			this.TimerDrop.Tick += new System.EventHandler(this.TimerDrop_Tick);
			// 
			// PlayListView
			// 
			this.AllowDrop = true;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PlayListView_MouseDown);
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.PlayListView_DragOver);
			this.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.PlayListView_AfterSelect);
			this.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.PlayListView_BeforeExpand);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.PlayListView_DragEnter);
			this.DragLeave += new System.EventHandler(this.PlayListView_DragLeave);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.PlayListView_DragDrop);

		}

		private void MyInit(){
		}

		public event SelectedPlayListChangedEventHandler SelectedPlayListChanged;
		public event PlayListContentChangedEventHandler PlayListContentChanged;

		protected virtual void OnSelectedPlayListChanged(SimplePlayListEventArgs e){
			if (SelectedPlayListChanged != null){
				SelectedPlayListChanged(this, e);
			}
		}

		protected virtual void OnPlayListContentChanged(SimplePlayListEventArgs e){
			if (PlayListContentChanged != null){
				PlayListContentChanged(this, e);
			}
		}

		public event MessageEventHandler StatusMessage;


		protected virtual void OnStatusMessage(string message) {
			if (StatusMessage != null) {
				MessageEventArgs e = new MessageEventArgs(message);
				StatusMessage(this, e);
			}
		}

		/// <summary>
		/// Every assignment rebuilds, even with the same database; RebuildTree then keeps the
		/// existing nodes and only restores the selection.
		/// </summary>
		public XPodDb XPodDb{
			get {return m_XPodDb;}
			set {
				m_XPodDb = value;
				if (value == null){
					m_FolderInfoFactory = null;
				}else{
					m_FolderInfoFactory = new FolderInfo.Factory(m_XPodDb);
				}
				
				RebuildTree();
			}
		}

		private FolderInfo.Factory FolderInfoFactory{get{return m_FolderInfoFactory;}}

		public System.Windows.Forms.TreeNode RootNode{get{return m_RootNode;}}
		public System.Windows.Forms.TreeNode BrowseNode{get{return m_BrowseNode;}}
		public System.Windows.Forms.TreeNode PlayListsNode{get{return m_PlayListsNode;}}

		public FolderInfo RootFolderInfo{
			get{
				if (m_RootNode == null){
					return null;
				}else{
					return GetFolderInfo(RootNode);
				}
			}
		}

		public PlayListView()
		{
			InitializeComponent();
			MyInit();
		}

		/// <summary>
		/// Recursion through the placeholder ends only if the Dummy folder reports no subfolders.
		/// </summary>
		private System.Windows.Forms.TreeNode MakeNode(FolderInfo fi){
			
			if (fi == null){
				throw EF.ArgumentNullException("fi");
			}

			System.Windows.Forms.TreeNode a = new System.Windows.Forms.TreeNode();
			a.Tag = fi;

			if (fi.HasSubFolder){
				// The single placeholder child makes the expand glyph appear, and
				// PlayListView_BeforeExpand replaces it with the real children.
				a.Nodes.Add(MakeNode(fi.FolderFactory.Dummy));
			}

			if (fi is FolderInfo.PlayListFolders){
				m_PlayListsNode = a;
			}else if (fi is FolderInfo.Browse){
				m_BrowseNode = a;
			}


			// Must run after Tag is set, because RefreshNode reads the FolderInfo from it.
			RefreshNode(a);
			return a;
		}

		public FolderInfo GetSelectedFolderInfo(){
			if (SelectedNode == null){
				return null;
			}else{
				return GetFolderInfo(SelectedNode);
			}
		}

		/// <summary>
		/// Also returns null for a node whose Tag is not a FolderInfo.
		/// </summary>
		public FolderInfo GetFolderInfo(TreeNode node){
			if (node == null){
				return null;
			}
			
			FolderInfo fi = node.Tag as FolderInfo;
			return fi;
		}

		public void RefreshNode(System.Windows.Forms.TreeNode node){
			if (node == null){
				throw EF.ArgumentNullException("node");
			}

			// The result is used without a check, so the node must carry a FolderInfo.
			FolderInfo fi = GetFolderInfo(node);
			node.Text = fi.Caption;
			node.ImageIndex = fi.ImageIndex;
			node.SelectedImageIndex = fi.SelectedImageIndex;
		}

		public void RefreshAllNodes(){
			RefreshAllNodes(this.Nodes);
		}
		
		/// <summary>
		/// Depth first, and it also visits placeholder children that are still unexpanded.
		/// </summary>
		public void RefreshAllNodes(TreeNodeCollection nodes){
			foreach(System.Windows.Forms.TreeNode node in nodes){
				RefreshNode(node);
				RefreshAllNodes(node.Nodes);
			}
		}

		public bool Renameable{
			get{
				FolderInfo fi = GetSelectedFolderInfo();
				return (fi != null && fi.Renameable);
			}
		}

		public bool Deletable{
			get{
				FolderInfo fi = GetSelectedFolderInfo();
				return (fi != null && fi.Deletable);
			}
		}

		public bool Addable{
			get{
				FolderInfo fi = GetSelectedFolderInfo();
				return (fi != null && fi.Addable);
			}
		}

		public bool Pasteable{
			get{
				FolderInfo fi = GetSelectedFolderInfo();
				// Reads the clipboard on every call.
				return (fi != null && fi.Acceptable(MyClipboard.GetDataObjectEx()));
			}
		}

		public bool FileAcceptable{
			get{
				FolderInfo fi = GetSelectedFolderInfo();
				return (fi != null && fi.FileAcceptable);
			}
		}

		public void RenameItem(TreeNode node){
			if (node == null){return;}

			FolderInfo fi = GetFolderInfo(node);
			if (!fi.Renameable){return;}

			// A null result means the dialog was cancelled.
			string newName = InputBox.Show(null, "プレイリストの名前の変更", fi.Name);

			if (newName == null){ return; }
			newName = newName.Trim();
			// The name is trimmed before comparing, so "Mix " against "Mix" is seen as unchanged
			// under this comparer and nothing is renamed.
			if (PlayList.NameComparer.Compare(fi.Name, newName) == 0){ return; }

			try{
				// Rename returns the node's new position among its siblings; the node is removed
				// and reinserted there to keep the tree in the same order as the data.
				int index = fi.Rename(newName);

				this.RefreshNode(node);
				TreeNode parentNode = node.Parent;
				parentNode.Nodes.Remove(node);
				parentNode.Nodes.Insert(index, node);

				// Selection is set again because removing the node can move it elsewhere.
				this.SelectedNode = node;

				node.EnsureVisible();
			}catch (Exception ex){
				Common.Error(ex);
			}
		}

		public void DeleteItem(TreeNode node){
			if (node == null){return;}

			FolderInfo fi = GetFolderInfo(node);
			if (!fi.Deletable){return;}

			try{
				if (Common.Confirm(string.Format(
					"プレイリスト '{0}' を削除します。よろしいですか？", fi.Name))){

					// The data is deleted before the node is removed, so if Delete throws the node
					// stays.
					fi.Delete();
					node.Parent.Nodes.Remove(node);
				}
			}catch (Exception ex){
				Common.Error(ex);
			}
		}

		public void InsertItem(TreeNode node){
			if (node == null){return;}

			FolderInfo fi = GetFolderInfo(node);
			if (!fi.Addable){return;}

			try{
				string name = InputBox.Show(null, "プレイリストの追加", "");
				// Only a cancelled dialog stops here; an empty name after trimming still goes to
				// fi.Add.
				if (name == null){ return; }
				name = name.Trim();

				FolderInfo addedFolder;
				// fi.Add reports the index at which the new node is inserted under the parent.
				int index = fi.Add(name, out addedFolder);
				System.Windows.Forms.TreeNode newNode = MakeNode(addedFolder);

				node.Nodes.Insert(index, newNode);
				newNode.EnsureVisible();

				this.SelectedNode = newNode;
			}catch (Exception ex){
				Common.Error(ex);
			}
		}

		public void Paste(TreeNode node){
			if (node == null){return;}

			DataObjectEx data = MyClipboard.GetDataObjectEx();

			if (data == null){return;}

			FolderInfo fi = GetFolderInfo(node);
			if (!fi.Acceptable(data)){return;}

			try{
				FormProcessing.Start(this.FindForm().FindForm(), fi.GetAccepter(data));
			}catch (Exception ex){
				Common.Error(ex);
			}finally{
				// Saving, refreshing and the event run even when the paste fails partway.
				if (!XPodDb.Saved){ XPodDb.Write(); }

				RefreshNode(node);
				OnPlayListContentChanged(new SimplePlayListEventArgs(fi));
			}
		}

		//--------------------------------------------
		public void RebuildTree(){
			// A tab is used as the separator so FullPath can be split back into captions; a
			// caption that contains a tab would split into two steps and not be found.
			this.PathSeparator = "\t";
			// Captured before any clearing, so the selection can be found again by its captions.
			string selectedPath = null;

			if (this.SelectedNode != null){
				selectedPath = this.SelectedNode.FullPath;
			}

			if (m_XPodDb == null){
				m_RootNode = null;
				m_PlayListsNode = null;
				m_BrowseNode = null;
				// Cleared first: Mono keeps a removed nested node as SelectedNode.
				this.SelectedNode = null;
				this.Nodes.Clear();
				return;
			}

			// Paired with EndUpdate in finally so painting resumes even if building throws.
			this.BeginUpdate();
			try{
				// Nodes are only built when the tree is empty or shows another database, so setting
				// the same database again keeps the tree and only restores the selection.
				if (this.Nodes.Count > 0 && ((FolderInfo)this.Nodes[0].Tag).FolderFactory.XPodDb != m_XPodDb){
					this.SelectedNode = null;
					this.Nodes.Clear();
				}
				if (this.Nodes.Count == 0){
					// Expanding the root and each of its children triggers BeforeExpand, which
					// loads two levels at once.
					m_RootNode = MakeNode(FolderInfoFactory.Root);
					this.Nodes.Add(m_RootNode);
					m_RootNode.Expand();

					foreach(TreeNode rootChildNodes in m_RootNode.Nodes){
						rootChildNodes.Expand();
					}
				}
			}finally{
				this.EndUpdate();
			}

			if (selectedPath != null){
				TreeNode savedSelectedNode = null;
				TreeNodeCollection nodes = this.Nodes;

				// Walks the saved path one caption at a time. For "A\tB\tC", it finds A among the
				// top nodes, expands it, then looks for B among A's children. If C is missing, B
				// stays selected. When two siblings share a caption, the first one is chosen.
				foreach (string name in selectedPath.Split('\t')){
					bool found = false;
					foreach(TreeNode node in nodes){
						if (node.Text == name){
							// Expanding loads the real children before the next caption is
							// searched.
							node.Expand();
							nodes = node.Nodes;
							found = true;
							savedSelectedNode = node;
							break;
						}
					}

					if (!found){ break; }
				}
				

				if (savedSelectedNode != null){
					this.SelectedNode = savedSelectedNode;
					return;
				}
			}

			// 保存してあったノードが見つからなければプレイリストのノードへ
			if (PlayListsNode != null){
				this.SelectedNode = PlayListsNode;
				return;
			}

			// プレイリストのノードも見つからなければrootへ
			if (Nodes.Count > 0){
				this.SelectedNode = this.Nodes[0];
			}
		}

		public void SaveLayout(IIniSection section){
		}

		public void RestoreLayout(IIniSection section){
		}

		private void PlayListView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A right click selects the node under the cursor, or clears the selection when there
			// is none, so later actions apply to that node.
			if ((e.Button & MouseButtons.Right) != 0){
				this.SelectedNode = GetNodeAt(e.X, e.Y);
			}
		}

		private void PlayListView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Selections made while a drag is in progress only highlight the target, so they are
			// not reported.
			if (e.Node != null && !InDropMode){
				FolderInfo fi = this.GetFolderInfo(e.Node);
				if (fi != null){
					SimplePlayListEventArgs args = new SimplePlayListEventArgs(fi);
					OnSelectedPlayListChanged(args);
				}
			}
		}

		private bool m_InDropMode = false;
		private System.Windows.Forms.TreeNode m_SelectedNodeBeforeDrop = null;

		private bool InDropMode{get{return m_InDropMode;}}

		private void StartDropping(){
			m_InDropMode = true;
			// The previous selection is kept so EndDropping can restore it.
			m_SelectedNodeBeforeDrop = this.SelectedNode;
		}

		private void EndDropping(){
			this.SelectedNode = m_SelectedNodeBeforeDrop;
			m_InDropMode = false;
		}
		
		private void PlayListView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			TreeNode node = e.Node;
			FolderInfo fi = this.GetFolderInfo(node);
			// Children are rebuilt on every expand, so the placeholder is removed and changes to
			// subfolders appear; the old child nodes and their expanded state are discarded.
			e.Node.Nodes.Clear();
			if (fi.HasSubFolder) {
				foreach(FolderInfo childFi in fi.GetSubFolders()){
					e.Node.Nodes.Add(MakeNode(childFi));
				}
			}
		}

		private System.Windows.Forms.TreeNode GetNodeToDrop(System.Windows.Forms.DragEventArgs e){
			// Only Copy is offered; if the source does not allow it, nothing is a valid target.
			if ((e.AllowedEffect & DragDropEffects.Copy) == 0){ return null; }

			// Drag coordinates are in screen space.
			System.Drawing.Point loc = this.PointToClient(new System.Drawing.Point(e.X, e.Y));

			TreeNode node = this.GetNodeAt(loc);
			if (node == null){return null;}

			FolderInfo fi = GetFolderInfo(node);
			if (fi.Acceptable(new DataObjectEx(e.Data))){
				e.Effect = DragDropEffects.Copy;
				return node;
			}

			return null;
		}

		private void CheckDrop(System.Windows.Forms.DragEventArgs e){
			// Reset first so the cursor shows no-drop unless GetNodeToDrop sets Copy; a null
			// target also clears the selection.
			e.Effect = DragDropEffects.None;

			SelectedNode = GetNodeToDrop(e);
		}

		private void PlayListView_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			StartDropping();
			CheckDrop(e);
		}

		private void PlayListView_DragLeave(object sender, System.EventArgs e)
		{
			EndDropping();
		}

		private void PlayListView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			System.Drawing.Point loc = this.PointToClient(new System.Drawing.Point(e.X, e.Y));
			
			// c is the distance from the bottom edge. With Height 200, Y=150 gives c=50, below
			// half, so the view scrolls down; Y=30 gives c=170, so it scrolls up; c=100 does
			// neither.
			int c = this.Height - loc.Y;

			if (c < this.Height / 2 && c > 0){
				TreeNode node = this.GetNodeAt(loc.X, loc.Y);
				if (node != null && node.NextVisibleNode != null){
					node.NextVisibleNode.EnsureVisible();
				}
			}

			if (c > this.Height / 2 && c < this.Height){
				TreeNode node = this.GetNodeAt(loc.X, loc.Y);
				if (node != null && node.PrevVisibleNode != null){
					node.PrevVisibleNode.EnsureVisible();
				}
			}

			CheckDrop(e);
		}

		private System.Windows.Forms.DragEventArgs m_DragDropEventArg = null;

		private void PlayListView_DragDrop(object sender, System.Windows.Forms.DragEventArgs e){
			// A second drop that arrives while one is still pending is ignored.
			if (m_DragDropEventArg != null){ return; }

			m_DragDropEventArg = e;
			TimerDrop.Start();
		}

		private void TimerDrop_Tick(object sender, System.EventArgs e)
		{
			// Disabled first so the handler runs only once per drop.
			TimerDrop.Enabled = false;

			if (m_DragDropEventArg == null){ return; }

			System.Windows.Forms.TreeNode node = null;
			FolderInfo fi = null;
			try{
				// The target is worked out again from the stored drop arguments.
				node = GetNodeToDrop(m_DragDropEventArg);
				if (node == null){ return; }

				fi = GetFolderInfo(node);

				AddDataObjects(fi, m_DragDropEventArg.Data);
			}finally{
				// The pre-drag selection is restored and the pending drop cleared, even when no
				// node accepts the data.
				EndDropping();
				m_DragDropEventArg = null;
			}
		}

		//-----------------------------------------
		// AddFile
		public void AddFiles(string[] filenames){
			if (XPodDb == null){
				throw new AppInvalidOperationException("iPod に接続されていないため、曲の追加はできません");
			}

			if (filenames == null)
			{
				throw EF.ArgumentNullException("filenames");
			}

			System.Windows.Forms.DataObject data = new System.Windows.Forms.DataObject();
			// Files are wrapped as a FileDrop data object so they go through the same path as
			// dropped files.
			data.SetData(System.Windows.Forms.DataFormats.FileDrop, filenames);

			// 選択中のプレイリスト（または iPod）へ: a selection that takes no files leaves them to the iPod.
			FolderInfo fi = GetSelectedFolderInfo();
			if (fi == null || !fi.Acceptable(new DataObjectEx(data))){ fi = GetFolderInfo(RootNode); }
			AddDataObjects(fi, data);
		}

		/// <summary>
		/// Null arguments throw to the caller; failures after that are shown through Common.Error.
		/// </summary>
		private void AddDataObjects(FolderInfo fi, System.Windows.Forms.IDataObject dataObject){
			if (fi == null){
				throw EF.ArgumentNullException("fi");
			}

			if (dataObject == null){
				throw EF.ArgumentNullException("dataObject");
			}

			try{

				DataObjectEx data = new DataObjectEx(dataObject);

				if (!fi.Acceptable(data)){
					throw new AppInvalidOperationException("ここに曲の追加はできません");
				}

				FormProcessing.Start(this.FindForm(), fi.GetAccepter(data));
			}catch (Exception ex){
				Common.Error(ex);
			}finally{
				if (!XPodDb.Saved){ XPodDb.Write(); }
				
				// Every node is refreshed because an accepter may change captions beyond the
				// target node.
				RefreshAllNodes();

				if (fi != null){
					SimplePlayListEventArgs args = new SimplePlayListEventArgs(fi);
					OnPlayListContentChanged(args);
				}
			}
		}
	}
}
