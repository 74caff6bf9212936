/*
 * Holds a shared static name that the code uses as a registry key.
 */
using Microsoft.Win32;

// ReSharper disable once CheckNamespace
namespace WatchViewApp
{
    public class StringTable
    {
        public StringTable() { }

        public static readonly string REGISTRY_KEY = "WatchView";
    }
}
