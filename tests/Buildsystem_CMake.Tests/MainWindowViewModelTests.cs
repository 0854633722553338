/*
 * These tests build a MainWindowModel and MainWindowViewModel inside a TestDirectory and check
 * what the view model exposes: processor, compiler, build type and generator lists, the build
 * command it assembles, and when the metadata copy button shows. After each change on disk the
 * tests construct a fresh model and view model, so each assertion checks what a new construction
 * finds. Parallel runs are turned off because the current directory and TOOLCHAIN_PATH belong to
 * the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// the tests change the current directory and TOOLCHAIN_PATH
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Buildsystem_CMake.Tests
{
    public class MainWindowViewModelTests
    {
        [Fact]
        public void StartLoadsConfigurationsBuildtypesAndGenerators()
        {
            using (var dir = new TestDirectory())
            {
                var viewModel = new MainWindowViewModel(new MainWindowModel());

                // Each processor is expected to render as "BuildImpl (BuildArch)" from
                // TestDirectory.Configurations, in file order.
                Assert.Equal(new[] { "STM32F091 (CORTEX_M0)", "STM32F407 (CORTEX_M4)", "PC (x86)" }, viewModel.Processors.Select(p => p.ToString()));
                Assert.Equal(new[] { "CodeSourcery", "GNUARM" }, viewModel.Processors[0].BuildCompilers);
                Assert.Equal(new[] { "Debug", "Release", "MinSizeRel", "RelWithDebInfo" }, viewModel.Buildtypes);
                Assert.Equal(new[] { "MinGW Makefiles", "Unix Makefiles" }, viewModel.Generators);
                // With no ninja.exe present, the first generator in the list is expected to be the
                // selected one.
                Assert.Equal("MinGW Makefiles", viewModel.SelectedGenerator);
                // The project directory is expected to be the parent of Buildsystem_CMake, which
                // is the Firmware folder under the temporary root.
                Assert.Equal(Path.GetDirectoryName(dir.BuildSystemDir), viewModel.ProjectDirectory);
                Assert.Equal("1.1.0.0", viewModel.AssemblyVersion);

                // An empty ninja.exe in the current directory is enough for Ninja to be listed
                // first and selected.
                File.WriteAllText("ninja.exe", "");
                viewModel = new MainWindowViewModel(new MainWindowModel());

                Assert.Equal(new[] { "Ninja", "MinGW Makefiles", "Unix Makefiles" }, viewModel.Generators);
                Assert.Equal("Ninja", viewModel.SelectedGenerator);
            }
        }

        [Fact]
        public void StartFailsWithoutToolchainPathOrBuildPy()
        {
            using (var dir = new TestDirectory())
            {
                Environment.SetEnvironmentVariable("TOOLCHAIN_PATH", null);
                Assert.Equal("TOOLCHAIN_PATH not set!", Assert.Throws<Exception>(() => new MainWindowModel()).Message);

                // TOOLCHAIN_PATH is put back before build.py is deleted, so the second failure can
                // come only from the missing build.py.
                Environment.SetEnvironmentVariable("TOOLCHAIN_PATH", dir.ToolchainPath);
                File.Delete("build.py");
                Assert.Equal("This program can only be executed from within the Buildsystem_CMake directory!", Assert.Throws<Exception>(() => new MainWindowModel()).Message);
            }
        }

        [Fact]
        public void BuildCommandFollowsTheChosenConfiguration()
        {
            using (new TestDirectory())
            {
                var viewModel = new MainWindowViewModel(new MainWindowModel());
                var changed = new List<string>();
                viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                // STM32F091 and STM32F407 both list GNUARM, so the choice is expected to survive
                // the switch; with no build type chosen yet, the command stays empty.
                viewModel.SelectedProcessor = viewModel.Processors[0];
                viewModel.SelectedCompiler = "GNUARM";
                viewModel.SelectedProcessor = viewModel.Processors[1];
                Assert.Equal("GNUARM", viewModel.SelectedCompiler);
                Assert.Equal("", viewModel.CurrentCommand);
                Assert.False(viewModel.BuildRequirementsSet);

                // Clearing here leaves only the notifications caused by setting the build type.
                changed.Clear();
                viewModel.SelectedBuildType = "Release";
                Assert.Contains(nameof(MainWindowViewModel.CurrentCommand), changed);
                Assert.Contains(nameof(MainWindowViewModel.BuildRequirementsSet), changed);
                // The command is build.py, build type, BuildImpl, the quoted compiler, the quoted
                // generator, then the additional params; those are empty here, which leaves the
                // trailing space.
                Assert.Equal("build.py Release STM32F407 \"GNUARM\" \"MinGW Makefiles\" ", viewModel.CurrentCommand);

                // PC offers only MinGW, so the compiler is expected to change to it, and
                // RunUnitTests appends -CGALREREN_USE_TESTING:BOOL=ON after the additional params.
                viewModel.SelectedProcessor = viewModel.Processors[2];
                viewModel.AdditionalParams = "-DFOO -CBAR=1";
                viewModel.RunUnitTests = true;
                Assert.Equal("MinGW", viewModel.SelectedCompiler);
                Assert.Equal("build.py Release PC \"MinGW\" \"MinGW Makefiles\" -DFOO -CBAR=1 -CGALREREN_USE_TESTING:BOOL=ON", viewModel.CurrentCommand);
            }
        }

        [Fact]
        public void CopyMetadataNeedsMetadataSourceAndWorkspaceWithoutMetadata()
        {
            using (var dir = new TestDirectory())
            {
                var viewModel = new MainWindowViewModel(new MainWindowModel());
                // No metadata source exists under the toolchain path yet, so the button is
                // expected to be hidden and disabled.
                Assert.False(viewModel.CopyMetadataButtonVisible);
                Assert.False(viewModel.CopyMetadataButtonEnabled);

                // A source under tools plus a workspace without .metadata is expected to make the
                // button visible and enabled.
                Directory.CreateDirectory(dir.ToolchainPath + "/tools/Metadata/stm32/.metadata");
                Directory.CreateDirectory(dir.WorkspaceDir);
                var model = new MainWindowModel();
                viewModel = new MainWindowViewModel(model);
                Assert.Equal(dir.ToolchainPath + "/tools/Metadata/stm32/.metadata", model.GetMetadataSourcePath());
                Assert.True(viewModel.CopyMetadataButtonVisible);
                Assert.True(viewModel.CopyMetadataButtonEnabled);

                // Once the eclipse path also exists it is expected to win over tools, and the
                // workspace now holding .metadata keeps the button visible but disabled.
                Directory.CreateDirectory(dir.ToolchainPath + "/eclipse/Metadata/stm32/.metadata");
                Directory.CreateDirectory(Path.Combine(dir.WorkspaceDir, ".metadata"));
                model = new MainWindowModel();
                viewModel = new MainWindowViewModel(model);
                Assert.Equal(dir.ToolchainPath + "/eclipse/Metadata/stm32/.metadata", model.GetMetadataSourcePath());
                Assert.True(viewModel.CopyMetadataButtonVisible);
                Assert.False(viewModel.CopyMetadataButtonEnabled);
            }
        }
    }
}
