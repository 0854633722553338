/*
 * The private static OnResolveAssembly of the type named Module in the application assembly is
 * found by reflection and called as an assembly resolve handler with a null sender.
 */
using System;
using System.Reflection;
using Xunit;

namespace Buildsystem_CMake.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void ResolverLoadsTheEmbeddedAssemblyOnce()
        {
            var onResolveAssembly = typeof(MainWindowModel).Assembly.GetType("Module").GetMethod("OnResolveAssembly", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, Assembly> resolve = name => (Assembly)onResolveAssembly.Invoke(null, new object[] { null, new ResolveEventArgs(name) });

            var assembly = resolve("GalaSoft.MvvmLight, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");

            Assert.Equal("GalaSoft.MvvmLight", assembly.GetName().Name);
            Assert.NotNull(assembly.GetType("GalaSoft.MvvmLight.ViewModelBase"));
            // A shorter name for the same assembly must give back the same instance, and a name
            // that is not carried gives null.
            Assert.Same(assembly, resolve("GalaSoft.MvvmLight, Version=1.0.0.0"));
            Assert.Null(resolve("Not.Carried, Version=1.0.0.0"));
        }
    }
}
