/*
 * Stores two default paths, one for projects and one for templates, as string values under the
 * current user's Software\WatchView registry key. Readers open the key read-only and return null
 * when it does not exist, but an empty string when it exists without the value. Writers open
 * Software for writing and create WatchView if needed before setting or deleting a value.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace WatchViewApp
{
   class WatchViewRegistry
   {
      public static string GetProjectPathFromRegistry()
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software");
         var key = rootKey.OpenSubKey("WatchView");
         if (key == null)
            return null;
         return (string)key.GetValue("DefaultProjectPath") ?? string.Empty;
      }
      public static string GetTemplatePathFromRegistry()
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software");
         var key = rootKey.OpenSubKey("WatchView");
         if (key == null)
            return null;
         return (string)key.GetValue("DefaultTemplatePath") ?? string.Empty;
      }

      public static void SaveProjectPathToRegistry(string path)
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true);
         // CreateSubKey opens WatchView if it exists or creates it, so saving works before any
         // value was ever stored.
         var key = rootKey.CreateSubKey("WatchView");
         if (key == null)
            return;
         key.SetValue("DefaultProjectPath", path);
      }

      public static void SaveTemplatePathToRegistry(string path)
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true);
         var key = rootKey.CreateSubKey("WatchView");
         if (key == null)
            return;
         key.SetValue("DefaultTemplatePath", path);
      }


      public static void RemoveDefaultProjectPath()
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true);
         var key = rootKey.CreateSubKey("WatchView");
         if (key == null)
            return;

         // Passing false makes a missing value a no-op rather than an exception.
         key.DeleteValue("DefaultProjectPath", false);
      }
      public static void RemoveTemplatePath()
      {
         RegistryKey rootKey = Registry.CurrentUser.OpenSubKey("Software", true);
         var key = rootKey.CreateSubKey("WatchView");
         if (key == null)
            return;

         key.DeleteValue("DefaultTemplatePath", false);
      }

      public static List<string> GetRecentProjectsListFromRegistry()
      {
         return null;
      }
   }
}
