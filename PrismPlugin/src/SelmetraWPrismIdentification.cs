/*
 * Turns a wireless Prism identification reply into Model and SoftwareVersion. The bytes are
 * decoded as UTF-8 and the wrapper text is stripped. The rest is split on commas, and the part
 * after the colon is taken from the fourth field for Model and from the third for SoftwareVersion.
 * SetData returns false after logging any exception.
 */
using Selmetra.TORRAFEN.Common;
using System;
using System.Text;

namespace PrismPlugin
{
    public class SelmetraWPrismIdentification : SelmetraIdentification
    {
        protected char[] separatorW = { ',' };

        protected char[] separatorW1 = { ':' };

        public override bool SetData(byte[] rawData)
        {
            bool returnValue = false;

            try
            {
                totalString = System.Text.Encoding.UTF8.GetString(rawData);
                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - raw data string is :" + totalString);

                // Every "application/json:(" and every ")" is removed wherever it occurs, not only
                // at the ends.
                totalString = totalString.Replace("application/json:(", "");
                totalString = totalString.Replace(")", "");

                // Fields are picked by position, so a comma inside a value shifts the later
                // fields. Fewer than four fields throws IndexOutOfRangeException, which the catch
                // turns into false.
                string[] allValues = totalString.Split(separatorW);

                string itemUuid = allValues[0];
                string itemType = allValues[1];
                string itemVersion = allValues[2];
                string itemName = allValues[3];

                // Only the text between the first and second colon is kept: "name":"Prism 124b"
                // gives "Prism 124b", and the quotes are then removed. Model is set before the
                // version is parsed, so a failure on the version leaves Model changed while false
                // is returned.
                allValues = itemName.Split(separatorW1);
                Model = allValues[1].Replace("\"", "");

                allValues = itemVersion.Split(separatorW1);
                SoftwareVersion = allValues[1].Replace("\"", "");

                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - uuid string is :" + itemUuid);
                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - type string is :" + itemType);
                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - version string is :" + itemVersion);
                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - name string is :" + itemName);
                SelmetraWPrismIdentification.log.Debug("SelmetraWPrismIdentification - Model  string which will be used is setup is :" + Model);

                returnValue = true;

            }
            catch (Exception e)
            {
                SelmetraWPrismIdentification.log.Error(e, "Exception in decoding device identification : " + totalString);
            }
 
            return returnValue;
        }
    }
}
