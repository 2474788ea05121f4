// Stand-in for Fusion, Tekla's MVVM base (not served by any registry). A plain ViewModel: property change
// notice, SetValue in the two forms FenraVik calls, and Initialize run once when the Host is given.
// The Host's message dialog prints the message.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Fusion
{
    public class Host
    {
        public HostUI UI { get; } = new HostUI();
    }

    public class HostUI
    {
        public void ShowMessageDialog(string message) => Console.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandHandlerAttribute : Attribute
    {
    }

    public class ViewModel : INotifyPropertyChanged
    {
        private Host _host;
        private bool _initialized;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The first Host given runs Initialize.</summary>
        public Host Host
        {
            get => _host;
            set
            {
                _host = value;
                if (value == null || _initialized)
                    return;
                _initialized = true;
                Initialize();
            }
        }

        public void RaisePropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void Initialize()
        {
        }

        /// <summary>Sets the field and raises the change only where the value changed.</summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected bool SetValue<T>(ref T field, T value, Expression<Func<T>> property) =>
            SetValue(ref field, value, ((MemberExpression)property.Body).Member.Name);
    }
}
