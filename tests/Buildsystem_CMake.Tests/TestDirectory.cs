/*
 * The tree holds Firmware/Buildsystem_CMake and a sibling toolchain folder under a random
 * temporary root. The fields capture the previous current directory and TOOLCHAIN_PATH as the
 * object is created, before the constructor body changes them, so Dispose can put them back and
 * then delete the tree.
 */
using System;
using System.IO;

namespace Buildsystem_CMake.Tests
{
    // A temporary <project>/Buildsystem_CMake directory with an empty build.py and a
    // toolchains/configurations.xml, made the current directory, with TOOLCHAIN_PATH set.
    public sealed class TestDirectory : IDisposable
    {
        /// <summary>
        /// Configuration order and contents matter to the tests: STM32F091 has two compilers, the
        /// others have one each, and GNUARM appears in both of the first two.
        /// </summary>
        public const string Configurations =
            "<cmake_configurations>" +
            "<config BuildImpl=\"STM32F091\" BuildArch=\"CORTEX_M0\"><BuildCompiler name=\"CodeSourcery\" /><BuildCompiler name=\"GNUARM\" /></config>" +
            "<config BuildImpl=\"STM32F407\" BuildArch=\"CORTEX_M4\"><BuildCompiler name=\"GNUARM\" /></config>" +
            "<config BuildImpl=\"PC\" BuildArch=\"x86\"><BuildCompiler name=\"MinGW\" /></config>" +
            "</cmake_configurations>";

        /// <summary>
        /// A random name gives each instance its own root, so leftovers from one run cannot affect
        /// the next.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        /// <summary>
        /// This may be null, and setting null back in Dispose removes the variable again.
        /// </summary>
        private readonly string _previousToolchainPath = Environment.GetEnvironmentVariable("TOOLCHAIN_PATH");

        public TestDirectory()
        {
            BuildSystemDir = Path.Combine(_root, "Firmware", "Buildsystem_CMake");
            ToolchainPath = Path.Combine(_root, "toolchain");
            Directory.CreateDirectory(Path.Combine(BuildSystemDir, "toolchains"));
            Directory.CreateDirectory(ToolchainPath);
            File.WriteAllText(Path.Combine(BuildSystemDir, "build.py"), "");
            File.WriteAllText(Path.Combine(BuildSystemDir, "toolchains", "configurations.xml"), Configurations);
            // The files exist before the directory change and the variable is set, so a model
            // built afterwards finds them all.
            Directory.SetCurrentDirectory(BuildSystemDir);
            Environment.SetEnvironmentVariable("TOOLCHAIN_PATH", ToolchainPath);
        }

        public string BuildSystemDir { get; }

        public string ToolchainPath { get; }

        // the workspace directory, built the way the model builds it
        public string WorkspaceDir => Directory.GetParent(BuildSystemDir).ToString() + "_CMake\\workspace";

        public void Dispose()
        {
            // The current directory must leave _root before the delete, because Windows will not
            // delete a directory that a process is using as its current directory.
            Directory.SetCurrentDirectory(_previousDirectory);
            Environment.SetEnvironmentVariable("TOOLCHAIN_PATH", _previousToolchainPath);
            Directory.Delete(_root, true);
        }
    }
}
