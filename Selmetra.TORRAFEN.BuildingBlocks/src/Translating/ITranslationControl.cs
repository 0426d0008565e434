/*
 * Contract for loading a translation file for a language ID and translating text or user controls.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.Translating
{
  public interface ITranslationControl
  {
    string LanguageId { get; set; }
    bool LoadTranslation(string fileName, string languageId);
    string Translate(string line);
    /// <summary>
    /// userControl is typed as object, so any control type can be passed in.
    /// </summary>
    void Translate(object userControl);
  }
}
