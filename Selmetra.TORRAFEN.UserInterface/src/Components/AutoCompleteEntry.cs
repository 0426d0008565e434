namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// An entry of the autocomplete list with its display text and the keywords it matches.
    /// </summary>
    public class AutoCompleteEntry
    {
        private string[] keywordStrings;
        private string displayString;

        /// <summary>
        /// keywords is null when called as in AddItems, and KeywordStrings then falls back to the
        /// name.
        /// </summary>
        public AutoCompleteEntry(string name, params string[] keywords)
        {
            displayString = name;
            keywordStrings = keywords;
        }

        /// <summary>
        /// Keywords to match; the display text is used when none were given
        /// </summary>
        public string[] KeywordStrings
        {
            get
            {
                // Built on first read only, so renaming the entry afterwards does not change its
                // keywords.
                if (keywordStrings == null)
                    keywordStrings = new string[] { displayString };
                return keywordStrings;
            }
        }

        public string DisplayName
        {
            get { return displayString; }
            set { displayString = value; }
        }

        public override string ToString()
        {
            return displayString;
        }
    }
}
