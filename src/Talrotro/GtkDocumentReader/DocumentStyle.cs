/*
 * Holds one WPF resource dictionary of styles, loaded from a XAML file chosen by the style name,
 * and looks styles up by key after an optional one-step key remap; the table transform adds a
 * remap, renders a cell, then deletes it.
 */
using System.Collections.Generic;
using System.Windows;

namespace Talrotro.GtkDocumentReader {
    internal class DocumentStyle {
        public void AddOverride(string oldstyle, string newstyle) {
            _styleOverrides[oldstyle] = newstyle;
        }
        public void DelOverride(string style) {
            if (_styleOverrides.ContainsKey(style))
                _styleOverrides.Remove(style);
        }
        public string StyleName {
            get {
                return _styleName;
            }
            set {
                _styleName = value;
                // For example "Style/style_help" loads
                // "/GtkDocumentReader;component/Style/style_help.xaml".
                _dict.Source = new System.Uri("/GtkDocumentReader;component/" + value + ".xaml",System.UriKind.Relative);
            }
        }
        private readonly ResourceDictionary _dict = new ResourceDictionary();
        private readonly Dictionary<string, string> _styleOverrides;
        private string _styleName = "";
        /// <summary>
        /// Setting StyleName here works because _dict is already created by its field initializer
        /// before the constructor body runs.
        /// </summary>
        public DocumentStyle(string styleName) {
            StyleName = styleName;
            _styleOverrides = new Dictionary<string, string>();
        }

        /// <summary>
        /// Remaps are applied once and not chained; the result is null when the final key is
        /// missing or holds something other than a Style.
        /// </summary>
        public Style GetStyle(string key) {
            if (_styleOverrides.ContainsKey(key))
                key = _styleOverrides[key];
            Style result = _dict[key] as Style;
            return result;
        }
    }
}
