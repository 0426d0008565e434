/*
 * Backs the settings page, taking values from and returning them to the shared setting control
 * reached through ViewModelLocator. The constructor fills the theme and screens-per-page choice
 * lists, loads the language list and default count, reads the remaining stored values, and then
 * wires the commands. Most edits stay in this view model's fields until Save copies them back and
 * calls ResaveSettings. There are two exceptions. A theme change is applied to the UI as soon as
 * the property changes, and a file compression pick is written straight to the app registry
 * entries. selectedlanguageOrg keeps the language as last loaded or saved, so Save can tell
 * whether the user changed it.
 */
using Selmetra.TORRAFEN.AppSettings;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.UserInterface.Model;
using Selmetra.TORRAFEN.UserInterface.Themes;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// Model view class for the Settings page
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase
    {
        private int languageSelectedIndex;
        private int defaultCountOfHarm;
        /// <summary>
        /// Kept as an int but exposed to the view as a string through DefaultCountOfHarm. It is
        /// loaded in ReadLanguageSettings and written back in Save.
        /// </summary>
        private string selectedLanguage;
        /// <summary>
        /// Language id as read from settings or as last saved. Save compares it with
        /// SelectedLanguage to decide on the warning dialog, then updates it.
        /// </summary>
        private string selectedlanguageOrg;
        private string selectedTheme;
        private string selectedSreensPerPageValue;
        /// <summary>
        /// Holds the stored screens-per-page value read in ReadSettings, and it is only used to
        /// seed SelectedSreensPerPageValue.
        /// </summary>
        private string selectedScreensPerPageSetting;
        private string printHeaderText;
        private string printFooterText;
        private string customLogoImagePath;
        private Visibility configurationVisibility = Visibility.Hidden;
        private ObservableCollection<string> themes = new ObservableCollection<string>();
        private ObservableCollection<Language> languages = new ObservableCollection<Language>();
        private ObservableCollection<string> screensPerPage = new ObservableCollection<string>();
        private readonly ILogger log = Log.ForContext<ConfigurationViewModel>();

        /// <summary>
        /// Constructor for the config model view class
        /// </summary>
        public ConfigurationViewModel()
        {
            // The choice lists are filled before ReadSettings sets the current theme and screens
            // value. ReadLanguageSettings also fills defaultCountOfHarm from the setting control.
            PopulateTheBoxes();
            ReadLanguageSettings();
            ReadSettings();

            LanguageSelectionChangedCommand = new RelayCommand<string>(LanguageSelectionChanged);
            NumScreensPerPageSelectionChangedCommand = new RelayCommand<string>(NumberScreensPerPageSelectionChanged);
            SaveCommand = new RelayCommand(Save);
            RunDBMaintananceCommand = new RelayCommand(RunDBMaintanance);
            LoadLogoCommand = new RelayCommand(LoadLogo);

            // There is one item per compression level. SelectedFileCompressionItem uses Single
            // against this collection, so the stored level must match exactly one of these three.
            FileCompressionItems = new ObservableCollection<ConfigurationFileCompressionItem>
            {
                new ConfigurationFileCompressionItem(CompressionLevel.None),
                new ConfigurationFileCompressionItem(CompressionLevel.BestSpeed),
                new ConfigurationFileCompressionItem(CompressionLevel.BestCompression)
            };
        }

        /// <summary>
        /// Command that fires when a language is selected
        /// </summary>
        public RelayCommand<string> LanguageSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Command that fires when the number of screens hsa changed
        /// </summary>
        public RelayCommand<string> NumScreensPerPageSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Button command for saving settings and navigating back home
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// Command for loading a logo
        /// </summary>
        public RelayCommand LoadLogoCommand { get; private set; }

        /// <summary>
        /// Button commend for running DB maintanance
        /// </summary>
        public RelayCommand RunDBMaintananceCommand { get; private set; }

        /// <summary>
        /// Selected language
        /// </summary>
        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                selectedLanguage = value;
                RaisePropertyChanged("SelectedLanguage");
            }
        }

        /// <summary>
        /// Selected UI theme
        /// </summary>
        public string SelectedTheme
        {
            get
            {
                return this.selectedTheme;
            }
            set
            {
                // Assigning the same name again does nothing, so the theme is not reapplied and
                // the menu is not notified a second time.
                if (this.selectedTheme != value)
                {
                    this.selectedTheme = value;
                    RaisePropertyChanged(nameof(SelectedTheme));
                    // The theme takes effect here, before any Save. Save only stores the selected
                    // name as ThemeSelected.
                    new ThemeAdapter().SetSelectedTheme(value);
                    ViewModelLocator.MenuStatic.OnThemeChanged();
                }
            }
        }

        /// <summary>
        /// Text that does not parse keeps the previous number, but the change is still raised so a
        /// bound box re-reads and shows it. For example, with 12 stored, "abc" leaves 12 and the
        /// box shows "12". TryParse accepts "-3", and no range is applied here.
        /// </summary>
        public string DefaultCountOfHarm
        {
            get
            {
                return defaultCountOfHarm.ToString();
            }
            set
            {
                if (int.TryParse(value, out int num))
                {
                    defaultCountOfHarm = num;
                }
                RaisePropertyChanged(nameof(DefaultCountOfHarm));
            }
        }

        /// <summary>
        /// Selected number of screens per page
        /// </summary>
        public string SelectedSreensPerPageValue
        {
            get { return selectedSreensPerPageValue; }
            set
            {
                selectedSreensPerPageValue = value;
                RaisePropertyChanged("ScreensPerPageValue");
            }
        }

        /// <summary>
        /// Index of the selected language
        /// </summary>
        public int LanguageSelectedIndex
        {
            get { return languageSelectedIndex; }
            set
            {
                languageSelectedIndex = value;
                RaisePropertyChanged(nameof(LanguageSelectedIndex));
            }
        }

        /// <summary>
        /// Collection of languages, consisting of id (LanguageID) and name (DisplayName)
        /// </summary>
        public ObservableCollection<Language> Languages { get { return languages; } }

        /// <summary>
        /// Collection of available 
        /// </summary>
        public ObservableCollection<ConfigurationFileCompressionItem> FileCompressionItems { get; set; }

        /// <summary>
        /// Has no backing field: it reads and writes AppRegistryEntries.FileCompression directly,
        /// so a pick takes effect without Save. Setting null, as a list may do when its selection
        /// clears, is ignored. The getter throws from Single if the stored level matches none of
        /// the three items.
        /// </summary>
        public ConfigurationFileCompressionItem SelectedFileCompressionItem
        {
            get
            {
                return FileCompressionItems.Single(i => i.CompressionLevel == AppSettings.AppSettings.AppRegistryEntries.FileCompression);
            }
            set
            {
                if (value != null)
                {
                    AppSettings.AppSettings.AppRegistryEntries.FileCompression = value.CompressionLevel;
                    RaisePropertyChanged(nameof(SelectedFileCompressionItem));
                }
            }
        }
        
        /// <summary>
        /// The themes of the application.
        /// </summary>
        public ObservableCollection<string> MyThemes
        {
            get
            {
                return themes;
            }
            set
            {               
                themes = value;
                RaisePropertyChanged("MyThemes");
            }
        }

        /// <summary>
        /// The number of screens of the application
        /// </summary>
        public ObservableCollection<string> MyScreensPerPage
        {
            get
            {
                return screensPerPage;
            }
            set
            {
                screensPerPage = value;
                RaisePropertyChanged("MyScreensPerPage");
            }
        }

        /// <summary>
        /// Header in reports
        /// </summary>
        public string PrintHeaderText
        {
            get { return printHeaderText; }
            set
            {
                printHeaderText = value;
                RaisePropertyChanged("PrintHeaderText");
            }
        }

        /// <summary>
        /// Footer in reports
        /// </summary>
        public string PrintFooterText
        {
            get { return printFooterText; }
            set
            {
                printFooterText = value;
                RaisePropertyChanged("PrintFooterText");
            }
        }

        /// <summary>
        /// Path to a custom image which should replace the Selmetra logo in report header
        /// </summary>
        public string CustomLogoImagePath
        {
            get { return customLogoImagePath; }
            set
            {
                // A null, empty or whitespace path is stored as null, meaning no custom logo. Save
                // turns null back into an empty string for the setting control. For example, "  "
                // becomes null here and is saved as "".
                customLogoImagePath = string.IsNullOrWhiteSpace(value)
                    ? null
                    : value;
                RaisePropertyChanged("CustomLogoImagePath");
            }
        }

        public Visibility ConfigurationVisibility
        {
            get { return configurationVisibility; }
            set
            {
                configurationVisibility = value;
                RaisePropertyChanged("ConfigurationVisibility");
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
        
        private void PopulateTheBoxes()
        {
            // Theme names are the theme file names without extension. GetSelectedTheme in
            // ReadSettings uses the same form, so the stored choice can match an entry in this
            // list.
            MyThemes = new ObservableCollection<string>(new ThemeAdapter().Themes.Select(b=>b.FileNameWithoutExtension));
            // Fixed choices held as strings, matching the string-typed ScreensPerPageValue in the
            // setting control.
            MyScreensPerPage = new ObservableCollection<string>() { "1", "2", "3" };
        }

        private void ReadSettings()
        {
            // Goes through the property rather than the field. Because selectedTheme starts as
            // null, any non-null stored name differs, so constructing this view model applies that
            // theme and notifies the menu.
            this.SelectedTheme = new ThemeAdapter().GetSelectedTheme().FileNameWithoutExtension;

            selectedScreensPerPageSetting = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue;
            SelectedSreensPerPageValue = (selectedScreensPerPageSetting);
            PrintHeaderText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText;
            PrintFooterText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText;
            CustomLogoImagePath = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath;
        }

        private void ReadLanguageSettings()
        {
            char[] delimitars = { ',' };
            // Cleared first so the list holds only the entries built below.
            Languages.Clear();
            // Names and ids are comma-separated lists paired by position. For example, "English,
            // French" and "ENU,FRA" give ("ENU","English") and ("FRA","French") once Trim runs.
            string[] langNames = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.Languages.Split(delimitars);
            string[] langIDs = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIDs.Split(delimitars);
            selectedlanguageOrg = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIdSelected;
            defaultCountOfHarm = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.DefaultCountOfHarm;

            // When the counts differ, the stored lists are ignored and a built-in set of three
            // languages is used, with "ENU" selected. selectedlanguageOrg still holds the stored
            // id, so if that was not "ENU" the next Save shows the warning.
            if (langIDs.Length != langNames.Length)
            {
                log.Error("Settings: Number of language IDs and Names must be the same.");
                Languages.Add(new Language("ENU", "English"));
                Languages.Add(new Language("FRA", "French"));
                Languages.Add(new Language("GER", "German"));
                SelectedLanguage = "ENU";
            }
            else
            {
                for (int i = 0; i < langNames.Length; i++)
                {
                    Languages.Add(new Language(langIDs[i].Trim(), langNames[i].Trim()));
                }
                // The stored id is selected as is, without checking that it appears in Languages.
                SelectedLanguage = selectedlanguageOrg;
            }
        }

        private void LanguageSelectionChanged(string item)
        {
        }

        private void NumberScreensPerPageSelectionChanged(string item)
        {
        }

        private void Save()
        {
            // The warning only depends on the language. The writes below follow the dialog call
            // whether or not it was shown.
            if (selectedlanguageOrg != SelectedLanguage)
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.ConfigurationChangedWarning, "ConfigurationChangedWarning", true);
            }

            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIdSelected = SelectedLanguage;

            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue = SelectedSreensPerPageValue;

            // Updating the baseline after the write means a second Save with the same language
            // shows no warning.
            selectedlanguageOrg = SelectedLanguage;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected = SelectedTheme;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText = PrintHeaderText;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText = PrintFooterText;
            // Converts the null used for "no custom logo" back into the empty string stored in
            // settings.
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath = CustomLogoImagePath ?? string.Empty;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.DefaultCountOfHarm = defaultCountOfHarm;

            // Called after every value has been assigned, so one resave stores the complete set.
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ResaveSettings();
        }

        private void RunDBMaintanance()
        {
            ViewModelLocator.StartDatabaseMaintanance();
        }

        private void LoadLogo()
        {
            // The returned path replaces the current one through the setter, so a null or blank
            // result clears the custom logo to null.
            CustomLogoImagePath = ViewModelLocator.OpenLogoFromFile();
        }
    }
}
