/*
 * Checks that the embedded-assembly resolver loads a library packed as a resource and returns null
 * for a name it does not hold.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace WatchView.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void ResolvesAnEmbeddedLibraryAndNothingElse()
        {
            // The resolve must be the first load of Datalogger; if it were already loaded, the
            // check would prove nothing.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "Datalogger");

            Assembly datalogger = Costura.AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("Datalogger, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            Assert.Equal("Datalogger", datalogger.GetName().Name);
            // Loaded from the bytes of the embedded resource, not from a file.
            Assert.Equal("", datalogger.Location);

            Assert.Null(Costura.AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("NoSuchLibrary, Version=1.0.0.0")));
        }
    }
}
