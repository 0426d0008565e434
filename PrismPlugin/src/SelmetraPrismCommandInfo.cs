/*
 * Holds one entry of the Prism command table: the command text sent on the wire, which
 * GetCommandByteArray encodes as UTF-8, and how the reply is decoded. ResponseId starts equal to
 * CommandId and becomes the ID of the decoded response frame.
 */
namespace PrismPlugin {
    public class SelmetraPrismCommandInfo {

        public SelmetraPrismCommandInfo(long commandId, string commandStr, SelmetraPrismResponseFormat responseFormat, int blockLengthInfo) {
            CommandId    = commandId;
            ResponseId   = commandId;
            CommandStr   = commandStr;
            ResponseFormat = responseFormat;
            BlockLengthInfo = blockLengthInfo;
        }

        public long CommandId { get; set; }

        public long ResponseId { get; set; }

        public string CommandStr { get; set; }

        public SelmetraPrismResponseFormat ResponseFormat { get; set; }

        public int BlockLengthInfo { get; set; }

        public byte[] GetCommandByteArray() {
            return System.Text.Encoding.UTF8.GetBytes(CommandStr);
        }
    }
}
