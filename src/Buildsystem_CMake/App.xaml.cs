/*
 * Builds the model, view model and main window at startup and shows the window. Any exception
 * during that setup, such as a failed check in the model's constructor, is shown in a message box
 * and ends the process with exit code 1.
 */
using System;
using System.Windows;

namespace Buildsystem_CMake
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                var viewModel = new MainWindowViewModel(new MainWindowModel());

                var view = new MainWindow
                {
                    DataContext = viewModel,
                };

                view.Show();
            } catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "No start possible!");
                Environment.Exit(1);
            }
        }
    }
}
