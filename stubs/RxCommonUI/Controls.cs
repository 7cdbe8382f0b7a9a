// Stand-in for the common WPF controls library (RxCommonUI): small working replacements of the
// controls and the message box that the plug-in's pages use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Valletra.WPF.Windows.Controls
{
    /// <summary>
    /// A whole number, 1 and up, typed in or stepped with the up and down buttons.
    /// </summary>
    public class NumericSpinner : UserControl
    {
        public static readonly DependencyProperty DecimalValueProperty = DependencyProperty.Register("DecimalValue", typeof(decimal), typeof(NumericSpinner), new FrameworkPropertyMetadata(1m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceDecimalValue));

        public NumericSpinner()
        {
            TextBox box = new TextBox();
            box.MinWidth = 32;
            Binding binding = new Binding("DecimalValue");
            binding.Source = this;
            box.SetBinding(TextBox.TextProperty, binding);

            RepeatButton up = new RepeatButton();
            up.Content = "+";
            up.Click += delegate { DecimalValue++; };
            RepeatButton down = new RepeatButton();
            down.Content = "-";
            down.Click += delegate { DecimalValue--; };

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.Children.Add(box);
            panel.Children.Add(up);
            panel.Children.Add(down);
            Content = panel;
        }

        public decimal DecimalValue
        {
            get { return (decimal)GetValue(DecimalValueProperty); }
            set { SetValue(DecimalValueProperty, value); }
        }

        private static object CoerceDecimalValue(DependencyObject spinner, object value)
        {
            return Math.Max(1m, Math.Floor((decimal)value));
        }
    }

    /// <summary>A text box that holds a file path.</summary>
    public class PathTextBox : TextBox
    {
        public PathTextBox()
        {
            MinWidth = 240;
        }
    }
}

namespace Valletra.WPF.Windows
{
    public static class MessageBoxWindow
    {
        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, button, image);
        }
    }
}
