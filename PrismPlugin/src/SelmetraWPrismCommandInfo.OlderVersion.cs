/*
 * Holds one command's id, text, expected response format and block length setting, and turns the
 * command text into UTF-8 bytes.
 */
using System.Text;

namespace PrismPlugin
{
    public class SelmetraWPrismCommandInfo
    {
        public SelmetraWPrismCommandInfo(long commandId, string commandStr, SelmetraWPrismResponseFormat responseFormat, int blockLengthInfo)
        {
            CommandId = commandId;
            // The response id starts equal to the command id but is its own settable property, so
            // it can be changed later without touching CommandId.
            ResponseId = commandId;
            CommandStr = commandStr;
            ResponseFormat = responseFormat;
            BlockLengthInfo = blockLengthInfo;
        }

        public long CommandId
        {
            get;
            set;
        }

        public long ResponseId
        {
            get;
            set;
        }

        public string CommandStr
        {
            get;
            set;
        }

        public SelmetraWPrismResponseFormat ResponseFormat
        {
            get;
            set;
        }

        public int BlockLengthInfo
        {
            get;
            set;
        }

        public byte[] GetCommandByteArray()
        {
            // Encodes CommandStr anew on each call, so the bytes follow any later change to it; a
            // null CommandStr makes GetBytes throw ArgumentNullException.
            return System.Text.Encoding.UTF8.GetBytes(this.CommandStr);
        }
    }
}
