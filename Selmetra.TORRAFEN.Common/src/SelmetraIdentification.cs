using System;
using System.Text;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// Contains the identification of the device.
    /// </summary>
    public class SelmetraIdentification
    {
        protected static ILogger log = Log.ForContext<SelmetraIdentification>();
        protected char[] separator = { ';' };
        protected string totalString = string.Empty;

        public SelmetraIdentification()
        {
        }

        public SelmetraIdentification(string model, string softwareVersion, DateTime creationDate, string languages, string serialNumber)
        {
            Model = model;
            SoftwareVersion = softwareVersion;
            CreationDate = creationDate;
            Languages = languages;
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Gets the model name of the device, as retrieved from CLD.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Gets the firmware version of the device, as retrieved from CLD.
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets the software creation date of the device, as retrieved from CLD.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets the available languages. (en;it;fr;de), as retrieved from CLD.
        /// </summary>
        public string Languages { get; set; }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// The model without the maker's name, e.g. "190-104" for "SELMETRA 190-104", "125b" for the
        /// Wi-Fi Prism's "Selmetra 125b".
        /// </summary>
        public string ModelNumber => Model?.Replace("SELMETRA", string.Empty).Replace("Selmetra", string.Empty).Trim();

        /// <summary>
        /// True when the device is a T190; spec then tells which one.
        /// </summary>
        public bool IsT190(out T190Spec spec)
        {
            return T190Spec.TryCreate(ModelNumber, out spec);
        }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="rawData">rawData to set.</param>
        /// <returns>true if ok, false otherwise.</returns>
        public virtual bool SetData(byte[] rawData)
        {
            var result = false;
            try
            {
                // totalString is kept as a field so the catch block can log the decoded text even
                // when parsing fails partway.
                this.totalString = Encoding.UTF8.GetString(rawData);

                var elements = this.totalString.Split(this.separator);

                // The expected layout is exactly four ';'-separated fields:
                // model;version;yyyy-MM-dd;languages. Any other count returns false without
                // logging, and the properties keep their earlier values.
                if (elements.Length == 4)
                {
                    this.Model = elements[0];

                    // Check if model starts with 'L' which indicates a simulated device.
                    if (this.Model.StartsWith("L"))
                    {
                        // This false is always overwritten by the true set below, so a model
                        // starting with 'L' still returns true.
                        result = false;
                    }

                    this.SoftwareVersion = elements[1];
                    // ParseExact throws on a malformed date, and the catch then returns false
                    // after Model and SoftwareVersion have already been updated.
                    this.CreationDate = DateTime.ParseExact(elements[2], "yyyy-MM-dd", null);
                    this.Languages = elements[3];
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Null rawData also ends up here, because GetString throws, and the text logged is
                // then the previous value of totalString.
                log.Error(ex, "Exception in decoding device identification : " + this.totalString);
            }

            return result;
        }
    }
}
