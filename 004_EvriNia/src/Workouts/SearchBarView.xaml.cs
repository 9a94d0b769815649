/*
 * Code-behind for the search bar control; its constructor only loads the XAML content, and the
 * class adds no logic of its own.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Interaction logic for SearchBarView.xaml
    /// </summary>
    public partial class SearchBarView : UserControl
    {
        public SearchBarView()
        {
            this.InitializeComponent();
        }
    }
}
