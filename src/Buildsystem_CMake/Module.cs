/*
 * Loads referenced assemblies from resources embedded in this assembly when normal resolution
 * fails. The module initializer creates the cache and hooks AssemblyResolve before other code in
 * the module runs. The handler maps the requested simple name to a resource name, loads the
 * resource bytes the first time and caches the assembly under that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

internal class Module
{
    private static Dictionary<string, Assembly> assemblies;

    [ModuleInitializer]
    internal static void Initialize()
    {
        assemblies = new Dictionary<string, Assembly>();
        AppDomain.CurrentDomain.AssemblyResolve += OnResolveAssembly;
    }

    private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
    {
        string resourceName = "Vitevic.EmbeddedAssembly." + new AssemblyName(args.Name).Name + ".dll";
        if (assemblies.ContainsKey(resourceName))
        {
            return assemblies[resourceName];
        }

        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
        {
            if (stream != null)
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                Assembly assembly = Assembly.Load(bytes);
                assemblies[resourceName] = assembly;
                return assembly;
            }
        }

        // Returning null lets the runtime continue and report the assembly as not found.
        return null;
    }
}
