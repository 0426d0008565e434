/*
 * Backs the configuration screen. It loads the current language, theme, screens-per-page value,
 * print header and footer text and logo path from the setting control reached through
 * ViewModelLocator into bindable properties, lets the view edit them, and writes them all back in
 * Save. The constructor fills the choice lists and the language list before it reads the stored
 * selections, and it creates the commands last. The fields ending in "Org" keep the language and
 * theme as read at load or at the last save, so Save can tell whether either changed and show the
 * restart warning. Stored settings are written only in Save; LoadLogo just updates the path
 * property in memory.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Selmetra.TORRAFEN.BuildingBlocks.Logging;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using C1.WPF.Theming;
using Selmetra.TORRAFEN.UserInterface.Helper;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    /// <summary>
    /// This class contains properties and commands for Configuration.
    /// 
    /// See http://www.galasoft.ch/mvvm
    /// </summary>
    public class ConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by every instance. In this class it only reports mismatched language lists in
        /// ReadLanguageSettings.
        /// </summary>
        private static ILogger log = Logger.GetLogger(2);
     
        private int languageSelectedIndex;
        private String selectedLanguage;
        /// <summary>
        /// Language id as read from settings or as last saved, which Save compares with
        /// SelectedLanguage. It is set before the length check in ReadLanguageSettings, so it keeps
        /// the stored id even when the built-in fallback list is used.
        /// </summary>
        private String selectedlanguageOrg;

        private String selectedTheme;
        /// <summary>
        /// Theme as read in ReadSettings or as last saved, and the other half of the restart check
        /// in Save.
        /// </summary>
        private String selectedThemeOrg;

        private String selectedSreensPerPageValue;
        private String selectedScreensPerPageSetting;

        private String printHeaderText;

        private String printFooterText;

        private String customLogoImagePath;

        private Visibility configurationVisibility = Visibility.Hidden;
        private ObservableCollection<string> themes = new ObservableCollection<string>();
        private ObservableCollection<string> languageIDs = new ObservableCollection<string>();
        private ObservableCollection<string> languageNames = new ObservableCollection<string>();
        private ObservableCollection<Language> languages = new ObservableCollection<Language>();
        private ObservableCollection<string> screensPerPage = new ObservableCollection<string>();
       
        public ConfigurationViewModel()
        {
            // PopulateTheBoxes runs first so MyThemes and MyScreensPerPage already hold their
            // items when ReadSettings sets the selected values.
            PopulateTheBoxes();
            ReadLanguageSettings();
            ReadSettings();
            
            LanguageSelectionChangedCommand = new RelayCommand<string>(LanguageSelectionChanged);
            NumScreensPerPageSelectionChangedCommand = new RelayCommand<string>(NumberScreensPerPageSelectionChanged);
            SaveCommand = new RelayCommand(Save);
            RunDBMaintananceCommand = new RelayCommand(RunDBMaintanance);
            LoadLogoCommand = new RelayCommand(LoadLogo);
        }

        public RelayCommand<string> LanguageSelectionChangedCommand { get; private set; }
        public RelayCommand<string> NumScreensPerPageSelectionChangedCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand LoadLogoCommand { get; private set; }
        public RelayCommand RunDBMaintananceCommand { get; private set; }

        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                selectedLanguage = value;
                RaisePropertyChanged("SelectedLanguage");
            }
        }

        public string SelectedTheme
        {
            get { return selectedTheme; }
            set 
            {
                // Raises the change only when the value really differs, unlike the other setters
                // here which always raise. Assigning the same theme again therefore does not
                // notify the view.
                if (selectedTheme != value)
                {
                    selectedTheme = value;
                    RaisePropertyChanged("SelectedTheme");
                }
            }
        }

        public String SelectedSreensPerPageValue
        {
            get { return selectedSreensPerPageValue; }
            set
            {
                selectedSreensPerPageValue = value;
                RaisePropertyChanged("ScreensPerPageValue");
            }
        }

        public int LanguageSelectedIndex
        {
            get { return languageSelectedIndex; }
            set
            {
                languageSelectedIndex = value;
                RaisePropertyChanged("LanguageSelectedIndex");
            }
        }

        public ObservableCollection<Language> Languages
        {
            get { return languages; }
        }

        public ObservableCollection<string> MyThemes
        {
            get { return themes; }
            set
            {
                // Replaces the whole collection rather than its items, so the raised MyThemes
                // change is what tells the view about the list PopulateTheBoxes builds.
                themes = value;
                RaisePropertyChanged("MyThemes");
            }
        }

        public ObservableCollection<string> MyScreensPerPage
        {
            get { return screensPerPage; }
            set
            {
                screensPerPage = value;
                RaisePropertyChanged("MyScreensPerPage");
            }
        }

        public String PrintHeaderText
        {
            get { return printHeaderText; }
            set
            {
                printHeaderText = value;
                RaisePropertyChanged("PrintHeaderText");
            }
        }

        public String PrintFooterText
        {
            get { return printFooterText; }
            set 
            {
                printFooterText = value;
                RaisePropertyChanged("PrintFooterText");
            }
        }

        public String CustomLogoImagePath
        {
            get { return customLogoImagePath; }
            set 
            {
                customLogoImagePath = value;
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

        /// <summary>
        /// Fills the fixed theme and page-count choices as strings, matching the string values the
        /// setting control returns.
        /// </summary>
        private void PopulateTheBoxes()
        {
            // Adding themes        
            MyThemes = new ObservableCollection<string>() { "ExpressionDark", "ExpressionLight"};

            // Adding numbers
            MyScreensPerPage = new ObservableCollection<string>() { "1", "2", "3"};
        }

        /// <summary>
        /// Copies the stored selections into the bound properties. Only the theme also gets an
        /// original copy, because print header, footer and logo path take no part in the restart
        /// check.
        /// </summary>
        private void ReadSettings()
        {   
            // Get and set selected item theme
            selectedThemeOrg = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected;
            SelectedTheme = selectedThemeOrg;

            // Get and set selected item numbers per page
            selectedScreensPerPageSetting = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue;
            SelectedSreensPerPageValue =  selectedScreensPerPageSetting;

            PrintHeaderText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText;
            PrintFooterText = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText;
            CustomLogoImagePath = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath;
        }

        /// <summary>
        /// Builds Languages from two comma-separated settings read in parallel, pairing the nth
        /// name with the nth id. Names are trimmed of spaces and ids are not, so names "English,
        /// French" with ids "ENU,FRA" give ENU/English and FRA/French. If the counts differ, it
        /// logs an error, loads a fixed three-language list and selects ENU instead of the stored
        /// id.
        /// </summary>
        private void ReadLanguageSettings()
        {
            char[] delimiter = { ',' };

            // Cleared first so that a repeated call does not append the same languages again.
            Languages.Clear();

            string[] names = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.Languages.Split(delimiter);
            string[] ids = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIDs.Split(delimiter);
            selectedlanguageOrg = ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIdSelected;

            // Example: three names with two ids give lengths 3 and 2, so the fallback list is
            // used.
            if (ids.Length != names.Length)
            {
                log.Error("Settings: Number of language IDs and Names must be the same.");
                Languages.Add(new Language("ENU", "English"));
                Languages.Add(new Language("FRA", "French"));
                Languages.Add(new Language("GER", "German"));

                SelectedLanguage = "ENU";
                return;
            }
 
            for (int i = 0; i < names.Length; i++)
            {
                Languages.Add(new Language(ids[i], names[i].Trim()));
            }

            // The stored id is applied as it is, without being looked up among the ids just
            // loaded.
            SelectedLanguage = selectedlanguageOrg;
        }

        private void LanguageSelectionChanged(String item)
        {
        }

        private void NumberScreensPerPageSelectionChanged(String item)
        {
        }

        /// <summary>
        /// The warning appears before anything is written, and only when language or theme differs
        /// from its original. A change to screens per page, print text or logo alone shows no
        /// warning.
        /// </summary>
        private void Save()
        {
            // we have selected new language or theme which require app restart, prompt user
            if ((selectedlanguageOrg != SelectedLanguage) || (selectedThemeOrg != SelectedTheme))
            {
                ViewModelLocator.DialogStatic.ShowDialogView(DialogID.generalNotify, "ConfigurationChangedWarning");
            }

            //save the settings
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.LanguageIdSelected = SelectedLanguage;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ThemeSelected = SelectedTheme;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ScreensPerPageValue = SelectedSreensPerPageValue;

            // The originals move to the saved values so that a second Save with no further edits
            // shows no warning.
            selectedlanguageOrg = SelectedLanguage;
            selectedThemeOrg = SelectedTheme;

            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintHeaderText = PrintHeaderText;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.PrintFooterText = PrintFooterText;
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.CustomLogoImagePath = CustomLogoImagePath;

            // Called after every property has been assigned, so a single persist covers all of
            // them.
            ViewModelLocator.UserInterfaceControl.TORRAFEN_ControlCenter.TORRAFEN_SettingControl.ResaveSettings();
        }

        private void RunDBMaintanance()
        {
            ViewModelLocator.StartDatabaseMaintanance();
        }

        /// <summary>
        /// Asks ViewModelLocator for a file; a null result leaves the current path unchanged. The
        /// new path reaches the stored settings only when Save runs.
        /// </summary>
        private void LoadLogo()
        {
            string filePath = ViewModelLocator.OpenLogoFromFile();

            if (filePath != null)
            {
                CustomLogoImagePath = filePath;
            }
        }
    }
}
