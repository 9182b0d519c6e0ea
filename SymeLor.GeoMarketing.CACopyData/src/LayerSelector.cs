namespace SymeLor.GeoMarketing.CACopyData
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Lets the user choose which layers (templates) and background maps are copied. 
    /// Lists the folders and files of the source paths that are not yet in the target paths, all checked.
    /// </summary>
    public partial class LayerSelector : Form
    {
        /// <summary>
        /// </summary>
        /// <param name="datapath">source path of the layers, null if no layers are copied</param>
        /// <param name="layerpath">target path of the layers</param>
        /// <param name="backgrounddatapath">source path of the background maps, null if none are copied</param>
        /// <param name="backgroundpath">target path of the background maps</param>
        public LayerSelector(string datapath, string layerpath, string backgrounddatapath, string backgroundpath)
        {
            InitializeComponent();

            if (datapath != null && Directory.Exists(datapath))
                AddNodes(tvLayers.Nodes, new DirectoryInfo(datapath), datapath, layerpath, "Karten");
            if (backgrounddatapath != null && Directory.Exists(backgrounddatapath))
                AddNodes(tvBackgroundMaps.Nodes, new DirectoryInfo(backgrounddatapath), backgrounddatapath, backgroundpath, "Hintergrundkarten");
            tvLayers.ExpandAll();
            tvBackgroundMaps.ExpandAll();
        }

        /// <summary>
        /// full names of the selected layer folders and files
        /// </summary>
        public List<string> SelectedLayers
        {
            get { return GetSelected(tvLayers.Nodes, new List<string>()); }
        }

        /// <summary>
        /// full names of the selected background map folders and files
        /// </summary>
        public List<string> SelectedBackgroundMaps
        {
            get { return GetSelected(tvBackgroundMaps.Nodes, new List<string>()); }
        }

        /// <summary>
        /// adds a node for the folder and its content that is not in the target yet; 
        /// the tag holds the full name of what is to be copied or created, null if the target exists
        /// </summary>
        /// <returns>false if nothing in the folder is to be copied</returns>
        private bool AddNodes(TreeNodeCollection nodes, DirectoryInfo di, string datapath, string targetpath, string text)
        {
            string currentpath = di.FullName;
            if (!currentpath.EndsWith("\\"))
                currentpath += "\\";
            if (!datapath.EndsWith("\\"))
                datapath += "\\";
            string target = targetpath + currentpath.Substring(datapath.Length, currentpath.Length - datapath.Length);

            TreeNode node = new TreeNode(text);
            node.Checked = true;
            if (!Directory.Exists(target))
                node.Tag = di.FullName;

            foreach (DirectoryInfo d in di.GetDirectories())
                AddNodes(node.Nodes, d, datapath, targetpath, d.Name);

            foreach (FileInfo fi in di.GetFiles())
            {
                if (File.Exists(target + fi.Name))
                    continue;
                TreeNode fileNode = new TreeNode(fi.Name);
                fileNode.Checked = true;
                fileNode.Tag = fi.FullName;
                node.Nodes.Add(fileNode);
            }

            if (node.Tag == null && node.Nodes.Count == 0)
                return false;
            nodes.Add(node);
            return true;
        }

        private List<string> GetSelected(TreeNodeCollection nodes, List<string> selected)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag != null)
                    selected.Add((string)node.Tag);
                GetSelected(node.Nodes, selected);
            }
            return selected;
        }

        /// <summary>
        /// checking a node checks its folders (they must be created), unchecking a folder unchecks its content
        /// </summary>
        private void tv_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Unknown)
                return;
            if (e.Node.Checked)
            {
                for (TreeNode parent = e.Node.Parent; parent != null; parent = parent.Parent)
                    parent.Checked = true;
            }
            SetChecked(e.Node.Nodes, e.Node.Checked);
        }

        private void SetChecked(TreeNodeCollection nodes, bool check)
        {
            foreach (TreeNode node in nodes)
            {
                node.Checked = check;
                SetChecked(node.Nodes, check);
            }
        }
    }
}
