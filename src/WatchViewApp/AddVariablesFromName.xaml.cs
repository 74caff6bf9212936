/*
 * A modal dialog whose bindings reach its own VariableNames text, because the window is its own
 * data context. OK and Cancel set DialogResult, which closes the dialog. Afterwards the caller
 * reads GetVariableNames to get the text split into one entry per line.
 */
using Microsoft.Win32;
using Utility;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

// ReSharper disable once CheckNamespace
namespace WatchViewApp
{
    /// <summary>
    /// Interaction logic for AddVariablesFromName.xaml
    /// </summary>
    public partial class AddVariablesFromName : Window, INotifyPropertyChanged
    {
        public AddVariablesFromName()
        {
            InitializeComponent();
            DataContext = this;

        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and ShowDialog
            // then returns this value.
            DialogResult = false;
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        public string VariableNames
        {
            get => m_variable_names;
            set => SetProperty(ref m_variable_names, value);
        }

        public List<string> GetVariableNames()
        {
            // Null or empty text gives null rather than an empty list, so callers must check for
            // null.
            if (m_variable_names == null || m_variable_names.Length == 0)
            {
                return null;
            }

            // "\r\n" is listed first so a Windows line break counts as one break. Blank and
            // trailing lines are kept, so "a\r\nb\n" gives "a", "b" and "".
            return Regex.Split(m_variable_names, "\r\n|\r|\n").ToList();
        }

        string m_variable_names;
        #region === Define PropertyChangedEvent ===
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(String propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        /// <summary>
        /// The event is raised only when the value changes. CallerMemberName supplies the name, so
        /// the VariableNames setter raises "VariableNames".
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propName = null)
        { if (!EqualityComparer<T>.Default.Equals(field, value)) { field = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName)); } }
        #endregion
    }
}
