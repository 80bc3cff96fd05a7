using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace FatturaElettronicaCommon
{
    /// <summary>
    /// Base of the bindable models. Properties are named by a lambda, for example
    /// GetValue(() => Anno), and the values kept through SetValue are stored by property name.
    /// </summary>
    public abstract class NotifyUIBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nomeProprieta(property)));
        }

        /// <summary>
        /// A property never set gives the default value of its type.
        /// </summary>
        protected T GetValue<T>(Expression<Func<T>> property)
        {
            object value;
            return _values.TryGetValue(nomeProprieta(property), out value) ? (T)value : default(T);
        }

        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            _values[nomeProprieta(property)] = value;
        }

        private static string nomeProprieta<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
