/*
 * Code-behind for the main window. It keeps the help popup's open state in a flag that is copied
 * to the popup, starts or stops a waiting animation as the process panel shows or hides, and
 * passes the generator documentation address to Process.Start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Buildsystem_CMake
{
    public partial class MainWindow : Window
    {
        private bool _showPopup = false;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void togglePopupShown()
        {
            // Flipping the flag and copying it to the popup keeps the two in step, so the help
            // button and leaving the popup each toggle it.
            _showPopup = !_showPopup;
            HelpPopup.IsOpen = _showPopup;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            this.togglePopupShown();
        }

        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            this.togglePopupShown();
        }

        private void StackPanel_MosueEnter(object sender, MouseEventArgs e)
        {
            // Wenn wir auf den StackPanel einen MouseEnter haben, dann darf das HelpPopup nicht angezeigt werden
            _showPopup = false;
            HelpPopup.IsOpen = false;
        }

        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The storyboard runs only while the process panel is visible, so the animation stops
            // as soon as the panel is hidden.
            if (ProcessStackPanel.IsVisible)
            {
                (FindResource("WaitStoryboard") as Storyboard).Begin();
            }
            else
            {
                (FindResource("WaitStoryboard") as Storyboard).Stop();
            }
        }

        private void ButtonGeneratorHelpClick(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://cmake.org/cmake/help/v3.13/manual/cmake-generators.7.html#id7");
        }
    }
}
