// Stand-in for MvvmLightLibs (GalaSoft.MvvmLight, not served here): only the members the Manager calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight
{
    /// <summary>An object that raises PropertyChanged.</summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }

        public virtual void RaisePropertyChanged(string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            this.RaisePropertyChanged(GetPropertyName(propertyExpression));
        }
    }

    /// <summary>The base of the view models.</summary>
    public abstract class ViewModelBase : ObservableObject
    {
        /// <summary>Gets whether the view model runs inside a designer.</summary>
        public bool IsInDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }
}

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>A command that runs an action.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();
    }

    /// <summary>A command that runs an action with its parameter.</summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }
}

namespace GalaSoft.MvvmLight.CommandWpf
{
    /// <summary>The WPF command that runs an action.</summary>
    public class RelayCommand : Command.RelayCommand
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(execute, canExecute)
        {
        }
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    /// <summary>Keeps the dispatcher of the UI thread.</summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>Keeps the dispatcher of the calling (UI) thread.</summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }
    }
}
