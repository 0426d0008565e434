using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
    /// <summary>
    /// Storage class for for <see cref="ResponseHandler"/> to describe a response object
    /// </summary>
    public class ResponseInfo : IEquatable<ResponseInfo>
    {
        /// <summary>
        /// Backing field for ResponseHandler; the setter rejects null, so an instance never holds a
        /// null handler.
        /// </summary>
        private ResponseCallback responseHandler;

        /// <summary>
        /// ResponseInfo constructor
        /// </summary>
        /// <param name="responseID">the device response ID to register</param>
        /// <param name="responseHandler">the response handler to register</param>
        public ResponseInfo(long responseID, ResponseCallback responseHandler)
        {
            ResponseID = responseID;
            // Goes through the property setter, so a null handler fails here at construction.
            ResponseHandler = responseHandler;
        }

        /// <summary>
        /// The device response ID
        /// </summary>
        public long ResponseID { get; set; }

        /// <summary>
        /// The response handler.
        /// </summary>
        /// <value>
        /// The response handler.
        /// </value>
        public ResponseCallback ResponseHandler
        {
            get => responseHandler;
            set
            {
                Assert.NotNull(value, "ResponseHandler not specified");
                responseHandler = value;
            }
        }

        /// <summary>
        /// The reference checks return before Equals is reached, so this operator never recurses
        /// into itself.
        /// </summary>
        public static bool operator ==(ResponseInfo info1, ResponseInfo info2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(info1, info2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (ReferenceEquals(info1, null) || ReferenceEquals(info2, null))
            {
                return false;
            }

            // Return true if the fields match:
            return info1.Equals(info2);
        }

        public static bool operator !=(ResponseInfo info1, ResponseInfo info2)
        {
            return !(info1 == info2);
        }

        public override int GetHashCode()
        {
            // The cast keeps the low 32 bits of the ID, e.g. 0x1_0000_0005 hashes to 5.
            return (int)ResponseID;
        }

        public override bool Equals(object obj)
        {
            return obj is ResponseInfo &&
                Equals((ResponseInfo)obj);
        }

        /// <summary>
        /// Equality depends on the handler alone; ResponseID is not compared.
        /// </summary>
        public bool Equals(ResponseInfo other)
        {
            // The null test uses the overloaded operator, which settles null by reference before
            // calling Equals.
            return
                other != null &&
                responseHandler == other.ResponseHandler;
        }
    }
}
