using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;

namespace Selmetra.TORRAFEN.TranslationControl
{
    /// <summary>
    /// Texts by language and id, read from the translation file: one Text element per id, with
    /// one attribute per language id, e.g. &lt;Text Id="Setup" ENU="Setup" GER="Einstellung" /&gt;.
    /// An id without a text in the selected language is returned as it is.
    /// </summary>
    public class TranslationControl : ITranslationControl
    {
        private readonly Dictionary<string, Dictionary<string, string>> textsByLanguage =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public string LanguageId { get; set; }

        /// <summary>
        /// A relative file name is taken from the program's folder. Returns false when the file
        /// can't be read or holds no text for the language.
        /// </summary>
        public bool LoadTranslation(string fileName, string languageId)
        {
            LanguageId = languageId;
            textsByLanguage.Clear();

            string path = fileName.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            }

            if (!File.Exists(path))
            {
                return false;
            }

            foreach (XElement text in XDocument.Load(path).Root.Elements("Text"))
            {
                string id = (string)text.Attribute("Id");
                foreach (XAttribute language in text.Attributes().Where(a => a.Name.LocalName != "Id"))
                {
                    if (!textsByLanguage.TryGetValue(language.Name.LocalName, out var texts))
                    {
                        texts = new Dictionary<string, string>();
                        textsByLanguage.Add(language.Name.LocalName, texts);
                    }
                    texts[id] = language.Value;
                }
            }

            return languageId != null && textsByLanguage.ContainsKey(languageId);
        }

        public string Translate(string line)
        {
            return TryTranslate(line, out string text) ? text : line;
        }

        /// <summary>
        /// Gives every named element under the control whose name has a text that text: the header
        /// of a group box, tab or menu item, the content of a label or button, the text of a text
        /// block.
        /// </summary>
        public void Translate(object userControl)
        {
            if (!(userControl is DependencyObject element))
            {
                return;
            }

            if (element is FrameworkElement frameworkElement && TryTranslate(frameworkElement.Name, out string text))
            {
                switch (element)
                {
                    case HeaderedContentControl headered:
                        headered.Header = text;
                        break;
                    case HeaderedItemsControl headeredItems:
                        headeredItems.Header = text;
                        break;
                    case ContentControl content:
                        content.Content = text;
                        break;
                    case TextBlock textBlock:
                        textBlock.Text = text;
                        break;
                }
            }

            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                Translate(child);
            }
        }

        private bool TryTranslate(string id, out string text)
        {
            text = null;
            return !string.IsNullOrEmpty(id)
                && LanguageId != null
                && textsByLanguage.TryGetValue(LanguageId, out var texts)
                && texts.TryGetValue(id, out text);
        }
    }
}
