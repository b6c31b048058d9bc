/*
 * Draws the three box images once in the constructor and shows them through StateImageIndex. Mouse
 * clicks on a box and the Space key both toggle Checked. OnAfterCheck pushes the new value down to
 * the children and then walks up, recomputing each ancestor. The updatingParent flag keeps an
 * ancestor's recomputed Checked from being pushed back down again.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ZenriDor
{
    //
    //Tree view with a three state check box (unchecked, checked, mixed) in front of every node.
    //Ticking a node ticks all its children, each child raising AfterCheck; a parent shows the state of its children
    //
    public class StateTreeView : TreeView
    {
        public enum TriStateStyles
        {
            Standard
        }

        /// <summary>
        /// Each constant is both a state and the index of its image in StateImageList.
        /// </summary>
        private const int uncheckedState = 0;
        private const int checkedState   = 1;
        private const int mixedState     = 2;

        /// <summary>
        /// True only while UpdateStateImage writes a parent's Checked from its children. Without
        /// it, that write would reach OnAfterCheck and overwrite every child with the parent's
        /// value.
        /// </summary>
        private bool updatingParent;

        public StateTreeView()
        {
            StateImageList = new ImageList();
            // Images are added in the order 0, 1, 2, so each index matches its state constant.
            for (int state = uncheckedState; state <= mixedState; state++)
            {
                Bitmap boxImage = new Bitmap(16, 16);
                using (Graphics graphics = Graphics.FromImage(boxImage))
                {
                    Rectangle box = new Rectangle(1, 1, 13, 13);
                    if (state == mixedState)
                    {
                        ControlPaint.DrawMixedCheckBox(graphics, box, ButtonState.Flat | ButtonState.Checked);
                    }
                    else
                    {
                        ControlPaint.DrawCheckBox(graphics, box, state == checkedState ? ButtonState.Flat | ButtonState.Checked : ButtonState.Flat);
                    }
                }
                StateImageList.Images.Add(boxImage);
            }
        }

        public TriStateStyles TriStateStyleProperty { get; set; }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            // Once the native control exists, every node's image is refreshed bottom-up, so nodes
            // added earlier show boxes that match their Checked values.
            UpdateStateImages(Nodes);
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            //a parent that follows its children raises no AfterCheck
            if (updatingParent)
            {
                return;
            }
            base.OnAfterCheck(e);
            // Read before the loop because each child's AfterCheck walks up and rewrites this
            // node's Checked from its partly updated children. For example, ticking IF first ticks
            // FW, and IF is briefly written false while USB is still unticked.
            bool nodeChecked = e.Node.Checked;
            foreach (TreeNode child in e.Node.Nodes)
            {
                // Each assignment raises AfterCheck on the child, which repeats this step for the
                // grandchildren.
                child.Checked = nodeChecked;
            }
            // Walks from the changed node up to the root, so every ancestor reflects the change.
            for (TreeNode node = e.Node; node != null; node = node.Parent)
            {
                UpdateStateImage(node);
            }
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            // Only a left click on the box itself toggles; all clicks still reach the base
            // handler.
            if (e.Button == MouseButtons.Left && HitTest(e.Location).Location == TreeViewHitTestLocations.StateImage)
            {
                e.Node.Checked = !e.Node.Checked;
            }
            base.OnNodeMouseClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Space toggles the selected node; with nothing selected it does nothing.
            if (e.KeyCode == Keys.Space && SelectedNode != null)
            {
                SelectedNode.Checked = !SelectedNode.Checked;
            }
            base.OnKeyDown(e);
        }

        private void UpdateStateImages(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // Children come first, so each parent is computed from children that are already
                // settled.
                UpdateStateImages(node.Nodes);
                UpdateStateImage(node);
            }
        }

        private void UpdateStateImage(TreeNode node)
        {
            // A leaf's image follows Checked directly and is never mixed.
            if (node.Nodes.Count == 0)
            {
                node.StateImageIndex = node.Checked ? checkedState : uncheckedState;
                return;
            }
            TreeNode[] children = node.Nodes.Cast<TreeNode>().ToArray();
            bool allChecked = children.All(child => child.Checked);
            updatingParent = true;
            // A parent is Checked only when every child is; a mixed parent reads as unchecked.
            node.Checked = allChecked;
            updatingParent = false;
            if (allChecked)
            {
                node.StateImageIndex = checkedState;
            }
            else if (children.Any(child => child.Checked || child.StateImageIndex == mixedState))
            {
                node.StateImageIndex = mixedState;
            }
            else
            {
                node.StateImageIndex = uncheckedState;
            }
        }
    }
}
