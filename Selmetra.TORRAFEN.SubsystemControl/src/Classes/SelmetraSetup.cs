/*
 * Holds one setup as two byte blocks and moves it to and from a flat database blob: a header with
 * a description and a timestamp, and a value block made of setup nodes. CreateFromDatabaseBlob
 * splits a blob into header, value and instrument bytes and stores them through SetHeaderBlock and
 * SetValueBlock. DecodeValueBlock then cuts the value block into nodes keyed by id and reads the
 * label and timestamp from the description and date-format nodes. To change the label, set
 * Description and call EncodeValueBlock, which rewrites the description node and rebuilds the
 * value block; GetDatabaseBlob writes everything back.
 */
using System;
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class SelmetraSetup
    {
        private const int MaxNumber                = 15;
        private const byte SetupDescriptionNode    = 0x82; // 130 - Setup description
        private const byte DateFormatNode          = 0x83; // 131 - Date format: 0=dd/mm/yyyy, 1=mm/dd/yyyy
        private int                                number;
        private          byte[]                    headerBlock;
        protected        byte[]                    valueBlock;
        private ContentType                        content;
        private string                             description     = string.Empty;
        private readonly ILogger                   log             = Log.ForContext<SelmetraSetup>();
        /// <summary>
        /// Nodes keyed by node id; EncodeValueBlock concatenates their raw bytes in the
        /// dictionary's enumeration order.
        /// </summary>
        private Dictionary<byte, SelmetraSetupNode>   nodeList        = new Dictionary<byte, SelmetraSetupNode>();
        /// <summary>
        /// Bytes of the node currently being collected; emptied each time the checker completes a
        /// node.
        /// </summary>
        private IDeque<byte>                       nodeData        = new Deque<byte>();
        /// <summary>
        /// Byte-by-byte node parser that keeps state between calls; after it reports a completed
        /// node, its NodeId gives the key for that node.
        /// </summary>
        private SelmetraSetupNodeCheck                selmetraSetupNodeCheck = new SelmetraSetupNodeCheck();


        public SelmetraSetup() { }

        /// <summary>
        /// The blob must be non-null because its Length is read first. A non-empty setupDescription
        /// replaces the decoded label and is encoded into the value block at once, so ValueBlock
        /// and GetDatabaseBlob carry the new label.
        /// </summary>
        public SelmetraSetup(byte[] databaseBlob, string setupDescription = null)
        {
            CreateFromDatabaseBlob(databaseBlob);
            if (!string.IsNullOrEmpty(setupDescription))
            {
                Description = setupDescription;
                EncodeValueBlock();
            }
        }

        #region Properties
        public string InstrumentType { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        public ContentType Content
        {
            get { return content; }
        }

        public byte[] HeaderBlock
        {
            get { return headerBlock; }
        }

        public byte[] ValueBlock
        {
            get { return valueBlock; }
        }

        public Dictionary<byte, SelmetraSetupNode> NodeList
        {
            get { return nodeList; }
        }
        #endregion

        #region Public
        /// <summary>
        /// Stores a copy of the header and updates Content even when parsing then fails. Returns
        /// true only if the text splits into exactly four NUL-separated parts and the timestamp
        /// parses; null or empty input keeps the previous header and returns false.
        /// </summary>
        public bool SetHeaderBlock(byte[] rawData)
        {
            var success = false;
            string timeString;
            var rawString = string.Empty;
            var splitter = new char[] { '\0' };

            try
            {
                if ((rawData != null) && 
                    (rawData.Length > 0))
                {
                    headerBlock = (byte[])rawData.Clone();
                    // Content becomes Complete only once both blocks are present, whichever
                    // of the two is set first.
                    content     = (valueBlock == null) ? ContentType.HeaderOnly : ContentType.Complete;
                    rawString  = System.Text.Encoding.UTF8.GetString(rawData);
                    var parts  = rawString.Split(splitter);
                    if (parts.Length == 4)
                    {
                        // Part 0 is the description. Parts 1 and 2 are joined and stripped of '/'
                        // and ':', so they must form fourteen digits in month, day, year, hour,
                        // minute, second order; a parse error is caught below and logged with the
                        // raw text.
                        timeString  = parts[1] + parts[2];
                        timeString  = timeString.Replace("/", string.Empty); // Usual case
                        timeString  = timeString.Replace(":", string.Empty);
                        TimeStamp   = DateTime.ParseExact(timeString, 
                                                          "MMddyyyyHHmmss", 
                                                          null);
                        // Description is only overwritten once the timestamp has parsed.
                        description = parts[0];
                        success     = true;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Exception in decoding setup header : " + rawString);
            }

            return success;
        }

        /// <summary>
        /// Stores a copy without decoding it, so DecodeValueBlock is needed to refresh NodeList.
        /// Null or empty input keeps the previous block and returns false.
        /// </summary>
        public bool SetValueBlock(byte[] rawData)
        {
            var success = false;

            try
            {
                if ((rawData != null) && 
                    (rawData.Length > 0))
                {
                    valueBlock = (byte[])rawData.Clone();
                    content    = (headerBlock == null) ? ContentType.ValueOnly : ContentType.Complete;
                    success    = true;
                }
            }
            catch (Exception e)
            {
                log.Error(e, "Exception setting value block");
            }

            return success;
        }

        /// <summary>
        /// Splits the value block into nodes by feeding bytes one at a time to the node checker; a
        /// node ends when the checker reports a checked node (Ok, or LastOk for the last one).
        /// </summary>
        public virtual bool DecodeValueBlock()
        {
            bool success = false;
            byte data = 0;

            try
            {
                // Both collections start empty, so a decode replaces NodeList rather than merging
                // into it.
                nodeList.Clear();
                nodeData.Clear();
                if (valueBlock != null)
                {
                    foreach (byte b in valueBlock)
                    {
                        nodeData.PushBack(b);
                        var res = selmetraSetupNodeCheck.CheckNodeByte(b);

                        if ((res == SelmetraSetupNodeCheck.NodeCheckResult.Ok)
                            || (res == SelmetraSetupNodeCheck.NodeCheckResult.LastOk))
                        {
                            // PopArray hands over the bytes gathered since the last completed
                            // node. A node whose id is already in the list makes Add throw, which
                            // ends decoding through the catch below, leaving a partial list and a
                            // false result.
                            nodeList.Add(selmetraSetupNodeCheck.NodeId, new SelmetraSetupNode(nodeData.PopArray()));
                            nodeData.Clear();
                        }
                        else if (res == SelmetraSetupNodeCheck.NodeCheckResult.Error)
                        {
                            // An invalid node is only logged; its bytes stay in nodeData and the
                            // loop goes on.
                            log.Error($"Invalid node detected, id={selmetraSetupNodeCheck.NodeId}");
                        }
                    }

                    // Success requires the description and date-format nodes to decode; splitting
                    // into nodes alone does not count.
                    if (DecodeDescriptionNode())
                    {
                        log.Debug($"Setup block : nodes={nodeList.Count}, label={description}");
                        success = true;
                    }
                    else
                    {
                        log.Debug("Error in decoding setup description");
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e, $"Exception in decoding setup at node 0x{data:X}");
            }

            return success;
        }

        /// <summary>
        /// Returns false and leaves the value block untouched when there is no description node.
        /// Otherwise the block is rebuilt by concatenating every node's raw bytes, the updated
        /// description node included, and ValueBlock and Content change through SetValueBlock.
        /// </summary>
        public bool EncodeValueBlock()
        {
            bool success = true;
            var dataDequeue = new Deque<byte>();

            // Encode description node
            success &= EncodeDescriptionNode();
            if (!success)
            {
                return false;
            }

            foreach (var item in NodeList)
            {
                if (item.Key == SetupDescriptionNode)
                {
                    var splitter = new char[] {'\0' };
                    var data     = item.Value.GetData();              // item.Key = 130
                    var decoded  = System.Text.Encoding.UTF8.GetString(data);
                    var parts    = decoded.Split(splitter);
                }
                var rawData = item.Value.GetRawData();
                dataDequeue.PushArray(rawData);
            }

            success &= SetValueBlock(dataDequeue.PopArray());

            return success;
        }

        /// <summary>
        /// Layout: five 4-byte integers (version 1, Number, header length, value length,
        /// instrument-name length), then the header, value and UTF-8 instrument bytes. Example: a
        /// 10-byte header, a 30-byte value block and a 4-byte name give a 64-byte blob, with the
        /// header at 20–29, values at 30–59 and the name at 60–63; a missing block is written with
        /// length 0.
        /// </summary>
        public virtual byte[] GetDatabaseBlob()
        {
            var header      = HeaderBlock;
            var value       = ValueBlock;
            var instrument  = (InstrumentType != null) ? System.Text.Encoding.UTF8.GetBytes(InstrumentType) : null;

            int version         = 1;
            int number          = Number;
            int headerLength    = header == null ? 0 : header.Length; 
            int valueLength     = value  == null ? 0 : value.Length;
            int instrumentLength= instrument == null ? 0 : instrument.Length;

            //Merge all things into one blob
            //First all integers, which have a fixed size
            //Then the header value (varying length)
            //Then the rest (varying length)
            var blob    = new byte[20 + 
                                   headerLength + 
                                   valueLength  + 
                                   instrumentLength]; // 5 ints (4 bytes) = 20

            // BitConverter uses the machine's byte order, and CreateFromDatabaseBlob reads with
            // the same converter.
            var intBlob = BitConverter.GetBytes(version);
            blob[0]     = intBlob[0];
            blob[1]     = intBlob[1];
            blob[2]     = intBlob[2];
            blob[3]     = intBlob[3];

            intBlob     = BitConverter.GetBytes(number);
            blob[4]     = intBlob[0];
            blob[5]     = intBlob[1];
            blob[6]     = intBlob[2];
            blob[7]     = intBlob[3];

            intBlob     = BitConverter.GetBytes(headerLength);
            blob[8]     = intBlob[0];
            blob[9]     = intBlob[1];
            blob[10]    = intBlob[2];
            blob[11]    = intBlob[3];

            intBlob     = BitConverter.GetBytes(valueLength);
            blob[12]    = intBlob[0];
            blob[13]    = intBlob[1];
            blob[14]    = intBlob[2];
            blob[15]    = intBlob[3];

            intBlob     = BitConverter.GetBytes(instrumentLength);
            blob[16]    = intBlob[0];
            blob[17]    = intBlob[1];
            blob[18]    = intBlob[2];
            blob[19]    = intBlob[3];

            var index   = 20;
            if (headerLength > 0)
            {
                foreach (var item in header)
                {
                    blob[index++] = item;
                }
            }

            if (valueLength > 0)
            {
                foreach (var item in value)
                {
                    blob[index++] = item;
                }
            }

            if (instrumentLength > 0)
            {
                foreach (var item in instrument)
                {
                    blob[index++] = item;
                }
            }

            return blob;
        }

        /// <summary>
        /// Inverse of GetDatabaseBlob. An empty blob changes nothing. A null blob, a non-empty blob
        /// under 20 bytes, or lengths that run past its end throw to the caller, because nothing
        /// here catches them.
        /// </summary>
        public void CreateFromDatabaseBlob(byte[] dataBlob)
        {
            if (dataBlob.Length > 0)
            {
                var version = BitConverter.ToInt32(new byte[]{dataBlob[0], dataBlob[1], dataBlob[2], dataBlob[3]}, 0);

                var dlen    = new byte[]{dataBlob[4], dataBlob[5], dataBlob[6] , dataBlob[7]};
                var number  = BitConverter.ToInt32(dlen, 0);

                dlen[0]     = dataBlob[8];
                dlen[1]     = dataBlob[9];
                dlen[2]     = dataBlob[10];
                dlen[3]     = dataBlob[11];
                var headerLength = BitConverter.ToInt32(dlen, 0);
                var header       = new byte[headerLength];

                dlen[0]     = dataBlob[12];
                dlen[1]     = dataBlob[13];
                dlen[2]     = dataBlob[14];
                dlen[3]     = dataBlob[15];
                var valueLength = BitConverter.ToInt32(dlen, 0);
                var value       = new byte[valueLength];

                dlen[0]     = dataBlob[16];
                dlen[1]     = dataBlob[17];
                dlen[2]     = dataBlob[18];
                dlen[3]     = dataBlob[19];
                var instrumentLength = BitConverter.ToInt32(dlen, 0);
                var instrument       = new byte[instrumentLength];

                // Sections follow the 20-byte prefix back to back, each starting where the
                // previous one ends.
                int index   = 20;
                for (int i=0; i<headerLength; i++)
                {
                    header[i] = dataBlob[index + i];
                } 
                index += headerLength;

                for (int i = 0; i < valueLength; i++)
                {
                    value[i] = dataBlob[index + i];
                }
                index += valueLength;

                for (int i = 0; i < instrumentLength; i++)
                {
                    instrument[i] = dataBlob[index + i];
                }

                // Number is written straight to the field; an empty instrument section gives an
                // empty string, not null.
                this.number = number;
                InstrumentType = System.Text.Encoding.UTF8.GetString(instrument);

                // A zero-length header or value section is rejected by these setters, which leaves
                // whatever block this instance held before.
                SetHeaderBlock(header);
                SetValueBlock(value);

                // Decoding runs last so that NodeList, Description and TimeStamp reflect the
                // loaded value block; its result is not checked, so a blob with a bad description
                // node still loads.
                DecodeValueBlock();
            }
        }
        #endregion

        #region Interns
        /// <summary>
        /// Reads the label and timestamp from the description node and the single-byte date-format
        /// node. A missing node, a wrong part count or a bad date is thrown, logged and turned into
        /// false.
        /// </summary>
        private bool DecodeDescriptionNode()
        {
            try
            {
                SelmetraSetupNode descriptionNode;

                if (!nodeList.TryGetValue(SetupDescriptionNode, out descriptionNode))
                {
                    throw new Exception("description node not found");
                }
                var splitter    = new char[] {'\0'};
                var data        = descriptionNode.GetData();
                var decoded     = System.Text.Encoding.UTF8.GetString(data);
                var parts       = decoded.Split(splitter);

                if (parts.Length != 4)
                {
                    throw new Exception("invalid parts");
                }

                // Description is set before the date-format checks, so it can change even when the
                // method returns false.
                Description     = parts[0];

                SelmetraSetupNode  dateFormatNode;

                if (!nodeList.TryGetValue(DateFormatNode, out dateFormatNode))
                {
                    throw new Exception("format node not found");
                }

                var dateFormatData = dateFormatNode.GetData();
                if (dateFormatData?.Length != 1)
                {
                    throw new Exception("invalid dateFormatData");
                }

                // As in the header, parts 1 and 2 are joined into fourteen digits. The format byte
                // decides between day-first and month-first parsing, and any other byte value
                // fails.
                string timeString  = parts[1] + parts[2];
                timeString         = timeString.Replace("/", string.Empty); // Usual case
                timeString         = timeString.Replace(":", string.Empty);

                switch (dateFormatData[0])
                {
                    case 0x00:
                        TimeStamp = DateTime.ParseExact(timeString,"ddMMyyyyHHmmss",null);
                        break;
                    case 0x01:
                        TimeStamp = DateTime.ParseExact(timeString,"MMddyyyyHHmmss",null);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("format");
                }

                return true;
            }
            catch (Exception e)
            {
                log.Error(e, "DecodeDescriptionNode");
                return false;
            }
        }

        /// <summary>
        /// Writes the current Description into the description node and keeps the node's other
        /// NUL-separated parts; returns false only when that node is missing.
        /// </summary>
        private bool EncodeDescriptionNode()
        {
            bool success = false;
            SelmetraSetupNode descriptionNode = null;

            if (nodeList.TryGetValue(SetupDescriptionNode, out descriptionNode))
            {
                var splitter = new char[] {'\0'};
                var data     = descriptionNode.GetData();              // item.Key = 130
                var decoded  = System.Text.Encoding.UTF8.GetString(data);
                var parts    = decoded.Split(splitter);

                // Labels longer than 11 characters are cut to 11, and the shortened text is stored
                // back into Description.
                if (Description.Length > 11)
                {
                    Description = Description.Substring(0, 11);
                }

                decoded      = "\0\0\0";
                if (parts.Length > 0)
                {
                    parts[0] = Description;

                    // Example: existing data "Old\0A\0B\0" splits into four parts and becomes
                    // "New\0A\0B\0" for Description "New". With more than four parts, only the
                    // first four are kept.
                    switch (parts.Length)
                    {
                        case 0:
                            decoded = "";
                            break;
                        case 1:
                            decoded = parts[0] + "\0\0\0";
                            break;
                        case 2:
                            decoded = parts[0] + "\0" + parts[1] + "\0\0";
                            break;
                        case 3:
                            decoded = parts[0] + "\0" + parts[1] + "\0" + parts[2] + "\0";
                            break;
                        default:
                            decoded = parts[0] + "\0" + parts[1] + "\0" + parts[2] + "\0" + parts[3];
                            break;
                    }
                }

                // Should this be 7 bit encoding? But then we need to group 8 bytes together (8*7=56bits=7bytes)
                byte[] rawData  = System.Text.Encoding.UTF8.GetBytes(decoded);
                // SetData rebuilds the node's raw bytes and checksum, so the concatenation in
                // EncodeValueBlock picks up the new label.
                descriptionNode.SetData(rawData);
                success = true;
            }

            return success;
        }
        #endregion
    }
}
