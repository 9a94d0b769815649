// Stands in for Caliburn.Micro's Message.Attach: "[Event Loaded] = [Action Subscribe]; [Event Click] = [Action Open($dataContext)]",
// or "Open($dataContext)" on a button's or menu item's Click. The action is the public method of that name and
// number of parameters on the nearest DataContext up the tree that has one; the parameters $dataContext,
// $eventArgs and $source are the element's DataContext, the event's arguments and the element.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached("Attach", typeof(string), typeof(Message), new PropertyMetadata(null, Attach_Changed));

        private static readonly Regex MessageRegex = new Regex(
            @"^\s*(?:\[Event\s+(?<event>\w+)\]\s*=\s*\[Action\s+(?<action>[^\]]+)\]|(?<action>[^\[\]]+))\s*$");

        public static string GetAttach(DependencyObject element)
        {
            return (string)element.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject element, string value)
        {
            element.SetValue(AttachProperty, value);
        }

        private static void Attach_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            foreach (string message in ((string)e.NewValue ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match match = MessageRegex.Match(message);
                // Only buttons and menu items get a default event here (Click); any other element
                // without an [Event] part is logged and skipped, unlike Caliburn.Micro, which has
                // default events for many more controls, such as TextChanged for a TextBox.
                string eventName = match.Groups["event"].Success ? match.Groups["event"].Value
                    : d is ButtonBase || d is MenuItem ? "Click" : null;
                EventInfo eventInfo = eventName == null ? null : d.GetType().GetEvent(eventName);
                if (!match.Success || eventInfo == null)
                {
                    LogManager.GetLog(typeof(Message)).Warn("Message {0} not attached to {1}.", message, d);
                    continue;
                }
                // No Can<Method> guard enables or disables the element here, as Caliburn.Micro's
                // action messages do.
                var trigger = new Trigger(d, match.Groups["action"].Value);
                eventInfo.AddEventHandler(d, Delegate.CreateDelegate(eventInfo.EventHandlerType, trigger, Trigger.OnEventMethod));
            }
        }

        private sealed class Trigger
        {
            public static readonly MethodInfo OnEventMethod = typeof(Trigger).GetMethod(nameof(OnEvent));

            private readonly DependencyObject _element;
            private readonly string _methodName;
            private readonly string[] _parameters;

            public Trigger(DependencyObject element, string action)
            {
                _element = element;
                int open = action.IndexOf('(');
                _methodName = (open < 0 ? action : action.Substring(0, open)).Trim();
                _parameters = open < 0 ? new string[0]
                    : action.Substring(open + 1).TrimEnd(')', ' ').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }

            public void OnEvent(object sender, EventArgs e)
            {
                for (DependencyObject current = _element; current != null;
                     current = (current is Visual ? VisualTreeHelper.GetParent(current) : null) ?? LogicalTreeHelper.GetParent(current))
                {
                    object target = (current as FrameworkElement)?.DataContext;
                    MethodInfo method = FindMethod(target);
                    if (method == null)
                    {
                        continue;
                    }
                    try
                    {
                        method.Invoke(target, Array.ConvertAll(_parameters, p => Parameter(p.Trim(), e)));
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                    return;
                }
                LogManager.GetLog(typeof(Message)).Warn("No target for action {0}.", _methodName);
            }

            private MethodInfo FindMethod(object target)
            {
                if (target == null)
                {
                    return null;
                }
                foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.Name == _methodName && method.GetParameters().Length == _parameters.Length)
                    {
                        return method;
                    }
                }
                return null;
            }

            private object Parameter(string parameter, EventArgs e)
            {
                switch (parameter.ToLowerInvariant())
                {
                    case "$datacontext":
                        return (_element as FrameworkElement)?.DataContext;
                    case "$eventargs":
                        return e;
                    case "$source":
                        return _element;
                    default:
                        // Any other parameter goes through as its raw string, unlike
                        // Caliburn.Micro, which coerces literals to the method's parameter types;
                        // here a non-string parameter makes Invoke throw ArgumentException.
                        return parameter;
                }
            }
        }
    }
}
