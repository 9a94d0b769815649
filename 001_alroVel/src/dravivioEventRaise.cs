/*
 * Provides base classes that route event raising through one switch and add property-change
 * notification on top of weak events. All raising goes through CallEvent, which does nothing while
 * IsNotifying is false or the event has no handlers. The notificator adds an expression-based way
 * to name the property and a Set helper that assigns and notifies only on a real change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace alroVel
{
    /// <summary>
    /// Every event raiser need to inherit from this class so the event raising can be stopped in one place.
    /// </summary>
    public abstract class dravivioEventRaiser
    {
        public dravivioEventRaiser()
        {
            this.IsNotifying = true;
        }

        /// <summary>
        /// XmlIgnore keeps this switch out of serialized data, so a deserialized object starts with
        /// notifications on from the constructor.
        /// </summary>
        [XmlIgnore]
        public bool IsNotifying { get; set; }

        protected void CallEvent(dravivioIWeakEvent theEvent, object[] args)
        {
            if (IsNotifying && theEvent != null)
            {
                theEvent.Call(args);
            }
        }

        /// <summary>
        /// The overloads only pack their arguments into the array the weak event expects.
        /// </summary>
        protected void CallEvent(dravivioIWeakEvent theEvent)
        {
            CallEvent(theEvent, new object[0]);
        }

        protected void CallEvent(dravivioIWeakEvent theEvent, object arg1)
        {
            CallEvent(theEvent, new object[] { arg1 });
        }

        protected void CallEvent(dravivioIWeakEvent theEvent, object arg1, object arg2)
        {
            CallEvent(theEvent, new object[] { arg1, arg2 });
        }

        protected void CallEvent(dravivioIWeakEvent theEvent, object arg1, object arg2, object arg3)
        {
            CallEvent(theEvent, new object[] { arg1, arg2, arg3 });
        }
    }

    public abstract class dravivioPropertyChangeNotificator : dravivioEventRaiser, INotifyPropertyChanged
    {
        dravivioWeakEvent<PropertyChangedEventHandler> _PropertyChanged;

        /// <summary>
        /// Handlers are held by the weak event, not a normal delegate field, and are invoked
        /// through CallEvent so the IsNotifying switch applies.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected virtual void OnPropertyChanged([CallerMemberName]string name = null) 
        {
            this.CallEvent(_PropertyChanged, this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Takes the property name from a lambda, for example () =&gt; Speed gives "Speed". A body
        /// that is not a member access, such as () =&gt; a + b, throws ArgumentException.
        /// </summary>
        protected virtual void OnPropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> selectorExpression)
        {
            if (selectorExpression == null)
            {
                throw new System.ArgumentNullException("selectorExpression");
            }
            var body = selectorExpression.Body as System.Linq.Expressions.MemberExpression;
            if (body == null)
            {
                throw new System.ArgumentException("The body must be a member expression");
            }

            OnPropertyChanged(body.Member.Name);
        }

        /// <summary>
        /// Equal values return false with no event. Otherwise the field is assigned before the
        /// event is raised, so handlers read the new value. With IsNotifying off, the field still
        /// changes but no event is raised.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName]string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }


}
