// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Win32;
using WtcpCommunicationLib;
using WtcpWpfLibrary;

namespace WatchView.Controls
{
    /// <summary>
    /// One watch window: the variables of the VariableModel that is its DataContext, in a grid
    /// that takes variables dragged from the variable tree.
    /// </summary>
    public partial class WatchViewControl : UserControl
    {
        /// <summary>
        /// The drag and drop format of a dragged variable, holding a VariableInfo.
        /// </summary>
        internal const string DRAG_FORMAT = "Variable";

        private const string REGISTRY_KEY = "Software\\WatchView";
        private const string DEFAULT_VIEW_MODE = "DefaultIntegerViewMode";

        /// <summary>
        /// Creates the control; its model comes as the DataContext.
        /// </summary>
        public WatchViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The shown model's variables, or null when there is no model.
        /// </summary>
        public ObservableCollection<VariableViewWrapper> Variables => Model?.Variables;

        /// <summary>
        /// The selected rows, in the order they were selected.
        /// </summary>
        public List<VariableViewWrapper> SelectedVariables => m_grid.SelectedItems.OfType<VariableViewWrapper>().ToList();

        internal VariableModel Model => DataContext as VariableModel;

        /// <summary>
        /// The view mode that new integer variables get; NOT_SET when none is stored.
        /// </summary>
        public static VariableContainer.ViewModes GetDefaultIntegerViewMode()
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(REGISTRY_KEY))
            {
                return Enum.TryParse(reg?.GetValue(DEFAULT_VIEW_MODE) as string, out VariableContainer.ViewModes mode)
                    ? mode : VariableContainer.ViewModes.NOT_SET;
            }
        }

        /// <summary>
        /// Stores the view mode that new integer variables get.
        /// </summary>
        public static void SetDefaultIntegerViewMode(VariableContainer.ViewModes mode)
        {
            using (RegistryKey reg = Registry.CurrentUser.CreateSubKey(REGISTRY_KEY))
            {
                reg.SetValue(DEFAULT_VIEW_MODE, mode.ToString());
            }
        }

        /// <summary>
        /// Adds the variable at index (-1: at the end). False when the window is locked or the
        /// variable is a bit field; true when it is added or already there.
        /// </summary>
        public Task<bool> DoDrop(VariableInfo info, int index)
        {
            return Task.FromResult(AddVariable(info, index));
        }

        private bool AddVariable(VariableInfo info, int index)
        {
            VariableModel model = Model;
            if (info == null || model == null || !model.CanAddRemove)
                return false;
            if (info.BitSize != 0)
            {
                MessageBox.Show("Bit fields cannot be added to the variable list.", "Error: Add variable failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            string name = VariableViewWrapper.GetName(info);
            if (model.Variables.Any(v => v.Name == name))
                return true;
            VariableViewWrapper variable = model.AddVariable(info, index);
            VariableContainer.ViewModes mode = GetDefaultIntegerViewMode();
            if (info.Type != VariableType.Float && mode != VariableContainer.ViewModes.NOT_SET)
                variable.ViewMode = mode;
            return true;
        }

        /// <summary>
        /// The nearest element of type T at or above d, or null.
        /// </summary>
        internal static T FindAncestor<T>(DependencyObject d) where T : DependencyObject
        {
            while (d != null && !(d is T))
                d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            return d as T;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            bool ok = e.Data.GetDataPresent(DRAG_FORMAT) && Model?.CanAddRemove == true;
            e.Effects = ok ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private async void OnDrop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (!(e.Data.GetData(DRAG_FORMAT) is VariableInfo info))
                return;
            DataGridRow row = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            int index = row == null ? -1 : m_grid.ItemContainerGenerator.IndexFromContainer(row);
            // Lets the drag end before a message box can show.
            await Task.Yield();
            await DoDrop(info, index);
        }
    }

    /// <summary>
    /// Turns a System.Drawing.Color into a brush; an empty or transparent color gives black.
    /// </summary>
    public class ColorToBrushConverter : IValueConverter
    {
        /// <summary>
        /// The brush of the color.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is System.Drawing.Color c) || c.A == 0)
                return Brushes.Black;
            var brush = new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
