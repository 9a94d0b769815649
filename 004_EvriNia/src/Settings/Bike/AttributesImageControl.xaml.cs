/*
 * Shows one icon for each of four fixed attributes and shows or hides each one to match the
 * attribute collection set as DataContext. The constructor builds all the icons once. Each
 * DataContext change moves the ItemAdded and ItemRemoved subscriptions from the old collection to
 * the new one and recomputes visibility. Every later add or remove on that collection recomputes
 * it again through the same ReinitImages path.
 */
using alroVel;
using alroVel.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using EvriNia.Controls.Converters;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for AttributesImageControl.xaml
    /// </summary>
    public partial class AttributesImageControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Maps each attribute to its icon so visibility updates can find it; it is filled in the
        /// constructor and not changed afterwards.
        /// </summary>
        private Dictionary<dravivioAttribute, Path> _icons = new Dictionary<dravivioAttribute, Path>(4);

        public AttributesImageControl()
        {
            InitializeComponent();

            // The order of this array is the order in which the icons are added to the panel.
            foreach (dravivioAttribute attr in new dravivioAttribute[] { 
                dravivioAttribute.Heartrate, dravivioAttribute.Speed,
                dravivioAttribute.Cadence, dravivioAttribute.Power })
            {
                var icon = CreateIcon(attr);
                _icons.Add(attr, icon); 
                panel.Children.Add(icon);
            }

            DataContextChanged += AttributesImageControl_DataContextChanged;
        }

        private Path CreateIcon(dravivioAttribute attr)
        {
            Path path = new Path();
            dravivioAttributeConverter.PresetPath(path, attr);

            path.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            path.Margin = new Thickness(3, 0, 3, 0);

            return path;
        }

        private void AttributesImageControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            dravivioCollectionNotificator<dravivioAttribute> attrs = e.OldValue as dravivioCollectionNotificator<dravivioAttribute>;

            // Detaching from the old collection stops a replaced DataContext from still triggering
            // updates on this control.
            if (attrs != null)
            {
                attrs.ItemAdded -= AttributeNotificator_ItemsChanged;
                attrs.ItemRemoved -= AttributeNotificator_ItemsChanged;
            }

            attrs = e.NewValue as dravivioCollectionNotificator<dravivioAttribute>;

            if (attrs != null)
            {
                attrs.ItemAdded += AttributeNotificator_ItemsChanged;
                attrs.ItemRemoved += AttributeNotificator_ItemsChanged;
            }

            ReinitImages();
        }

        private void ReinitImages()
        {
            IEnumerable<dravivioAttribute> attrsEnum = DataContext as IEnumerable<dravivioAttribute>;
            // When DataContext is not an attribute sequence, the icons keep whatever visibility
            // they had.
            if (attrsEnum == null) { return; }

            List<dravivioAttribute> attributes = attrsEnum.SafeToList();

            foreach (var i in _icons)
            {
                bool vis = attributes.Contains(i.Key);
                // Hidden rather than Collapsed keeps each icon's space in the layout, so the
                // remaining icons do not shift when one disappears.
                i.Value.Visibility = vis ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void AttributeNotificator_ItemsChanged(object sender, EventArgs e)
        {
            ReinitImages();
        }
    }
}
