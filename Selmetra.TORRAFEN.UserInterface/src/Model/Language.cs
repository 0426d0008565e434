/*
 * Pairs a language ID with a display name that is translated once, when the object is built,
 * through the shared translation control.
 */
using Selmetra.TORRAFEN.UserInterface.ViewModel;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
	public class Language
	{
		public Language(string id, string name)
		{
			ID = id;
			Name = ViewModelLocator.TranslationControl.Translate(name);
		}

		public string ID { get; set; }
		public string Name { get; set; }
	}
}
