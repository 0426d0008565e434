/*
 * Holds one command's number, response number, command text, expected response format and block
 * length, and converts the command text into bytes.
 */
using System.Text;

namespace PrismPlugin
{
    public class SelmetraPrismCommandInfo
    {
        /// <summary>
        /// 构造
        /// </summary>
        public SelmetraPrismCommandInfo(long commandId, string commandStr, 
            SelmetraPrismResponseFormat responseFormat, int blockLengthInfo)
        {
            CommandId = commandId;
            // The response number starts equal to the command number; it can be changed afterwards
            // through its own setter.
            ResponseId = commandId;
            CommandStr = commandStr;
            ResponseFormat = responseFormat;
            BlockLengthInfo = blockLengthInfo;
        }

        /// <summary>
        /// 命令序号
        /// </summary>
        public long CommandId { get; set; }

        /// <summary>
        /// 响应序号
        /// </summary>
        public long ResponseId { get; set; }

        /// <summary>
        /// 指令名称
        /// </summary>
        public string CommandStr { get; set; }

        /// <summary>
        /// 响应格式
        /// </summary>
        public SelmetraPrismResponseFormat ResponseFormat { set; get; }

        /// <summary>
        /// 有效块集合长度
        /// </summary>
        public int BlockLengthInfo { get; set; }

        /// <summary>
        /// 获取命令的Byte数组
        /// </summary>
        public byte[] GetCommandByteArray()
        {
            // UTF-8 is multi-byte, so the array length can exceed the character count; for
            // example, one Chinese character becomes 3 bytes. A null CommandStr makes GetBytes
            // throw ArgumentNullException.
            byte[] bytes = Encoding.UTF8.GetBytes(CommandStr);

            return bytes;
        }
    }
}
