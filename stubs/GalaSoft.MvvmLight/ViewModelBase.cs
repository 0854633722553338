// Stands in for MvvmLight's ViewModelBase, which the package registry does not serve.
using System;
using System.ComponentModel;

namespace GalaSoft.MvvmLight
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private static readonly Lazy<bool> _isInDesignMode = new Lazy<bool>(AskDesignerProperties);

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsInDesignMode => _isInDesignMode.Value;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // WPF's DesignerProperties is asked by reflection, so that this library names no WPF type
        // and answers false where WPF is absent.
        private static bool AskDesignerProperties()
        {
            var designerProperties = Type.GetType("System.ComponentModel.DesignerProperties, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            var dependencyObject = Type.GetType("System.Windows.DependencyObject, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            if (designerProperties == null || dependencyObject == null)
            {
                return false;
            }

            return (bool)designerProperties.GetMethod("GetIsInDesignMode").Invoke(null, new[] { Activator.CreateInstance(dependencyObject) });
        }
    }
}
