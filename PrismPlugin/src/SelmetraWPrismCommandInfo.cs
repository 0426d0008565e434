using System.Text;

namespace PrismPlugin
{
    /// <summary>
    /// Contains all information for a PRISM command.
    /// </summary>
    public class SelmetraWPrismCommandInfo
    {
        public SelmetraWPrismCommandInfo(long commandId, string commandStr, SelmetraWPrismResponseFormat responseFormat, int blockLengthInfo)
        {
            CommandId = commandId;
            // ResponseId starts equal to CommandId but can be set on its own afterwards.
            ResponseId = commandId;
            CommandStr = commandStr;
            ResponseFormat = responseFormat;
            BlockLengthInfo = blockLengthInfo;
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public long CommandId { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public long ResponseId { get; set; }

        /// <summary>
        /// Gets or sets the command string.
        /// </summary>
        public string CommandStr { get; set; }

        /// <summary>
        /// Gets or sets the command response format.
        /// </summary>
        public SelmetraWPrismResponseFormat ResponseFormat { get; set; }

        /// <summary>
        /// Gets or sets the length of the response block
        /// </summary>
        public int BlockLengthInfo { get; set; }

        public byte[] GetCommandByteArray()
        {
            // Plain UTF-8 bytes with no terminator added; a null CommandStr makes GetBytes throw
            // ArgumentNullException.
            return Encoding.UTF8.GetBytes(CommandStr);
        }

    }
}
