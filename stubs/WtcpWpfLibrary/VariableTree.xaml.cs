// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WatchView.Controls;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// The target's variables as a tree grouped by path; a variable can be dragged from it.
    /// </summary>
    public partial class VariableTree : UserControl
    {
        /// <summary>
        /// Identifies the CommHelper property.
        /// </summary>
        public static readonly DependencyProperty CommHelperProperty =
            DependencyProperty.Register(nameof(CommHelper), typeof(CommHelper), typeof(VariableTree));

        private Point m_dragStart;
        private TreeViewItem m_dragItem;

        /// <summary>
        /// Creates an empty tree.
        /// </summary>
        public VariableTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The link to the target that the list is read through.
        /// </summary>
        public CommHelper CommHelper
        {
            get => (CommHelper)GetValue(CommHelperProperty);
            set => SetValue(CommHelperProperty, value);
        }

        /// <summary>
        /// Reads the target's variable list and shows it; the tree stays empty when the read fails.
        /// </summary>
        public async void RefreshVariableList()
        {
            List<VariableInfo> infos = await CommonHelper.GetVariableListAsync(CommHelper?.Comm);
            m_tree.Items.Clear();
            if (infos == null)
                return;
            var folders = new Dictionary<string, TreeViewItem>();
            foreach (VariableInfo info in infos)
            {
                ItemCollection items = m_tree.Items;
                string path = string.Empty;
                foreach (string part in (info.PathName ?? string.Empty).Trim().Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += "." + part;
                    if (!folders.TryGetValue(path, out TreeViewItem folder))
                    {
                        folder = new TreeViewItem { Header = part };
                        folders.Add(path, folder);
                        items.Add(folder);
                    }
                    items = folder.Items;
                }
                items.Add(new TreeViewItem { Header = info.Name, Tag = info, ToolTip = VariableViewWrapper.GetName(info) });
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_dragStart = e.GetPosition(m_tree);
            m_dragItem = WatchViewControl.FindAncestor<TreeViewItem>(e.OriginalSource as DependencyObject);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                m_dragItem = null;
            if (!(m_dragItem?.Tag is VariableInfo info))
                return;
            Vector moved = e.GetPosition(m_tree) - m_dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            TreeViewItem item = m_dragItem;
            m_dragItem = null;
            DragDrop.DoDragDrop(item, new DataObject(WatchViewControl.DRAG_FORMAT, info), DragDropEffects.Copy);
        }
    }
}
