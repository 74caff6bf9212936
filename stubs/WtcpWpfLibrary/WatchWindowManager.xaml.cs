// Small working replacement of the maker's WPF library, written from WatchView's calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WatchView.Controls;
using WtcpCommunicationLib;
using WtcpCommunicationLib.Helpers;

namespace WtcpWpfLibrary
{
    /// <summary>
    /// The watch windows as tabs, and the actions on the selected rows of the current one.
    /// </summary>
    public partial class WatchWindowManager : UserControl
    {
        /// <summary>
        /// Identifies the CommHelper property.
        /// </summary>
        public static readonly DependencyProperty CommHelperProperty =
            DependencyProperty.Register(nameof(CommHelper), typeof(CommHelper), typeof(WatchWindowManager));

        /// <summary>
        /// Identifies the GraphControl property.
        /// </summary>
        public static readonly DependencyProperty GraphControlProperty =
            DependencyProperty.Register(nameof(GraphControl), typeof(IGraphControl), typeof(WatchWindowManager));

        /// <summary>
        /// Creates the tabs, shown from VariableModels.
        /// </summary>
        public WatchWindowManager()
        {
            InitializeComponent();
            m_tabs.ItemsSource = VariableModels;
        }

        /// <summary>
        /// The link to the target that new watch windows read through.
        /// </summary>
        public CommHelper CommHelper
        {
            get => (CommHelper)GetValue(CommHelperProperty);
            set => SetValue(CommHelperProperty, value);
        }

        /// <summary>
        /// The graph that new watch windows draw in.
        /// </summary>
        public IGraphControl GraphControl
        {
            get => (IGraphControl)GetValue(GraphControlProperty);
            set => SetValue(GraphControlProperty, value);
        }

        /// <summary>
        /// The watch windows, one tab each.
        /// </summary>
        public ObservableCollection<VariableModel> VariableModels { get; } = new ObservableCollection<VariableModel>();

        /// <summary>
        /// The tab control; its SelectedContent is the current VariableModel.
        /// </summary>
        public TabControl WindowHandler => m_tabs;

        /// <summary>
        /// Adds an empty watch window, and selects it when no window is selected.
        /// </summary>
        public void AddWatchWindow(string name)
        {
            var model = new VariableModel(name, CommHelper, GraphControl);
            VariableModels.Add(model);
            if (m_tabs.SelectedItem == null)
                m_tabs.SelectedItem = model;
        }

        /// <summary>
        /// The control that shows the selected window, or null.
        /// </summary>
        public WatchViewControl GetCurrentWatchViewCtrl()
        {
            object model = m_tabs.SelectedItem;
            if (model == null)
                return null;
            WatchViewControl control = FindControl(m_tabs, model);
            if (control == null)
            {
                // A newly added or selected tab gets its content at the next layout pass.
                m_tabs.ApplyTemplate();
                m_tabs.UpdateLayout();
                control = FindControl(m_tabs, model);
            }
            return control;
        }

        /// <summary>
        /// Removes the selected rows of the current window.
        /// </summary>
        public void RemoveSelectedVariables()
        {
            WatchViewControl control = GetCurrentWatchViewCtrl();
            if (control?.Model == null || !control.Model.CanAddRemove)
                return;
            foreach (VariableViewWrapper variable in control.SelectedVariables)
                control.Model.Variables.Remove(variable);
        }

        /// <summary>
        /// Removes all rows of the current window, one at a time so their graph series go too.
        /// </summary>
        public void RemoveAllVariables()
        {
            if (!(m_tabs.SelectedItem is VariableModel model) || !model.CanAddRemove)
                return;
            while (model.Variables.Count > 0)
                model.Variables.RemoveAt(model.Variables.Count - 1);
        }

        /// <summary>
        /// True when the current window has selected rows.
        /// </summary>
        public bool AnyVariableSelected()
        {
            return GetCurrentWatchViewCtrl()?.SelectedVariables.Count > 0;
        }

        /// <summary>
        /// Shows the selected rows in the view mode.
        /// </summary>
        public void SetViewMode(VariableContainer.ViewModes mode)
        {
            foreach (VariableViewWrapper variable in GetSelected())
                variable.ViewMode = mode;
        }

        /// <summary>
        /// Shows the selected rows' float values in the .NET numeric format.
        /// </summary>
        public void SetFloatMode(string format)
        {
            foreach (VariableViewWrapper variable in GetSelected())
                variable.FloatFormat = format;
        }

        /// <summary>
        /// Draws the selected rows in the color.
        /// </summary>
        public void SetVariableColor(System.Drawing.Color color)
        {
            foreach (VariableViewWrapper variable in GetSelected())
                variable.Color = color;
        }

        /// <summary>
        /// Adds the named variables ("Path.Name", one a line; blank lines skipped) to the current
        /// window, and lists the names that the target lacks in one message.
        /// </summary>
        public async Task AddVariablesByName(List<string> names)
        {
            if (names == null)
                return;
            List<VariableInfo> infos = await CommonHelper.GetVariableListAsync(CommHelper?.Comm);
            if (infos == null)
            {
                MessageBox.Show("The variable list could not be read from the target.", "Add variables by name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            WatchViewControl control = GetCurrentWatchViewCtrl();
            if (control == null)
                return;
            var missing = new List<string>();
            foreach (string name in names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()))
            {
                VariableInfo info = infos.FirstOrDefault(i => VariableViewWrapper.GetName(i) == name);
                if (info == null)
                    missing.Add(name);
                else
                    await control.DoDrop(info, -1);
            }
            if (missing.Count > 0)
                MessageBox.Show("These variables were not found on the target:\n" + string.Join("\n", missing), "Add variables by name", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private List<VariableViewWrapper> GetSelected()
        {
            return GetCurrentWatchViewCtrl()?.SelectedVariables ?? new List<VariableViewWrapper>();
        }

        // The WatchViewControl below parent that shows model; other watch controls are not searched.
        private static WatchViewControl FindControl(DependencyObject parent, object model)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                WatchViewControl control = child as WatchViewControl;
                if (control == null)
                    control = FindControl(child, model);
                else if (control.DataContext != model)
                    continue;
                if (control != null)
                    return control;
            }
            return null;
        }
    }
}
