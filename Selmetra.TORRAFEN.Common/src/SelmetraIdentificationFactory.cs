namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Builds identifications from what the instruments send.
    /// </summary>
    public class SelmetraIdentificationFactory
    {
        /// <summary>
        /// The answer of a serial T190 to its identification command,
        /// "model;version;yyyy-MM-dd;languages" (see SelmetraIdentification.SetData).
        /// </summary>
        public bool FromType190SerialByteArray(byte[] data, out SelmetraIdentification id)
        {
            id = new SelmetraIdentification();
            return id.SetData(data);
        }
    }
}
