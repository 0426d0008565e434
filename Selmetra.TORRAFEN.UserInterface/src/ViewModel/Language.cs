/*
 * Pairs a language identifier with a display name that is translated once, when the object is
 * built.
 */
namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class Language
    {

        public Language(string id, string name)
        {
            ID = id;
            // Name holds the translation made here and is not re-translated if the active language
            // changes later.
            Name = ViewModelLocator.TranslationControl.Translate(name);
        }

        public string ID { get; set; }

        public string Name { get; set; }

    }
}
