// Stand-in for the maker's NormeRex.Desktop.XmlEditor: a text editor for XML that reports whether it is well formed.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace NormeRex.Desktop.XmlEditor
{
    public class XmlEditorControl : UserControl
    {
        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(TextChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(XmlEditorControl));

        private readonly TextBox _editor = new TextBox
        {
            AcceptsReturn = true,
            AcceptsTab = true,
            FontFamily = new FontFamily("Consolas"),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        public XmlEditorControl()
        {
            this.Content = _editor;
            _editor.TextChanged += (sender, e) => this.RaiseEvent(new RoutedEventArgs(TextChangedEvent, this));
        }

        /// <summary>Raised when the text changes.</summary>
        public event RoutedEventHandler TextChanged
        {
            add => this.AddHandler(TextChangedEvent, value);
            remove => this.RemoveHandler(TextChangedEvent, value);
        }

        /// <summary>Gets or sets the XML text.</summary>
        public string XmlText
        {
            get => _editor.Text;
            set => _editor.Text = value ?? string.Empty;
        }

        /// <summary>Returns the errors that keep the text from being well-formed XML.</summary>
        public List<string> ValidateXml()
        {
            var errors = new List<string>();
            try
            {
                new XmlDocument().LoadXml(this.XmlText);
            }
            catch (XmlException e)
            {
                errors.Add(e.Message);
            }
            return errors;
        }
    }
}
