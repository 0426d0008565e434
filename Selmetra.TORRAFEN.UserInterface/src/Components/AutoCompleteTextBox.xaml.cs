using System;
using System.Collections.ObjectModel;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using System.Timers;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Interaction logic for AutoCompleteTextBox.xaml
    /// </summary>
    public partial class AutoCompleteTextBox : Canvas
    {
        VisualCollection controls;
        TextBox textBox;
        ComboBox comboBox;

        ObservableCollection<AutoCompleteEntry> autoCompletionList;

        Timer keypressTimer;

        // When autocompleting, the control will generate events that you may want to suppress handling... e.g.
        // if you handle the keydown event, you may get a callback where the keyboard callback involves the
        // auto completion.  This boolean flag allows this to be detected
        bool insertText;

        // how long to wait on the keypresses to have stopped
        int delayTime;

        // the size of the string in the text box that should be matched before attempting an autocomplete.  
        // This allows for single character strings to not callout to the autocomplete subsystem
        int searchThreshold;

        /// <summary>
        /// Constructor.
        /// </summary>
        public AutoCompleteTextBox()
        {
            // The text box and the combo box are hosted as visual children of this Canvas. Both
            // fill the whole area.
            controls = new VisualCollection(this);

            InitializeComponent();

            autoCompletionList = new ObservableCollection<AutoCompleteEntry>();

            // Suggestions need at least 2 characters. With a delayTime of 0, the search runs
            // synchronously on every change.
            searchThreshold = 2;

            maxLength = 260;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // OnTimedEvent goes through the dispatcher.
            keypressTimer = new Timer();
            keypressTimer.Elapsed += OnTimedEvent;

            comboBox = new ComboBox()
            {
                IsSynchronizedWithCurrentItem = true,
                IsTabStop = false
            };

            comboBox.SelectionChanged += ComboBox_SelectionChanged;

            textBox = new TextBox();
            textBox.TextChanged += TextBox_TextChanged;
            textBox.VerticalContentAlignment = VerticalAlignment.Center;

            // Add controls - the hit testing will fall right through this.
            controls.Add(comboBox);
            // Added last so it draws over the combo box, leaving the combo's drop-down list as the
            // visible part.
            controls.Add(textBox);
        }

        #region Public Properties

        private int maxLength;

        /// <summary>
        /// Enforced only by truncating in TextBox_TextChanged. Lowering it does not trim the
        /// current text until the next change.
        /// </summary>
        public int MaxLength
        {
            get => maxLength;
            set => maxLength = value;
        }

        /// <summary>
        /// Bindable front for Text. Changes flow from AutoText into the text box only; typed text
        /// is not written back.
        /// </summary>
        public string AutoText
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Get/Set text
        /// </summary>
        public string Text
        {
            get { return textBox.Text; }
            set
            {
                // Marks the coming TextChanged as programmatic so it does not start a search.
                insertText = true;
                textBox.Text = value;
            }
        }

        /// <summary>
        /// Amount of time after keystroke to delay auto complete.  Only moves to the autocomplete when the time is elapsed
        /// </summary>
        public int DelayTime
        {
            get { return delayTime; }
            set { delayTime = value; }
        }

        public int Threshold
        {
            get { return searchThreshold; }
            set { searchThreshold = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Autocomplete item clear
        /// </summary>
        public void ClearItems()
        {
            autoCompletionList.Clear();
        }

        /// <summary>
        /// Autocomplete items add - empty strings are skipped
        /// </summary>
        /// <param name="items"></param>
        public void AddItems(string[] items)
        {
            foreach (string item in items)
            {
                // Null keywords make the entry match on its own display name.
                if ((item != null) && (item.Length > 0))
                    autoCompletionList.Add(new AutoCompleteEntry(item, null));
            }
        }

        public void AddItem(AutoCompleteEntry entry)
        {
            autoCompletionList.Add(entry);
        }
        #endregion

        #region Public Overridden Methods

        // ensure controls fill rect they have
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            textBox.Arrange(new Rect(arrangeSize));
            comboBox.Arrange(new Rect(arrangeSize));
            return base.ArrangeOverride(arrangeSize);
        }

        // Interface for accessing controls for base class
        protected override int VisualChildrenCount
        {
            get { return controls.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return controls[index];
        }
        #endregion

        #region Private Methods.
        /// <summary>
        /// Registered property
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("AutoText", typeof(string), typeof(AutoCompleteTextBox),
            new PropertyMetadata(null, OnItemsPropertyChanged));

        /// <summary>
        /// PropertyChanged delegate for AutoText
        /// Updates the AutoText and syncs it to the CurrentText
        /// </summary>        
        private static void OnItemsPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBox box = d as AutoCompleteTextBox;
            if (box != null)
            {
                box.Text = box.AutoText;
            }
        }

        /// <summary>
        /// When a combo box item is selected, when the user scrolls through
        /// the items. Set the text in the combobox to this value
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox.SelectedItem != null)
            {
                // Keeps the text written from the selection from starting a new search that would
                // rebuild the list being selected from.
                insertText = true;
                // Every item is a ComboBoxItem created in TextChanged, so the cast holds.
                ComboBoxItem item = (ComboBoxItem)comboBox.SelectedItem;
                textBox.Text = item.Content.ToString();
            }
        }

        /// <summary>
        /// Thread signalling did timeout occurr - Note that this is being
        /// executed on a Threadpool thread, so where you update display elements
        /// you'll have to call the dispatcher
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Stopped first so each pause in typing triggers one search. The search touches
            // controls, so it is marshalled to the UI thread.
            keypressTimer.Stop();
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new TextChangedCallback(TextChanged));
        }

        /// <summary>
        /// TextBox text changed - either from autocompletion or user changing the text
        /// You'll want to ignore autocompletion events in a couple of places, so 
        /// there's a suppress boolean.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // ensure the max length is valid if the control was extended beyond max by whatver means
            if (textBox.Text.Length > MaxLength)
            {
                // Assigning Text raises this handler again re-entrantly. That nested call finds
                // the length within the limit.
                textBox.Text = textBox.Text.Substring(0, maxLength);
                textBox.CaretIndex = MaxLength;
            }

            if (insertText)
            {
                insertText = false;
            }
            else
            {
                if (delayTime > 0)
                {
                    // Setting Interval on a running timer restarts its count, so every keystroke
                    // pushes the search back by delayTime milliseconds.
                    keypressTimer.Interval = delayTime;
                    keypressTimer.Start();
                }
                else
                {
                    TextChanged();
                }
            }
        }


        /// <summary>
        /// Called when the user has stopped typing for the desired interval - this then
        /// executes an autosearch
        /// </summary>
        private void TextChanged()
        {
            // lazily throw any exception away
            try
            {
                comboBox.Items.Clear();
                if (textBox.Text.Length >= this.searchThreshold)
                {
                    foreach (AutoCompleteEntry entry in autoCompletionList)
                    {
                        foreach (string KeyString in entry.KeywordStrings)
                        {
                            // Case-insensitive prefix match on any keyword, e.g. "ab" matches
                            // "Abc". The break adds each entry at most once.
                            if (KeyString.StartsWith(textBox.Text, StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                ComboBoxItem item = new ComboBoxItem() { Content = entry.ToString() };
                                comboBox.Items.Add(item);
                                break;
                            }
                        }
                    }

                    // Opens the list only when something matched, and closes it otherwise.
                    comboBox.IsDropDownOpen = comboBox.HasItems;
                }
                else
                {
                    comboBox.IsDropDownOpen = false;
                }
            }
            catch
            {

            }
        }

        // delegate used to callback to the UI thread from the ThreadPool thread
        private delegate void TextChangedCallback();

        #endregion
    }
}
