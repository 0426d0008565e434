/*
 * A text box with a suggestion drop-down: typing filters a list of AutoCompleteEntry items by
 * keyword prefix and shows the matching display names in a ComboBox that sits under the TextBox.
 * The TextBox's TextChanged handler first trims input to MaxLength. It then runs the search at
 * once, or, when DelayTime is positive, from a timer whose callback is sent back to the
 * dispatcher. Text set by code (the Text setter, the AutoText property, picking a suggestion)
 * raises the insertText flag, so the TextChanged that follows skips one search.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public partial class AutoCompleteTextBox : Canvas
    {
        /// <summary>
        /// Signature used to queue TextChanged on the dispatcher from the timer thread.
        /// </summary>
        private delegate void TextChangedCallback();

        /// <summary>
        /// Holds the two child visuals. VisualChildrenCount and GetVisualChild expose them to WPF
        /// in this order, so the TextBox, added last, renders above the ComboBox.
        /// </summary>
        VisualCollection controls;

        public AutoCompleteTextBox()
        {
            controls = new VisualCollection(this);
            this.InitializeComponent();

            this.autoCompletionList = new ObservableCollection<AutoCompleteEntry>();
            this.keypressTimer = new System.Timers.Timer();
            this.keypressTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedEvent);
            // Defaults: a search needs at least 2 typed characters, and text is cut at 260
            // characters. DelayTime stays 0, so searches run synchronously until it is set.
            this.searchThreshold = 2;
            this.maxLength = 260;

            // Not a tab stop, so keyboard focus moves through the TextBox only, while the ComboBox
            // just carries the list of suggestions.
            this.comboBox = new ComboBox
            {
                IsSynchronizedWithCurrentItem = true,
                IsTabStop = false
            };

            this.comboBox.SelectionChanged += new SelectionChangedEventHandler(this.ComboBox_SelectionChanged);

            this.textBox = new TextBox();

            this.textBox.TextChanged += new TextChangedEventHandler(this.TextBox_TextChanged);
            this.textBox.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            this.controls.Add(this.comboBox);
            this.controls.Add(this.textBox);
        }

        int maxLength;

        public int MaxLength
        {
            get { return this.maxLength; }
            set { this.maxLength = value; }
        }

        /// <summary>
        /// Registered under the name AutoText, with a null default. Every change is copied into
        /// Text by OnItemsPropertyChanged, and that assignment counts as an insert, so it does not
        /// start a search.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("AutoText", typeof(string), typeof(AutoCompleteTextBox), new PropertyMetadata(null, OnItemsPropertyChanged));
        
        public string AutoText
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Text
        {
            get { return this.textBox.Text; }
            set
            {
                this.insertText = true;
                this.textBox.Text = value;
            }
        }

        /// <summary>
        /// One-shot flag: set just before a programmatic text assignment and cleared by the next
        /// TextBox_TextChanged, which then skips the search.
        /// </summary>
        private bool insertText;
        int delayTime;

        /// <summary>
        /// Milliseconds to wait after a keystroke before searching; 0 or less searches immediately.
        /// </summary>
        public int DelayTime
        {
            get { return delayTime; }
            set
            {
                delayTime = value;
            }
        }

        int searchThreshold;

        public int Threshold
        {
            get { return searchThreshold; }
            set { searchThreshold = value; }
        }

        protected override int VisualChildrenCount
        {
            get { return this.controls.Count; }
        }

        public void ClearItems()
        {
            this.autoCompletionList.Clear();
        }

        /// <summary>
        /// Skips null and empty strings. Each entry is built with a null keyword array, so its
        /// display name becomes its only keyword (see KeywordStrings).
        /// </summary>
        public void AddItems(string[] items)
        {
            foreach (var i in items)
            {
                if (i == null || i.Length == 0)
                    continue;

                this.autoCompletionList.Add(new AutoCompleteEntry(i, null));
            }
        }

        public void AddItem(AutoCompleteEntry entry)
        {
            this.autoCompletionList.Add(entry);
        }

        ComboBox comboBox;
        TextBox textBox;
        ObservableCollection<AutoCompleteEntry> autoCompletionList;

        System.Timers.Timer keypressTimer;

        /// <summary>
        /// Both children are laid out over the same full rectangle, so the TextBox covers the
        /// ComboBox and the suggestion list opens from the same bounds.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            this.textBox.Arrange(new Rect(arrangeSize));
            this.comboBox.Arrange(new Rect(arrangeSize));
            return base.ArrangeOverride(arrangeSize);
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.controls[index];
        }

        private static void OnItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox act = d as AutoCompleteTextBox;
            if (act != null)
                act.Text = act.AutoText;
        }

        /// <summary>
        /// Copies the chosen suggestion's text into the TextBox as an insert, so choosing does not
        /// trigger a new search. The null check covers selection changes that leave nothing
        /// selected.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboBox.SelectedItem != null)
            {
                this.insertText = true;
                var item = (ComboBoxItem)this.comboBox.SelectedItem;
                this.textBox.Text = item.Content.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the suggestion list from scratch on each call, comparing case-insensitively in
        /// the current culture. Example with threshold 2: typing "ab" matches an entry whose
        /// keyword is "Abc" and adds one item showing its display name, while typing "a" clears the
        /// list and closes the drop-down.
        /// </summary>
        private void TextChanged()
        {
            try
            {
                this.comboBox.Items.Clear();

                if (this.textBox.Text.Length >= this.searchThreshold)
                {
                    foreach (AutoCompleteEntry entry in this.autoCompletionList)
                    {
                        // Each entry contributes at most one item: the break stops at the first of
                        // its keywords that starts with the typed text.
                        foreach (string key in entry.KeywordStrings)
                        {
                            if (key.StartsWith(this.textBox.Text, StringComparison.CurrentCultureIgnoreCase))
                            {
                                ComboBoxItem item = new ComboBoxItem
                                {
                                    Content = entry.ToString()
                                };
                                this.comboBox.Items.Add(item);
                                break;
                            }
                        }
                    }
                    // The drop-down opens only when at least one entry matched.
                    this.comboBox.IsDropDownOpen = this.comboBox.HasItems;
                }
                else
                {
                    this.comboBox.IsDropDownOpen = false;
                }
            }
            catch{}
        }

        /// <summary>
        /// Runs on a timer thread. Stopping the timer makes the delay fire once, and BeginInvoke
        /// moves the search onto the UI thread that owns the controls.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            this.keypressTimer.Stop();
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TextChangedCallback(TextChanged));
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input longer than MaxLength is cut back and the caret is placed at the end.
            // Assigning Text here raises TextChanged again before this call continues.
            if (this.textBox.Text.Length > this.MaxLength)
            {
                this.textBox.Text = this.textBox.Text.Substring(0, this.maxLength);
                this.textBox.CaretIndex = this.MaxLength;
            }
            
            // A programmatic change consumes the flag and skips the search; only typed changes
            // reach the timer or the direct search.
            if (this.insertText)
            {
                this.insertText = false;
            }
            else
            {
                if (this.delayTime > 0)
                {
                    this.keypressTimer.Interval = this.delayTime;
                    this.keypressTimer.Start();
                }
                else
                {
                    this.TextChanged();
                }
            }
        }
    }

    /// <summary>
    /// Suggestion item: DisplayName is what the list shows and what ToString returns, and
    /// KeywordStrings are the prefixes matched against typed text.
    /// </summary>
    public class AutoCompleteEntry
    {
        private string[] keywordStrings;

        public AutoCompleteEntry(string name, params string[] keywords)
        {
            this.displayString = name;
            this.keywordStrings = keywords;
        }

        public string[] KeywordStrings
        {
            // With no keywords given, the display name alone is used. It is cached on first read,
            // so a later DisplayName change does not alter the keywords.
            get { return this.keywordStrings ?? (this.keywordStrings = new[] { this.displayString }); }
        }

        private string displayString;

        public string DisplayName
        {
            get { return this.displayString; }
            set { this.displayString = value; }
        }

        public override string ToString()
        {
            return displayString;
        }
    }
}
