/*
 * Resolves assemblies the runtime cannot find by serving them from resources embedded in the
 * executing assembly. Attach hooks ResolveAssembly into the current AppDomain's AssemblyResolve
 * event once. Each request is checked first against a cache of failed names, then against
 * assemblies already loaded, and then looked up in the name-to-resource maps filled by the static
 * constructor. Resources ending in .compressed are inflated into memory before Assembly.Load, and
 * a matching symbol resource, if mapped, is loaded alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on several threads at once.
        /// </summary>
        private static readonly object nullCacheLock = new object();

        /// <summary>
        /// Holds full requested names that were not found in embedded resources, so repeated
        /// requests for them return null without searching again.
        /// </summary>
        private static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercased simple name to its manifest resource name; satellite assemblies have
        /// the culture name as a prefix.
        /// </summary>
        private static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();

        private static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Is 0 until Attach has run and 1 afterwards; it is changed only through
        /// Interlocked.Exchange.
        /// </summary>
        private static int isAttached;

        private static string CultureToString(System.Globalization.CultureInfo culture)
        {
            // A null culture maps to an empty string, so neutral assemblies compare equal to names
            // with no culture.
            if (culture == null) return "";
            return culture.Name;
        }

        /// <summary>
        /// Matches by simple name and culture only, ignoring version and public key, so any loaded
        /// assembly with that name and culture is returned; the first match in load order wins.
        /// </summary>
        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var a in loadedAssemblies)
            {
                var an = a.GetName();

                if (string.Equals(an.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(CultureToString(an.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase)
                )
                {
                    return a;
                }
            }

            return null;
        }

        private static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 80 KB chunks until Read reports the end of the stream by returning 0.
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        private static Stream LoadStream(string fullname)
        {
            var current = Assembly.GetExecutingAssembly();

            // Compressed resources are inflated fully into a MemoryStream, so the caller gets a
            // seekable stream with a Length, which ReadStream needs.
            if (fullname.EndsWith(".compressed"))
            {
                using (var gzipStream = current.GetManifestResourceStream(fullname))
                using (var deflateStream = new DeflateStream(gzipStream, CompressionMode.Decompress))
                {
                    var destination = new MemoryStream();
                    CopyTo(deflateStream, destination);
                    // Rewinds so the caller reads from the start; the MemoryStream stays usable
                    // after the deflate and resource streams are disposed.
                    destination.Position = 0;

                    return destination;
                }
            }

            return current.GetManifestResourceStream(fullname);
        }

        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out var resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Keys are lowercase; a request for name Foo with culture de becomes the key de.foo.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();

            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null) return null;
                assemblyData = ReadStream(stream);
            }
            // Symbols are looked up under the same key; when present they are loaded together with
            // the assembly, otherwise the assembly is loaded alone.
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
                if (nullCache.ContainsKey(e.Name))
                    return null;
            }

            var name = new AssemblyName(e.Name);

            var existing = ReadExistingAssembly(name);
            if (existing != null) return existing;

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // When nothing embedded matches and the name is marked retargetable, the request
                // is passed to the normal loader with the parsed name.
                if (name.Flags == AssemblyNameFlags.Retargetable)
                {
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }

        static AssemblyLoader()
        {
            assemblyNames.Add("hidsharp", "costura.hidsharp.dll.compressed");
            assemblyNames.Add("inifileparser", "costura.inifileparser.dll.compressed");
            assemblyNames.Add("libusbdotnet", "costura.libusbdotnet.dll.compressed");
            assemblyNames.Add("smoothprogressbar", "costura.smoothprogressbar.dll.compressed");
            assemblyNames.Add("sunnyui.common", "costura.sunnyui.common.dll.compressed");
            assemblyNames.Add("sunnyui", "costura.sunnyui.dll.compressed");

        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first caller sees 0 and subscribes;
            // later or concurrent calls return early, and the handler is never added twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
