using Selmetra.TORRAFEN.Common;

namespace PrismPlugin
{
    /// <summary>
    /// The Prism specific implementation for retrieving identification information.
    /// </summary>
    public class SelmetraPrismIdentification : SelmetraIdentification
    {
        /// <summary>
        /// Decodes the identification data in a string array.
        /// First entry: Model, Second entry: Software version, Third entry: Serial number, Fourth entry: Languages.
        /// </summary>
        /// <param name="rawData">The input identification data</param>
        public override bool SetData(byte[] rawData)
        {
            bool decodedIdString = false;
            try
            {
                totalString = System.Text.Encoding.UTF8.GetString(rawData);
                string[] splitIdString = totalString.Split(separator);
                // Only an identification string with exactly four fields is accepted. Any other
                // count returns false and leaves the properties unchanged.
                if (splitIdString.Length == 4)
                {
                    Model = splitIdString[0];
                    SoftwareVersion = splitIdString[1];
                    Languages = splitIdString[3];
                    decodedIdString = true;
                }
            }
            catch (System.Exception exception)
            {
                // Any exception, such as one from null rawData, is logged and turned into a false
                // result instead of being thrown.
                log.Error(exception, "Exception in decoding device identification : " + totalString);
            }
            return decodedIdString;
        }
    }
}
