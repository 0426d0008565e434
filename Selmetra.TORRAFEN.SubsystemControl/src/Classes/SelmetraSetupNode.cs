/*
 * Wraps one setup node as raw bytes plus decoded fields: a header byte, an id byte, two length
 * bytes and the data. Decode runs on construction. SetData replaces the data, and Encode rebuilds
 * the raw bytes, ending them with the byte sum of the data, for SelmetraSetup to concatenate into
 * a value block.
 */
using System;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SelmetraSetupNode
    {
        #region Fields
        private byte        nodeHeader;
        private byte        nodeId;
        private int         dataLength;
        private byte[]      data;
        private byte[]      rawNode;
        private readonly ILogger log = Log.ForContext<SelmetraSetupNode>();
        #endregion

        public SelmetraSetupNode(byte[] rawNode)
        {
            if (rawNode != null)
            {
                this.rawNode = (byte[])rawNode.Clone();
                Decode();
            }
        }

        #region Properties
        public byte NodeHeader
        {
            get { return nodeHeader; }
        }

        public byte NodeId
        {
            get { return nodeId; }
        }

        public int DataLength
        {
            get { return dataLength; }
        }

        public byte[] GetData()
        {
            return data;
        }
        #endregion

        #region Public
        /// <summary>
        /// The array is kept without copying. The node must have been built from non-null raw
        /// bytes, because Encode reads the current raw node first.
        /// </summary>
        public void SetData(byte[] data)
        {
            this.data = data;
            dataLength = this.data.Length;
            Encode();
        }

        public byte[] GetRawData()
        {
            return rawNode;
        }
        #endregion

        #region Interns
        private void Decode()
        {
            try
            {
                // Takes the length from byte 3 alone, so decoded data holds 0 to 255 bytes. Nodes
                // under 6 bytes keep default fields; a length past the raw end makes Array.Copy
                // throw, which is logged.
                if ((rawNode != null) && (rawNode.Length >= 6))
                {
                    nodeHeader  = rawNode[0];
                    nodeId      = rawNode[1];
                    dataLength  = (int)rawNode[3];
                    data        = new byte[dataLength];
                    Array.Copy(rawNode, 4, data, 0, dataLength);
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Exception in decoding setup node");
            }
        }

        private void Encode()
        {
            var checksum = rawNode[rawNode.Length - 1];

            // Size is 4 + data + 1: data {0x10, 0xF5} gives a 7-byte node whose checksum wraps
            // from 0x105 to 0x05.
            rawNode = new byte[4 + dataLength + 1];
            rawNode[0] = nodeHeader;
            rawNode[1] = nodeId;
            rawNode[2] = (byte)(dataLength >> 8);
            rawNode[3] = (byte)dataLength;

            byte chksum = 0;
            for (int i = 0; i < dataLength; i++)
            {
                byte b = data[i];
                rawNode[4 + i] = b;
                chksum += b;
            }
            rawNode[4 + dataLength] = chksum;
        }
        #endregion
    }

}
