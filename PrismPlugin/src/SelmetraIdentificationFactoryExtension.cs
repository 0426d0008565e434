using Selmetra.TORRAFEN.Common;

namespace PrismPlugin
{
    /// <summary>
    /// The identifications the Prism devices build from their instruments' answers: the serial
    /// Prism's "model;version;serial number;languages" (SelmetraPrismIdentification) and the Wi-Fi
    /// Prism's JSON-like text (SelmetraWPrismIdentification).
    /// </summary>
    public static class SelmetraIdentificationFactoryExtension
    {
        public static bool FromPrismByteArray(this SelmetraIdentificationFactory factory, byte[] data, out SelmetraIdentification id)
        {
            id = new SelmetraPrismIdentification();
            return id.SetData(data);
        }

        public static bool FromPrismWirelessByteArray(this SelmetraIdentificationFactory factory, byte[] data, out SelmetraIdentification id)
        {
            id = new SelmetraWPrismIdentification();
            return id.SetData(data);
        }
    }
}
