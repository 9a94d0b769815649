/*
 * Static WPF helpers for walking visual and logical trees, detaching an element from its parent,
 * looking up application resources and styles, clamping sizes, testing binding values and adding
 * or removing routed-event handlers on both UIElement and ContentElement. The HTML TextBlock
 * overloads form a chain. The WithAction and WithGoToAction forms wrap the link text in an anchor
 * and call the name/action overload. That overload builds a one-entry dictionary for the
 * dictionary overload, which renders the markup through VTHelper and wires link clicks to the
 * actions.
 */
using alroVel;
using alroVel.Collections;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Controls;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Settings;
using System.Windows.Data;

namespace EvriNia.Helper
{
    public static class UIHelper
	{
		/// <summary>
		/// False gives Collapsed rather than Hidden, so the element takes no layout space.
		/// </summary>
		public static Visibility BoolToVisibility(bool b) => b ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Walks up one parent at a time, preferring the visual parent and falling back to the
        /// logical parent for non-visual nodes or visuals without one; returns null once neither
        /// exists.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject current, string name = null)
            where T : class
        {
            var parent = (current is Visual || current is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetParent(current) : null;
            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(current);
                if (parent == null)
                    return null;
            }
            if ((parent is T))
            {
                // With a name given, only a FrameworkElement whose Name matches is returned; other
                // ancestors of type T are passed over and the walk continues.
                if (name == null || GetName(parent) == name)
                    return parent as T;
            }
            return TryFindParent<T>(parent, name);
        }
        public static IEnumerable<DependencyObject> VisualTreeChildren(DependencyObject current)
        {
            if (current == null)
                yield break;
            // Lazy and one level deep; a null node yields nothing.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                yield return VisualTreeHelper.GetChild(current, i);
        }

        public static IEnumerable<DependencyObject> VisualTreeDescendants(DependencyObject current)
        {
            if (current == null)
                yield break;

            // Depth-first pre-order: a root with children A (which has child B) and C yields A, B,
            // C.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
            {
                var child = VisualTreeHelper.GetChild(current, i);
                yield return child;
                foreach (var item in VisualTreeDescendants(child))
                    yield return item;
            }
        }

        public static Window GetWindow(this DependencyObject dependencyObject)
        {
            return dependencyObject != null ? Window.GetWindow(dependencyObject) : null;
        }

        static String GetName(DependencyObject d)
        {
            var fe = d as FrameworkElement;
            if (fe != null) return fe.Name;
            return null;
        }

        /// <summary>
        /// Detaches fe from its logical parent. A null fe or one without a parent is a no-op; a
        /// parent that is not a ContentControl, Panel or Decorator raises ArgumentException.
        /// </summary>
        public static void RemoveFromParent(FrameworkElement fe)
        {
            if (fe == null)
                return;
            var p = fe.Parent;
            if (p == null)
                return;
            var oldParentCC = fe.Parent as ContentControl;
            if (oldParentCC != null)
            {
                // Clears the whole Content, which is taken to be fe itself.
                oldParentCC.Content = null;
                return;
            }
            var oldParentPanel = p as Panel;
            if (oldParentPanel != null)
            {
                oldParentPanel.Children.Remove(fe);
                return;
            }
            var oldParentDecorator = p as Decorator;
            if (oldParentDecorator != null)
            {
                oldParentDecorator.Child = null;
                return;
            }
            throw new ArgumentException("Unknown type of fe: " + fe.GetType());
        }

        public static TabItem FindTabItemByName(this TabControl tabControl, String name)
        {
            // Every item must be a TabItem or Cast throws; no match returns null.
            return tabControl.Items.Cast<TabItem>().FirstOrDefault(i => i.Name == name);
        }
        /// <summary>
        /// Looks only in Application.Current.Resources; a missing key, or a value of another type,
        /// throws ArgumentException.
        /// </summary>
        public static T GetResource<T>(String name)
        {
            object ob = Application.Current.Resources[name];
            if (ob == null) throw new ArgumentException("Resource not found, name=" + name);
            if (!(ob is T)) throw new ArgumentException("Resource is not of requested type " +
                "name=" + name + ", type=" + ob.GetType() + ", requested_type=" + typeof(T));
            return (T)ob;
        }
        /// <summary>
        /// Returns the element so calls can be chained.
        /// </summary>
        public static T ApplyStyle<T>(this T element, String styleName) where T : FrameworkElement
        {
            var style = GetResource<Style>(styleName);
            element.Style = style;
            return element;
        }
        /// <summary>
        /// Clamps def into [min, max]. If min exceeds max, min wins: min 30, max 20, def 25 gives
        /// Min(20,25)=20, then Max(30,20)=30.
        /// </summary>
        public static Double SizeBeween(Double def, Double min, Double max)
        {
            return Math.Max(min, Math.Min(max, def));
        }

        public static TextBlock CreateHtmlTextBlock(String html)
        {
            var textBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
            };
            VTHelper.SetHtmlText(textBlock, html);
            return textBlock;
        }
        /// <summary>
        /// Links that already have a NavigateUri keep their own navigation. Each remaining link
        /// gets a Click handler from actions keyed by its TargetName; links with no matching entry
        /// get no handler.
        /// </summary>
        public static TextBlock CreateHtmlTextBlock(String html, IReadOnlyDictionary<String, Action> actions = null)
        {
            var textBlock = CreateHtmlTextBlock(html);

            var hyperlinks = VTHelper.GetHyperlinks(textBlock.Inlines)
                .Where(h => h.NavigateUri == null).ToList();
            foreach (var link in hyperlinks)
            {
                string targetName = link.TargetName;
                var act = actions.GetValueOrDefault(targetName);
                if (act == null) continue;
                link.Click += (s, e) => act();
            }

            return textBlock;
        }
        public static TextBlock CreateHtmlTextBlock(String html, String targetName, Action action)
        {
            var actions = new Dictionary<String, Action>()
            {
                [targetName] = action,
            };
            return CreateHtmlTextBlock(html, actions);
        }
        public static TextBlock CreateHtmlTextBlockWithAction(String content, String link, Action action)
        {
            // The link text is wrapped in an anchor and joined to content with a space; the single
            // action is registered under the key "action".
            link = String.Format("<a href=\"#action\">{0}</a>", link);
            return CreateHtmlTextBlock(content + " " + link, "action", action);
        }
        public static TextBlock CreateHtmlTextBlockWithGoToAction(String content, String gotoLink, Action goToAction)
        {
            string link = String.Format("<a href=\"#action\">{0}</a>", gotoLink);
            // txtGoTo is a format string whose {0} receives the anchor markup.
            link = String.Format(Properties.Resources.txtGoTo, link);
            return CreateHtmlTextBlock(content + " " + link, "action", goToAction);
        }

        public static bool IsValueSet(object obj)
        {
            // Null, UnsetValue and DisconnectedSource all count as no value.
            if (obj == null || obj == DependencyProperty.UnsetValue || obj == BindingOperations.DisconnectedSource)
                return false;
            // Other instances of MS.Internal.NamedObject, matched by full type name, are logged as
            // errors and also count as no value.
            if (obj.GetType().FullName == "MS.Internal.NamedObject")
            {
                dravivioLogger.GetLogger(typeof(UIHelper)).Error("Unknown MS.Internal.NamedObject: " + obj);
                return false;
            }
            return true;
        }

        public static void AddHandler(DependencyObject d, RoutedEvent e, Delegate handler, bool handledEventsToo = false)
        {
            // Dispatches by type because the overload taking handledEventsToo is declared
            // separately on UIElement and ContentElement; any other DependencyObject raises
            // ArgumentException.
            if (d is UIElement)
                ((UIElement)d).AddHandler(e, handler, handledEventsToo);
            else if (d is ContentElement)
                ((ContentElement)d).AddHandler(e, handler, handledEventsToo);
            else
                throw new ArgumentException("Cannot AddHandler to type " + d.GetType());
        }

        public static void RemoveHandler(DependencyObject d, RoutedEvent e, Delegate handler, bool handledEventsToo = false)
        {
            // handledEventsToo is not used; the removal calls take only the event and the handler.
            if (d is UIElement)
                ((UIElement)d).RemoveHandler(e, handler);
            else if (d is ContentElement)
                ((ContentElement)d).RemoveHandler(e, handler);
            else
                throw new ArgumentException("Cannot RemoveHandler from type " + d.GetType());
        }
    }
}
