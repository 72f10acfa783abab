/*
 * Gives the control three bindable inputs for its XAML: display text, a list of key/value pairs
 * for the tooltip, and a RelayCommand. None is registered with metadata, so each defaults to null,
 * and the wrappers only forward to the property system.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for TextTooltipControl.xaml
    /// </summary>
    public partial class TextTooltipControl : UserControl
    {
        /// <summary>
        /// List does not raise change notifications, so adding pairs to the same instance won't
        /// refresh bindings; assign a new list instead.
        /// </summary>
        public static readonly DependencyProperty TooltipInfoProperty = DependencyProperty.Register(nameof(TooltipInfo), typeof(List<KeyValuePair<string, string>>), typeof(TextTooltipControl));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextTooltipControl));
        public static readonly DependencyProperty ExecutionCommandProperty = DependencyProperty.Register(nameof(ExecutionCommand), typeof(RelayCommand), typeof(TextTooltipControl));

        public List<KeyValuePair<string, string>> TooltipInfo
        {
            get => (List<KeyValuePair<string, string>>)GetValue(TooltipInfoProperty);
            set => SetValue(TooltipInfoProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public RelayCommand ExecutionCommand
        {
            get => (RelayCommand)GetValue(ExecutionCommandProperty);
            set => SetValue(ExecutionCommandProperty, value);
        }

        public TextTooltipControl()
        {
            InitializeComponent();
        }
    }
}
