/*
 * Resolves assembly loads that the runtime cannot satisfy by serving them from manifest resources
 * of the executing assembly. Attach hooks ResolveAssembly onto the current AppDomain's
 * AssemblyResolve event at most once. Each request is checked first against a cache of names
 * already known to fail, then against assemblies already loaded in the domain, and only then
 * against the static maps from lowercased name to resource name. Resources ending in .compressed
 * are inflated into memory before their bytes go to Assembly.Load, together with a symbol resource
 * when one is mapped. The maps are filled once in the static constructor and only read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because resolve events can arrive on several threads at once.
        /// </summary>
        private static readonly object nullCacheLock = new object();
        /// <summary>
        /// Full requested name strings that failed to resolve; only key presence matters, and the
        /// bool value is never read.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keyed by lowercased simple name, optionally prefixed with a culture name and a dot,
        /// mapping to the manifest resource that holds the assembly image.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
		

        /// <summary>
        /// Same keys as assemblyNames, mapping to resources with debug symbols; it is consulted
        /// only after an assembly resource was found.
        /// </summary>
        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// 0 until Attach first runs, then 1; changed only through Interlocked, so concurrent
        /// Attach calls subscribe the handler once.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// bouncycastle.crypto gets an assembly entry but no symbol entry, so it always loads
        /// without symbols.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("bouncycastle.crypto", "costura.bouncycastle.crypto.dll.compressed");
            assemblyNames.Add("controllibrary", "costura.controllibrary.dll.compressed");
            symbolNames.Add("controllibrary", "costura.controllibrary.pdb.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("datalogger", "costura.datalogger.dll.compressed");
            symbolNames.Add("datalogger", "costura.datalogger.pdb.compressed");
            assemblyNames.Add("wtcpcommunicationlib", "costura.wtcpcommunicationlib.dll.compressed");
            symbolNames.Add("wtcpcommunicationlib", "costura.wtcpcommunicationlib.pdb.compressed");
            assemblyNames.Add("wtcpwpflibrary", "costura.wtcpwpflibrary.dll.compressed");
            symbolNames.Add("wtcpwpflibrary", "costura.wtcpwpflibrary.pdb.compressed");
        }
		
        /// <summary>
        /// Mapping null to the empty string makes a missing culture compare equal to the invariant
        /// culture, whose Name is empty.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null) return "";
            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture match, ignoring case;
        /// version and public key are not compared, so a request for 2.0 can be answered by a
        /// loaded 1.0. Returns null when nothing matches.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            
            var loadedAssemblies = currentDomain.GetAssemblies();

            foreach (var loadedAssembly in loadedAssemblies)
            {
                var assemblyName = loadedAssembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase)
                    && String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return loadedAssembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies chunk by chunk until Read returns 0, which marks the end of the source; each
        /// chunk writes only the bytes actually read.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];

            while (true)
            {
                var read = source.Read(buffer, 0, buffer.Length);

                if (read == 0)
                    break;

                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Names ending in .compressed are read as deflate data and inflated fully into a
        /// MemoryStream rewound to position 0. The resource and deflate streams are disposed before
        /// return, and the MemoryStream passes to the caller. Other names return the resource
        /// stream itself.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            if (fullname.EndsWith(".compressed"))
            {
                using (var gzipStream = executingAssembly.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(gzipStream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            return executingAssembly.GetManifestResourceStream(fullname);
        }

        /// <summary>
        /// Null when the map has no entry for the name, which callers treat as not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out string resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from Length and fills it with one Read call, so the stream must report
        /// its length.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the map key: a request for "DataLogger, Culture=de" becomes "de.datalogger",
            // while a neutral request stays "datalogger".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                // Null here makes ResolveAssembly record the name as a miss.
                if (stream == null) return null;

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional: when mapped they go to the Assembly.Load overload that takes
            // symbol bytes, otherwise the image loads alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);

                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // Known misses return at once, without parsing the name or scanning the domain.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            // An already loaded match wins over the embedded copy, so repeated requests do not
            // load a duplicate.
            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                // Recorded before the fallback below, so later requests for this exact string
                // return null even if the fallback loads something.
                lock (nullCacheLock)
                    nullCache[e.Name] = true;

                // Only flags exactly equal to Retargetable, not combined with other flags, fall
                // back to a normal load by name.
                if (name.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Exchange stores 1 and returns the previous value, so only the first caller subscribes;
        /// later calls return without adding a second handler.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
                return;

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;

        }
    }
}
