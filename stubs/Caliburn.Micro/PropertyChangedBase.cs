// Stands in for Caliburn.Micro's PropertyChangedBase: change notification raised on the UI thread.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            // Raised every time in this stub; Caliburn.Micro's PropertyChangedBase skips the event
            // while its IsNotifying property is false.
            Execute.OnUIThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            NotifyOfPropertyChange(member.Member.Name);
        }

        /// <summary>Tells the bindings that every property changed.</summary>
        public void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }
    }
}
