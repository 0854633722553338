/*
 * Builds and runs CMake configuration commands and Python commands, and copies an Eclipse metadata
 * folder into the workspace. The constructor checks TOOLCHAIN_PATH and build.py in the working
 * directory. It then fills the processor list from toolchains/configurations.xml, along with the
 * generator and build type lists. GetCMakeCommand joins the toolchain file, build type, Eclipse
 * generator, RunUnittests settings and converted extra parameters into one argument string, and
 * also returns the binary directory. RunCMakeCommand or RunPythonCommand then start that string
 * through cmd.exe on a worker task.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Buildsystem_CMake.configuration;

namespace Buildsystem_CMake
{
    public class MainWindowModel
    {
        /// <summary>
        /// Compiler names used as keys. Only CompilerGnuarm has an entry in _compilerPrefix, so it
        /// alone changes the binary directory and toolchain file names.
        /// </summary>
        public static readonly string CompilerCodesourcery = "CodeSourcery";
        public static readonly string CompilerMingw = "MinGW";
        public static readonly string CompilerGnuarm = "GNUARM";

        /// <summary>
        /// Maps a compiler name to the prefix put in front of the toolchain file name. The binary
        /// directory uses the same prefix in upper case, so GNUARM gives "gnu_" and "GNU_".
        /// </summary>
        private readonly Dictionary<string, string> _compilerPrefix = new Dictionary<string, string>
        {
            { CompilerGnuarm , "gnu_" }
        };

        /// <summary>
        /// Read once per instance. Every Eclipse executable and metadata path below is built from
        /// it, so the constructor refuses to continue when it is null or empty.
        /// </summary>
        private readonly string _toolchainPath = Environment.GetEnvironmentVariable("TOOLCHAIN_PATH");

        public MainWindowModel()
        {
            if (String.IsNullOrEmpty(_toolchainPath))
            {
                throw new Exception("TOOLCHAIN_PATH not set!");
            }

            // build.py is looked up relative to the current directory. That directory is also the
            // base for toolchains/configurations.xml and the metadata destination, so the program
            // must run from this folder.
            if (!File.Exists("build.py"))
            {
                throw new Exception("This program can only be executed from within the Buildsystem_CMake directory!");
            }

            RunUnittests = false;
            Buildtypes = new List<string>() { "Debug", "Release", "MinSizeRel", "RelWithDebInfo" };
            var pathConfigurationsXml = Path.Combine(Directory.GetCurrentDirectory(), "toolchains", "configurations.xml");
            Processors = LoadConfiguration(pathConfigurationsXml);
            Generators = new List<string>() { "MinGW Makefiles", "Unix Makefiles" };

            // Ninja becomes the first and default-positioned generator only when ninja.exe is
            // found in the working directory or on PATH.
            if(ExistsOnPath("ninja.exe"))
            {
                Generators.Insert(0, "Ninja");
            }
        }

        /// <summary>
        /// Deserializes the XML into Cmake_configurations and turns each Config entry into a
        /// ProcessType built from its BuildImpl, its BuildArch and the names of its BuildCompiler
        /// entries. XmlResolver is null, so external resources the file refers to are not fetched.
        /// A missing file or invalid XML throws out of the constructor.
        /// </summary>
        private List<ProcessType> LoadConfiguration(string xmlPath)
        {
            using (var fs = File.Open(xmlPath, FileMode.Open))
            using (XmlReader reader = new XmlTextReader(fs) { XmlResolver = null })
            {
                var serializer = new XmlSerializer(typeof(Cmake_configurations));
                var cmake_configurations = (Cmake_configurations)serializer.Deserialize(reader);
                List<ProcessType> processors = new List<ProcessType>();
                foreach (var configuration in cmake_configurations.Config)
                {
                    var compilers = configuration.BuildCompiler.Select(c => c.Name).ToList();
                    processors.Add(new ProcessType(configuration.BuildImpl, configuration.BuildArch, compilers));
                }

                return processors;
            }
        }

        public bool RunUnittests { get; set; }

        public List<ProcessType> Processors { get; }

        public List<string> Generators { get; }

        public List<string> Buildtypes { get; }

        /// <summary>
        /// Starts python.exe with the given arguments through cmd.exe /c on a thread-pool task. The
        /// returned task completes only when that process exits.
        /// </summary>
        public async Task RunPythonCommand(string currentCommand, bool closeConsole)
        {
            await Task.Run(() =>
            {
                var myProcess = new Process
                {
                    StartInfo =
                    { FileName = "cmd.exe",
                      Arguments = "/c python.exe " + currentCommand + this.CloseConsoleWindow(closeConsole)}
                };
                myProcess.Start();
                myProcess.WaitForExit();
            });
        }

        /// <summary>
        /// Example: srcDir C:\src\app, BuildImpl Foo, buildType Debug and compiler GNUARM give
        /// binaryDir C:\src\app_CMake\GNU_Foo_Debug, with _UnitTest appended when RunUnittests is
        /// set. Other compilers omit the GNU_ part. The returned string is meant for
        /// RunCMakeCommand and ends with the quoted source directory that CMake configures from.
        /// </summary>
        public string GetCMakeCommand(string srcDir, string buildSystemDir, string buildType, ProcessType processType, string generator, string compiler, string additionalParams, bool generateSourceProject, bool silent, out string binaryDir)
        {
            if (_compilerPrefix.ContainsKey(compiler))
            {
                binaryDir = srcDir + "_CMake\\" + _compilerPrefix[compiler].ToUpper() + processType.BuildImpl + "_" + buildType;
            }
            else
            {
                binaryDir = srcDir + "_CMake\\" + processType.BuildImpl + "_" + buildType;
            }

            if (RunUnittests)
            {
                binaryDir = binaryDir + "_UnitTest";
            }

            // Arguments are concatenated in a fixed order: toolchain file, build type, build impl,
            // the Eclipse executable under TOOLCHAIN_PATH, then the make arguments and generator.
            string command = GetEclipseToolchainFile(buildSystemDir, processType, compiler)
                       + " -DCMAKE_BUILD_TYPE=" + buildType
                       + " -DGALREREN_BUILD_IMPL:STRING=" + processType.BuildImpl
                       + " -DCMAKE_ECLIPSE_EXECUTABLE=\"" + _toolchainPath + "/eclipse/eclipse.exe\""
                       + GetEclipseGenerator(generator);

            if (generateSourceProject)
            {
                command += " -DCMAKE_ECLIPSE_GENERATE_SOURCE_PROJECT=TRUE";
            }

            // RunUnittests both suffixes binaryDir and turns on the testing define, so within one
            // call the directory name and the define always agree.
            if (RunUnittests)
            {
                command += " -DGALREREN_USE_TESTING:BOOL=ON";
            }

            // convertBuildParams returns text that begins with a space, so it can be appended
            // without a separator.
            command += this.convertBuildParams(additionalParams, silent);
            command = command + " \"" + srcDir + "\"";

            return command;
        }

        /// <summary>
        /// Same as RunPythonCommand, but runs cmake.exe with a command string such as the one
        /// GetCMakeCommand produces.
        /// </summary>
        public async Task RunCMakeCommand(string command, bool closeConsole)
        {
            await Task.Run(() =>
            {
                var myProcess = new Process
                {
                    StartInfo =
                    { FileName = "cmd.exe",
                      Arguments = "/c cmake.exe " + command + this.CloseConsoleWindow(closeConsole)}
                };
                myProcess.Start();
                myProcess.WaitForExit();
            });
        }

        /// <summary>
        /// Splits on single spaces and drops empty pieces. Example: "-DFOO -DBAR=1 -CX=2 zz" gives
        /// ' -DGALREREN_BUILD_DEF:STRING="-DFOO -DBAR=1 " -DX=2 ', and unless silent, it also shows
        /// a message box for zz.
        /// </summary>
        private string convertBuildParams(string additionalParams, bool silent)
        {
            // put additional flags (marked with -D prefix) into the GALREREN_BUILD_DEF variable
            string galrerenBuildDef = null;
            string cmakeParams = "";
            var splitted = additionalParams.Split(' ').Where((string a) => !String.IsNullOrEmpty(a));
            foreach (string param in splitted)
            {
                // A bare -D or -C has length 2, so it falls through to the unhandled branch.
                if (param.StartsWith("-D") && (param.Length > 2))
                {
                    galrerenBuildDef = galrerenBuildDef + param + " ";
                }
                else if (param.StartsWith("-C") && (param.Length > 2))
                {
                    // A -C option becomes a plain CMake -D definition: the two-character prefix is
                    // replaced and the rest is kept unchanged.
                    cmakeParams = cmakeParams + "-D" + param.Substring(2, param.Length - 2) + " ";
                }
                else
                {
                    if (!silent)
                    {
                        MessageBox.Show("cannot handle additional arg '" + param + "'");
                    }
                }
            }

            var buildParams = " ";
            // galrerenBuildDef stays null when no -D option was given, so the GALREREN_BUILD_DEF
            // define is left out entirely rather than set to an empty string.
            if (galrerenBuildDef != null)
            {
                buildParams = buildParams + "-DGALREREN_BUILD_DEF:STRING=\"" + galrerenBuildDef + "\" ";
            }

            return buildParams + cmakeParams;
        }

        /// <summary>
        /// Tries the eclipse location under TOOLCHAIN_PATH first, then the tools location. It
        /// returns the first directory that exists, or null when neither does.
        /// </summary>
        public string GetMetadataSourcePath()
        {
            var metadataPath = _toolchainPath + "/eclipse/Metadata/stm32/.metadata";

            if (Directory.Exists(metadataPath))
            {
                return metadataPath;
            }

            metadataPath = _toolchainPath + "/tools/Metadata/stm32/.metadata";

            if (Directory.Exists(metadataPath))
            {
                return metadataPath;
            }

            return null;
        }

        public async Task CopyMetadata()
        {
            var sourceDir = GetMetadataSourcePath();
            // The destination is the parent of the working directory with
            // _CMake\workspace\.metadata appended to its text.
            var destDir = Directory.GetParent(Directory.GetCurrentDirectory()) + "_CMake\\workspace\\.metadata";
            await Task.Run(() =>
            {
                // Copy errors are collected rather than thrown, and all of them are shown in one
                // message box, separated by blank lines.
                var errors = this.CopyDirectory(sourceDir, destDir);
                if (errors.Any())
                {
                    MessageBox.Show(String.Join(Environment.NewLine + Environment.NewLine, errors), "Copy Metadata failed!");
                }
            });
        }

        /// <summary>
        /// Chooses the toolchain file from the lower-cased BuildArch, while the file name keeps the
        /// original casing. x86 uses mingw32_&lt;arch&gt;.cmake, linux uses
        /// arm-none-&lt;arch&gt;-gnueabi.cmake, and any other arch uses
        /// &lt;prefix&gt;arm-none-eabi_&lt;arch&gt;.cmake. For example, GNUARM with arch M4 gives
        /// gnu_arm-none-eabi_M4.cmake. Only this last case applies the compiler prefix.
        /// </summary>
        private string GetEclipseToolchainFile(string buildSystemDir, ProcessType processType, string compiler)
        {
            var filename = "";
            var compilerPrefix = "";
            if (_compilerPrefix.ContainsKey(compiler))
            {
                compilerPrefix = _compilerPrefix[compiler];
            }

            if (processType.BuildArch.ToLower() == "x86")
            {
                filename = filename + "-DCMAKE_TOOLCHAIN_FILE=\"" + buildSystemDir + "/toolchains/mingw32_" + processType.BuildArch + ".cmake\"";
            }
            else if (processType.BuildArch.ToLower() == "linux")
            {
                // a linux executable is build by gcc-arm-none-linux-gnueabi compler
                filename = filename + "-DCMAKE_TOOLCHAIN_FILE=\"" + buildSystemDir + "/toolchains/arm-none-" + processType.BuildArch + "-gnueabi.cmake\"";
            }
            else
            {
                filename = filename + "-DCMAKE_TOOLCHAIN_FILE=\"" + buildSystemDir + "/toolchains/" + compilerPrefix + "arm-none-eabi_" + processType.BuildArch + ".cmake\"";
            }

            return filename;
        }

        private string GetEclipseGenerator(string generator)
        {
            // The chosen generator is always wrapped in the Eclipse CDT4 extra generator, so Ninja
            // becomes "Eclipse CDT4 - Ninja". Eclipse's make arguments are fixed at -j 8.
            return " -DCMAKE_ECLIPSE_MAKE_ARGUMENTS=\"-j 8\" -G \"Eclipse CDT4 - " + generator + "\"";
        }

        /// <summary>
        /// Recurses into subdirectories first, then copies this level's files, overwriting existing
        /// ones. An exception ends the copy of the current directory and adds one message naming
        /// the last file pair attempted. That pair is empty text if no file had been reached.
        /// Messages from subdirectories are passed up unchanged.
        /// </summary>
        private List<string> CopyDirectory(string sourceDirectory, string destDirectory)
        {
            var errors = new List<string>();
            string sourceFilename = "";
            string destFilename = "";
            try
            {
                DirectoryInfo directory = new DirectoryInfo(sourceDirectory);
                if (!Directory.Exists(destDirectory))
                {
                    Directory.CreateDirectory(destDirectory);
                }

                foreach (DirectoryInfo d in directory.GetDirectories())
                {
                    errors.AddRange(this.CopyDirectory(d.FullName, destDirectory + "\\" + d.Name));
                }

                foreach (FileInfo file in directory.GetFiles())
                {
                    sourceFilename = file.FullName;
                    destFilename = Path.Combine(destDirectory, file.Name);
                    file.CopyTo(destFilename, true);
                }
            } catch (Exception e)
            {
                errors.Add("Could not copy '" + sourceFilename + "' to '" + destFilename + "', because " + e.Message);
            }

            return errors;
        }

        /// <summary>
        /// The result is appended to the cmd.exe /c arguments. " &amp; pause" runs after the
        /// command and keeps the console open until a key is pressed; an empty string lets the
        /// window close at once.
        /// </summary>
        private string CloseConsoleWindow(bool closeConsole)
        {
            if (closeConsole)
            {
                return "";
            }

            return " & pause";
        }

        public static bool ExistsOnPath(string fileName)
        {
            return GetFullPath(fileName) != null;
        }

        /// <summary>
        /// Returns the full path when fileName exists relative to the current directory. Otherwise
        /// it tries each semicolon-separated PATH entry in order and returns the first combined
        /// path that exists, or null when none does.
        /// </summary>
        public static string GetFullPath(string fileName)
        {
            if (File.Exists(fileName))
                return Path.GetFullPath(fileName);

            var values = Environment.GetEnvironmentVariable("PATH");
            if (values != null)
            {
                foreach (var path in values.Split(';'))
                {
                    var fullPath = Path.Combine(path, fileName);
                    if (File.Exists(fullPath))
                        return fullPath;
                }
            }
            return null;
        }
    }
}
