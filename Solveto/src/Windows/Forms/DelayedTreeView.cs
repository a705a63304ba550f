/*
 * Shows a tree whose branches load only when needed: before a node expands, its children are
 * loaded through DelayedTreeNode, and EnsureAllChildNodes loads every branch at once. RefreshTree
 * reloads the root nodes' images and children, then reselects the node that was selected before by
 * its path. Selection is read and set as a path array, which FindNode turns back into a node.
 * Optionally, clicking a node also expands it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
	public class DelayedTreeView : System.Windows.Forms.TreeView
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Backing field for ExpandOnSelect; false keeps plain TreeView click behavior.
        /// </summary>
        private bool _autoExpand = false;
		public DelayedTreeView()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			//
			// DelayedTreeView
			//
			this.FullRowSelect = true;
			this.HideSelection = false;
			this.ImageIndex = -1;
			this.SelectedImageIndex = -1;
		}

        [DefaultValue(false)]
        public bool ExpandOnSelect
        {
            get
            {
                return _autoExpand;
            }
            set
            {
                _autoExpand = value;
            }
        }

        [Browsable(false), DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public string[] SelectedFullPath
		{
			get
			{
				return DelayedTreeNode.GetFullPathList(SelectedNode);
			}
			set
			{
				// An unknown path or the node already selected changes nothing, so no extra
				// AfterSelect is raised.
				TreeNode node = this.FindNode(value);

				if(node == null || node == SelectedNode)
					return;
                this.SelectedNode = node;
			}
		}

		public void RefreshTree(object source, System.EventArgs e)
		{
			RefreshTree();
		}
		public void RefreshTree()
		{
			// Skipped in the designer, where there are no data to load.
			if(this.Site != null && this.Site.DesignMode)
				return;

			// EndUpdate sits in finally so painting resumes even if a node's refresh throws.
			this.BeginUpdate();

			try
			{
				// Images are cleared before the nodes refresh theirs, so the list is rebuilt from
				// the current nodes.
				if(this.ImageList != null)
					this.ImageList.Images.Clear();

				// Kept as a path, not a node reference, because the old node may not exist after
				// reloading; it is looked up again further down.
				string[] selection = SelectedFullPath;

				foreach(TreeNode node in Nodes)
				{
					DelayedTreeNode dtn = node as DelayedTreeNode;

					if(dtn != null)
					{
						dtn.RefreshImage();
						dtn.RefreshChildNodes();
					}
				}

				if(selection != null)
				{
					// Expanding after reselecting loads and shows the restored node's children.
					this.SelectedFullPath = selection;

					TreeNode tn = this.SelectedNode;
					if(tn != null)
						tn.Expand();
				}
			}
			finally
			{
				EndUpdate();
			}
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
		{
			// Children are loaded before the base class raises BeforeExpand, so handlers see the
			// loaded branch.
			EnsureChildNodes(e.Node);
			base.OnBeforeExpand(e);
		}
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            // Only mouse selections expand; keyboard and code selections, such as the
            // SelectedFullPath setter, do not.
            if (ExpandOnSelect && e.Action == TreeViewAction.ByMouse)
            {
                TreeNode node = e.Node;
                if (node != null)
                {
                    node.Expand();
                }
            }
            base.OnAfterSelect(e);
        }

        public void EnsureAllChildNodes()
        {
            this.BeginUpdate();
            try
            {
                EnsureChildNodes(this.Nodes);
            }
            finally
            {
                this.EndUpdate();
            }
        }
        static void EnsureChildNodes(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // Each node is loaded before its Nodes collection is walked, so the recursion
                // descends into children that were just loaded and covers the whole tree.
                EnsureChildNodes(node);
                EnsureChildNodes(node.Nodes);
            }
        }

        private static void EnsureChildNodes(TreeNode node)
        {
            // Make sure child nodes have actually been loaded.
            DelayedTreeNode dtn = node as DelayedTreeNode;

            if(dtn != null)
            {
                try
                {
                    dtn.EnsureChildNodes();
                }
                catch(Exception)
                {
                }
            }
        }

		public TreeNode FindNode(string path)
		{
			return DelayedTreeNode.FindNode(base.Nodes, path);
		}

		public TreeNode FindNode(string[] path)
		{
			return DelayedTreeNode.FindNode(base.Nodes, path);
		}
	}
}
