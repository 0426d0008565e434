/*
 * Describes one command sent to a device: its ID, the expected response ID and format, the block
 * header type, and whether it uses the request parameter. A command is binary when its command
 * string is empty or whitespace, and textual otherwise.
 */
using System.Text;
using Selmetra.TORRAFEN.DeviceManagement.Components.Devices.ProtocolDecoders;

namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    public class SelmetraCommandInfo
    {
        /// <summary>
        /// Passes an empty command string, so IsBinary is true for commands built through this
        /// factory.
        /// </summary>
        public static SelmetraCommandInfo Binary(SelmetraCommands commandId, bool useRequestPmt,
            SelmetraResponseFormat responseFormat, BlockHeaderType blockHeaderType)
        {
            return new SelmetraCommandInfo(commandId, string.Empty, responseFormat, blockHeaderType, useRequestPmt);
        }

        public SelmetraCommandInfo(SelmetraCommands commandId, string commandStr,
            SelmetraResponseFormat responseFormat, BlockHeaderType blockHeaderType, bool useRequestPmt = true)
        {
            CommandID = commandId;
            // The response ID starts out equal to the command ID and can be reassigned afterwards.
            ResponseID = commandId;
            CommandStr = commandStr;
            ResponseFormat = responseFormat;
            BlockHeaderType = blockHeaderType;
            UseRequestPmt = useRequestPmt;
        }

        public bool UseRequestPmt { get; }

        public bool IsBinary => string.IsNullOrWhiteSpace(CommandStr);

        public SelmetraCommands CommandID { get; set; }

        public SelmetraCommands ResponseID { get; set; }

        public string CommandStr { get; }

        /// <summary>
        /// Encodes a new array on every read. For an empty command string it is zero-length.
        /// </summary>
        public byte[] CommandStrAsBytes { get => Encoding.UTF8.GetBytes(CommandStr); }

        public SelmetraResponseFormat ResponseFormat { get; set; }

        public BlockHeaderType BlockHeaderType { get; }
    }
}
