/*
 * Serves as the MVVM Light view model for the build window, exposing the model's processors, build
 * types, generators and compilers as selectable lists. Each selection setter raises change
 * notifications for the derived command texts, so the view re-reads CurrentCommand and
 * CurrentEclipseCommand. The relay commands await model operations with RectangleVisible set true
 * for their duration. Paths come from the parent of the process's current directory, which
 * EclipseButton changes temporarily and restores. In design mode most getters return fixed sample
 * data instead of touching the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Diagnostics;

namespace Buildsystem_CMake
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Passed to the model's RunPythonCommand and RunCMakeCommand; defaults to true.
        /// </summary>
        public bool CloseConsole { get; set; } = true;
            
        /// <summary>
        /// Cached so repeated design-time reads of Generators return the same list instance.
        /// </summary>
        List<string> _generatorsDesignData;


        /// <summary>
        /// Backs SelectedProcessor; Compilers and SelectedCompiler dereference it, so they need a
        /// processor selected first.
        /// </summary>
        private ProcessType _processor;
        private string _buildType;
        private string _generator;
        private string _compiler;
        private bool _copyMetadataButtonEnabled;
        private readonly MainWindowModel _model;
        private readonly string _projectDir;
        private bool _rectangleVisible;
        private bool _generateSourceProject;
        /// <summary>
        /// Starts empty, so CurrentCommand ends with the trailing separator space and nothing after
        /// it.
        /// </summary>
        private string _additionalParams = "";
        private bool _advancedView;


        /// <summary>
        /// Picks the first generator, which throws if the model lists none, and sets the
        /// copy-metadata button state from the workspace folders and the model's source path.
        /// </summary>
        public MainWindowViewModel(MainWindowModel model)
        {
            _model = model;
            _projectDir = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;

            SelectedGenerator = Generators.First();
            CopyMetadataButtonEnabled = MetaDirectoryExistsAndIsEmpty();
            CopyMetadataButtonVisible = _model.GetMetadataSourcePath() != null;
        }

        /// <summary>
        /// Design-time constructor only; any runtime use throws.
        /// </summary>
        public MainWindowViewModel()
        {
            if (IsInDesignMode == false)
            {
                throw new Exception("This Constructor is for design time only!");
            }

            CopyMetadataButtonVisible = true;
        }


        /// <summary>
        /// In design mode this also stores the sample processor in _processor, so SelectedProcessor
        /// returns it afterwards.
        /// </summary>
        public List<ProcessType> Processors
        {
            get
            {
                if (IsInDesignMode)
                {
                    _processor = new ProcessType("STM32F091", "CORTEX_M0", new List<string>
                                                                               {
                                                                                   "CodeSourcery",
                                                                                   "GNUARM"
                                                                               });
                    return new List<ProcessType>{_processor};
                }

                return _model.Processors;
            }
        }

        public ProcessType SelectedProcessor
        {
            get => IsInDesignMode && _processor == null ? Processors.First() : _processor;
            set
            {
                // Assigned before reading SelectedCompiler, because that getter checks the stored
                // compiler against the new processor's list.
                _processor = value;
                if (SelectedCompiler == null)
                {
                    SelectedCompiler = Compilers.First();
                }
                else
                {
                    // Keeps the current compiler if the new processor also lists it, otherwise
                    // takes the first. Example: with GNUARM selected, switching to a processor
                    // offering [GNUARM] keeps it, while one offering only [CodeSourcery] selects
                    // CodeSourcery.
                    SelectedCompiler = Compilers.Any(b => b == SelectedCompiler) ? Compilers.First(b => b == SelectedCompiler) : Compilers.First();
                }

                RaisePropertyChanged(nameof(Compilers));
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
                RaisePropertyChanged(nameof(BuildRequirementsSet));
            }
        }

        public List<string> Buildtypes
        {
            get
            {
                if (IsInDesignMode)
                {
                    return new List<string>
                               {
                                   "Debug"
                               };
                }

                return _model.Buildtypes;
            }
        }

        /// <summary>
        /// Null until chosen, which keeps BuildRequirementsSet false.
        /// </summary>
        public string SelectedBuildType
        {
            get => IsInDesignMode ? "Debug" : _buildType;
            set
            {
                _buildType = value;
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
                RaisePropertyChanged(nameof(BuildRequirementsSet));
            }
        }

        public List<string> Generators
        {
            get
            {
                if (IsInDesignMode)
                {
                    return _generatorsDesignData ?? (_generatorsDesignData = new List<string>
                                                                                 {
                                                                                     "Unix Makefiles",
                                                                                     "Ninja",
                                                                                 });
                }

                return _model.Generators;
            }
        }

        public string SelectedGenerator
        {
            get => IsInDesignMode ? Generators.First() : _generator;
            set
            {
                _generator = value;
                // Raises its own name too, so the view sees the value assigned in the constructor.
                RaisePropertyChanged(nameof(SelectedGenerator));
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
                RaisePropertyChanged(nameof(BuildRequirementsSet));
                
            }
        }

        public List<string> Compilers => SelectedProcessor.BuildCompilers;

        public string SelectedCompiler
        {

            // Self-correcting: a null compiler or one the current processor lacks is replaced by
            // that processor's first compiler and stored; an empty compiler list makes First
            // throw.
            get
            {
                if (IsInDesignMode)
                {
                    return Compilers.First();
                }
                if (_compiler == null)
                {
                    _compiler = Compilers.First();
                }
                else if (!Compilers.Contains(_compiler))
                {
                    _compiler = Compilers.First();
                }

                return _compiler;
            }
            set
            {
                _compiler = value;
                RaisePropertyChanged(nameof(SelectedCompiler));
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
                RaisePropertyChanged(nameof(BuildRequirementsSet));
            }
        }

        /// <summary>
        /// Stored on the model rather than in this view model.
        /// </summary>
        public bool RunUnitTests
        {
            get => IsInDesignMode ? false : _model.RunUnittests;
            set
            {
                _model.RunUnittests = value;
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
            }
        }

        public string CurrentCommand
        {
            get
            {
                if (IsInDesignMode)
                {
                    return "build.py " + SelectedBuildType + " " + SelectedProcessor.BuildImpl;
                }

                // Returns an empty string until a build type and a generator are chosen.
                if(!BuildRequirementsSet)
                {
                    return "";
                }

                // Compiler and generator are quoted because names such as "Unix Makefiles" contain
                // spaces. Example: Debug, STM32F091, GNUARM, Ninja and no extra parameters give:
                // build.py Debug STM32F091 "GNUARM" "Ninja" followed by one trailing space.
                var result = "build.py " + SelectedBuildType + " " + SelectedProcessor.BuildImpl + " \"" + SelectedCompiler + "\" \"" + SelectedGenerator + "\" " + AdditionalParams;
                if (RunUnitTests)
                {
                    // Because of the trailing space, this option ends up preceded by two spaces.
                    result += " -CGALREREN_USE_TESTING:BOOL=ON";
                }
                return result;
            }
            set
            {
                // Any assignment throws; the value is derived only.
                throw new Exception("this is a readonly property!");
            }
        }

        public string CurrentEclipseCommand
        {
            get
            {
                if (IsInDesignMode)
                {
                    return "build.py " + SelectedBuildType + " " + SelectedProcessor.BuildImpl;
                }

                if (!BuildRequirementsSet)
                {
                    return "";
                }

                var buildSystemDir = Directory.GetCurrentDirectory();
                var pDir = Directory.GetParent(buildSystemDir).ToString();

                // This call passes true as the flag before targetDir; EclipseButton makes the same
                // call with false.
                var cmakeCommand = _model.GetCMakeCommand(pDir, buildSystemDir, SelectedBuildType, SelectedProcessor, SelectedGenerator, SelectedCompiler, AdditionalParams, GenerateSourceProject, true, out var targetDir);

                // Converts forward slashes to Windows backslashes.
                cmakeCommand = cmakeCommand.Replace("/", "\\");


                // Captures quoted spans before the line breaks are inserted. Singleline lets the
                // second match below span the inserted CR/LF.
                var formattedMatches = Regex.Matches(cmakeCommand, @"\"".*?\""", RegexOptions.Singleline);
                // Puts each option on its own line, using ^ as the batch line continuation.
                cmakeCommand = cmakeCommand.Replace(" -", " ^\r\n-");
                var unformattedMatches = Regex.Matches(cmakeCommand, @"\"".*?\""", RegexOptions.Singleline);

                //this assumes that there are some matches that simply dissapear with the newline replacement .
                if (formattedMatches.Count != unformattedMatches.Count)
                {
                    throw new Exception("wtf?");
                }

                // Restores each quoted span to its unbroken form, pairing spans by index. Example:
                // "C:\a -b" -G "Ninja" first becomes "C:\a ^ -b" (with a line break) and then ^ -G
                // "Ninja" on the next line; the first span is put back as "C:\a -b".
                for (int i = 0; i < unformattedMatches.Count; i++)
                {
                    cmakeCommand = cmakeCommand.Replace(unformattedMatches[i].Value, formattedMatches[i].Value);
                }

                var eclipseCommand = "set sourceDir=\"" + pDir + "\"" + "\r\n" +
                                     "set binaryDir=\"" + targetDir + "\"\r\n" +
                                     "\r\n" +
                                     "mkdir %binaryDir%" +"\r\n" +
                                     "cd %binaryDir%" +"\r\n" +
                                     "\r\n" +
                                     "cmake ";

                // Done only on the cmake part, so the set sourceDir line keeps the literal path
                // while later references use the variable.
                cmakeCommand = cmakeCommand.Replace(pDir, "%sourceDir%");


                return eclipseCommand + cmakeCommand;
            }
            set
            {
                throw new Exception("this is a readonly property!");
            }
        }

        public string AdditionalParams
        {
            // Appended verbatim to the build.py command; HelpText describes the expected -C and -D
            // prefixes.
            get => IsInDesignMode ? "-D this is some pointless Text" : _additionalParams;

            set
            {
                _additionalParams = value;
                RaisePropertyChanged(nameof(CurrentCommand));
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
            }
        }


        /// <summary>
        /// Set true while a command's awaited model call runs and false when it completes.
        /// </summary>
        public bool RectangleVisible
        {
            get => IsInDesignMode ? false : _rectangleVisible;

            set
            {
                _rectangleVisible = value;
                RaisePropertyChanged(nameof(RectangleVisible));
            }
        }

        public ICommand BuildButton
        {
            // A new command object is created on every read; CurrentCommand is read when the
            // command executes.
            get { return new RelayCommand(async () =>
                                                 {
                                                     RectangleVisible = true;
                                                     await _model.RunPythonCommand(CurrentCommand, CloseConsole);
                                                     RectangleVisible = false;
                                                 },false); }
        }





        public ICommand EclipseButton
        {
            get
            {
                return new RelayCommand(async () =>
                                               {
                                                   var buildSystemDir = Directory.GetCurrentDirectory();
                                                   var pDir = Directory.GetParent(buildSystemDir).ToString();

                                                   RectangleVisible = true;

                                                   // The workspace sits beside the project folder: with
                                                   // current directory C:\w\proj\Buildsystem, pDir is
                                                   // C:\w\proj and this creates
                                                   // C:\w\proj_CMake\workspace.
                                                   Directory.CreateDirectory(pDir + "_CMake\\workspace");

                                                   var cmakeCommand = _model.GetCMakeCommand(pDir, buildSystemDir, SelectedBuildType, SelectedProcessor, SelectedGenerator, SelectedCompiler, AdditionalParams, GenerateSourceProject, false, out var targetDir);

                                                   Directory.CreateDirectory(targetDir);
                                                   // CMake is awaited with targetDir as the process's
                                                   // current directory.
                                                   Directory.SetCurrentDirectory(targetDir);
                                                   await _model.RunCMakeCommand(cmakeCommand, CloseConsole);
                                                   // Must be restored before the next line, because
                                                   // MetaDirectoryExistsAndIsEmpty and the command
                                                   // texts resolve paths from the current directory.
                                                   Directory.SetCurrentDirectory(buildSystemDir);
                                                   RectangleVisible = false;
                                                   CopyMetadataButtonEnabled = MetaDirectoryExistsAndIsEmpty();

                                               }, false);
            }
        }

        /// <summary>
        /// Get-only; assigned only in the constructors.
        /// </summary>
        public bool CopyMetadataButtonVisible {get;}

        public bool CopyMetadataButtonEnabled
        {
            get => IsInDesignMode ? false : _copyMetadataButtonEnabled;

            set
            {
                _copyMetadataButtonEnabled = value;
                RaisePropertyChanged(nameof(CopyMetadataButtonEnabled));
            }
        }


        /// <summary>
        /// Returns true only when the workspace folder exists and has no .metadata subfolder; the
        /// other contents of the workspace are not checked. Example: after EclipseButton creates
        /// the workspace this is true, and once .metadata appears it becomes false.
        /// </summary>
        bool MetaDirectoryExistsAndIsEmpty()
        {
            var workspaceDir = Directory.GetParent(Directory.GetCurrentDirectory()).ToString() + "_CMake\\workspace";
            var workspaceDirExists = Directory.Exists(workspaceDir);
            var metadirExists = Directory.Exists(Path.Combine(workspaceDir, ".metadata"));

            return workspaceDirExists && !metadirExists;
        }

       

        public ICommand CopyMetadataButton
        {
            get
            {
                return new RelayCommand(async () =>
                                               {
                                                   RectangleVisible = true;
                                                   await _model.CopyMetadata();
                                                   // Re-checked after copying, so the button disables
                                                   // once .metadata exists.
                                                   CopyMetadataButtonEnabled = MetaDirectoryExistsAndIsEmpty();
                                                   RectangleVisible = false;
                                               }, false);
            }
        }


        public string HelpText => "'-C' for CMake Defines"+ "\n" + "'-D' for normal Defines";

        public string AssemblyVersion => IsInDesignMode ? "1.1.0.0" : Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string ProjectDirectory => IsInDesignMode ? @"C:\Hi\wie\gehts\euch" : _projectDir;

        /// <summary>
        /// Only build type and generator are checked; SelectedCompiler defaults itself from the
        /// processor.
        /// </summary>
        public bool BuildRequirementsSet => IsInDesignMode ? true : SelectedBuildType != null && SelectedGenerator != null;

        public bool GenerateSourceProject
        {
            // Unlike the other getters, this has no design-mode value.
            get => _generateSourceProject;
            set
            {
                _generateSourceProject = value;
                // Only the Eclipse command is refreshed, because only GetCMakeCommand receives
                // this flag.
                RaisePropertyChanged(nameof(CurrentEclipseCommand));
            }
        }

        public bool AdvancedView
        {
            get => IsInDesignMode ? true : _advancedView;
            set
            {
                _advancedView = value;
                RaisePropertyChanged(nameof(AdvancedView));
            }
        }
    }







    
}
