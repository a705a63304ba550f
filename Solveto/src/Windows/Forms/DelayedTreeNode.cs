/*
 * Tree nodes that load their children on demand. Construction and RefreshChildNodes leave a single
 * private placeholder child when MayHaveChildren is true, so the tree shows an expander.
 * EnsureChildNodes swaps the placeholder for what FillChildNodes adds. FindNode walks a path of
 * node texts and loads each matched DelayedTreeNode before descending.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Collections;

namespace Solveto.Windows.Forms {
    public abstract class DelayedTreeNode : TreeNode {

        public DelayedTreeNode(string name) : this(name, true) {}

        /// <summary>
        /// MayHaveChildren is virtual and is called here, before the body of any derived
        /// constructor runs, so overrides can't rely on fields that body sets; passing false defers
        /// the call.
        /// </summary>
        protected DelayedTreeNode(string name, bool fRefreshChildNodes) : base(name) {
            if (fRefreshChildNodes) { RefreshChildNodes(); }
        }

        /// <summary>Reflect object state to Node's Image properties.</summary>
        public virtual void RefreshImage() {}

        public void Add(DelayedTreeNode node) {
            this.Nodes.Add(node);
            node.RefreshImage();
        }

        public void RefreshChildNodes() {
            Collapse();
            TreeNodeCollection nodes = this.Nodes;
            nodes.Clear();
            if (MayHaveChildren) { nodes.Add(new DelayedDummyNode()); }
        }

        public void EnsureChildNodes() {
            // Only a node whose sole child is the placeholder is filled, so a node that was filled
            // with no children isn't filled again until RefreshChildNodes.
            if (IsDummyChild) {
                Nodes.Clear();
                FillChildNodes();
            }
        }

        private bool IsDummyChild {
            get {
                TreeNodeCollection nodes = this.Nodes;
                if (nodes.Count != 1) { return false; }
                DelayedDummyNode node = nodes[0] as DelayedDummyNode;
                if (node == null) { return false; }
                return true;
            }
        }

        protected virtual bool MayHaveChildren { get { return true; } }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string[] FullPathList {
            get { return GetFullPathList(this); }
        }

        /// <summary>
        /// Ancestors come first: root "C:", child "Windows" and node "System" give ["C:",
        /// "Windows", "System"].
        /// </summary>
        public static string[] GetFullPathList(TreeNode node) {
            ArrayList pathL = new ArrayList();
            for (; node != null; node = node.Parent) {
                pathL.Add(node.Text);
            }
            pathL.Reverse();
            return (string[])pathL.ToArray(typeof(string));
        }

        public TreeNode FindNode(string path) {
            return FindNode(this.Nodes, path);
        }
        public TreeNode FindNode(string[] path) {
            return FindNode(this.Nodes, path);
        }

        public static TreeNode FindNode(TreeNodeCollection nodes, string path) {
            // Both separators split, so "a\b/c" becomes ["a", "b", "c"]; the path is relative to
            // the given nodes, whereas FullPathList starts at the root.
            string[] pathList = path.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return FindNode(nodes, pathList);
        }
        public static TreeNode FindNode(TreeNodeCollection nodes, string[] path) {
            TreeNode found = null;

            foreach (string entry in path) {
                found = null;
                foreach (TreeNode node in nodes) {
                    // Text must match exactly and the first match wins; an empty segment, as from
                    // a trailing separator, matches only a node whose Text is empty.
                    if (node.Text != entry) { continue; }
                    found = node;
                    DelayedTreeNode valueNode = found as DelayedTreeNode;
                    if (valueNode != null) { valueNode.EnsureChildNodes(); }
                    nodes = found.Nodes;
                    break;
                }
                // Returns null at the first segment with no match, and also when the path array is
                // empty.
                if (found == null) { return null; }
            }
            return found;
        }
		
        private class DelayedDummyNode : TreeNode {
            public DelayedDummyNode() {}
        }

        protected abstract void FillChildNodes();
    }
}
