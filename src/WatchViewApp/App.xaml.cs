using Microsoft.Win32;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

// ReSharper disable once CheckNamespace
namespace WatchViewApp
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Release numbers as stored in the registry; a release at or above a constant means that
        /// version or newer is installed.
        /// </summary>
        private const int NET_FW_4_7_2 = 461808;
        private const int NET_FW_4_7_1 = 461308;
        private const int NET_FW_4_7_0 = 460798;
        private const int NET_FW_4_6_2 = 394802;
        private const int NET_FW_4_6_1 = 394254;
        private const int NET_FW_4_6_0 = 393295;
        protected override void OnStartup(StartupEventArgs e)
        {
            Costura.AssemblyLoader.Attach();

            // we need to validate .NET version
            int version = GetDotNetVersion();
            if (version < NET_FW_4_7_2)
            {
                MessageBox.Show("This application requires .Net Framework 4.7.2", "Invalid .Net Version", MessageBoxButton.OK, MessageBoxImage.Error);
                Current.Shutdown();
                return;
            }
            // we override the current culture to en-US so that
            // data can be correctly parsed in all host operating systems
            CultureInfo culture = new CultureInfo("en-US");
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;

            base.OnStartup(e);
        }
        
        /// <summary>
        /// Returns 0 when the registry key or its Release value is missing, which always fails the
        /// version check.
        /// </summary>
        public static int GetDotNetVersion()
        {
            // opening the registry key
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // if the key is not null and there is a value return it
                if (key != null && key.GetValue("Release") != null)
                {
                    return (int)key.GetValue("Release");
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
