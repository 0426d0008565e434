/*
 * Validates one stored-setup node that is fed in a byte at a time. The node is a marker byte, a
 * node id, a big-endian 16-bit data length, that many data bytes, and then a checksum byte equal
 * to the data bytes' sum modulo 256. CheckNodeByte returns Busy until the checksum byte arrives,
 * then returns Ok, LastOk or Error and resets itself for the next node.
 */
using System.Collections.Generic;

using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// check node info block of selmetra stored setup
    /// </summary>
    public class SelmetraSetupNodeCheck
    {
        public const byte NodeStart     = 0x20; // 0 0 1 00000
        public const byte LastNodeStart = 0xA0; // 1 0 1 00000

        public enum NodeCheckResult
        {
            Busy,
            Ok,
            LastOk,
            Error
        }
        private readonly ILogger log = Log.ForContext<SelmetraSetupNodeCheck>();

        private int dataLength;
        private int dataByteCount;
        private byte checksum;
        private byte nodeId;
        private List<byte> nodeData = new List<byte>();

        /// <summary>
        /// NodeId survives Reset and keeps the last node's id, while DataLength is zeroed once a
        /// node completes.
        /// </summary>
        public byte NodeId => nodeId;
        public int DataLength => dataLength;

        public NodeCheckResult CheckNodeByte(byte newByte)
        {
            NodeCheckResult result = NodeCheckResult.Busy;

            // collect data
            nodeData.Add(newByte);
            if (nodeData.Count == 2)
            {
                nodeId = newByte;
            }
            if (nodeData.Count == 3)
            {
                dataLength = newByte << 8;
            }
            if (nodeData.Count == 4)
            {
                dataByteCount = 0;
                checksum = 0;
                dataLength |= newByte;
            }
            // For a zero-length node the fifth byte is already the checksum and must be 0.
            if (nodeData.Count > 4)
            {
                // work on data
                if (dataByteCount < dataLength)
                {
                    dataByteCount++;
                    // The byte sum wraps: data bytes FF 02 01 sum to 0x102, which is stored as
                    // 0x02.
                    checksum += newByte;
                }
                else
                {
                    // check checksum
                    if (checksum == newByte)
                    {
                        // The marker is only judged here, so an unknown first byte still consumes
                        // a whole node before Error is returned.
                        if (nodeData[0] == NodeStart) result = NodeCheckResult.Ok;
                        else if (nodeData[0] == LastNodeStart) result = NodeCheckResult.LastOk;
                        else result = NodeCheckResult.Error;
                    }
                    else
                    {
                        log.Error($"SelmetraSetupNodeCheck - bad checksum {newByte}. Should be {checksum}");
                        result = NodeCheckResult.Error;
                    }
                    // check done - reset all data
                    Reset();
                }
            }
            return result;
        }

        public void Reset()
        {
            this.dataLength = 0;
            this.dataByteCount = 0;
            this.checksum = 0;
            this.nodeData.Clear();
        }
    }
}
