/*
 * Decodes instrument screen captures into a GDI+ image with a timestamp. Callers hand bytes in
 * through the constructor or AddBlock, which buffer them in blockData, and then call one decoder.
 * DecodePng and DecodePNGFromReport handle PNG data, and the latter also reads a creation time
 * from the PNG text metadata. Decode handles the FBRLE2D format: it checks the header, reads the
 * capture time, fills the palettes and run-length expands the pixels into the shared 320x240
 * bitmap. Each decoder publishes its result through Image and TimeStamp and reports success as a
 * bool, logging rather than throwing on errors.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Logger;

using System;

using System.Drawing;
using System.Drawing.Imaging;

using System.IO;
using Selmetra.TORRAFEN.BuildingBlocks.PNG;
using Encoding = System.Text.Encoding;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// screen class
    /// </summary>
    public class SelmetraScreen
    {
        private readonly ILogger log = Log.ForContext<SelmetraScreen>();
        protected Image             image;
        protected string signature;
        /// <summary>
        /// Holds bytes queued by AddBlock until a decoder takes them out with PopArray.
        /// </summary>
        protected IDeque<byte> blockData = new Deque<byte>();
        /// <summary>
        /// Palette index of each pixel RleUncompressImage draws, appended in drawing order so that
        /// back-reference runs can copy earlier pixels by counting back from the end.
        /// </summary>
        protected IDeque<byte> imgData = new Deque<byte>();
        /// <summary>
        /// Shared drawing surface, created once and reused by every Decode call.
        /// </summary>
        protected Bitmap            bitmap;
        protected DateTime timeStamp;
        protected Color[]           colorMap;
        protected Color[] blackwhiteMap;
        private   const int Width = 320;
        private   const int Height = 240;
        /// <summary>
        /// Number of palette entries actually read from the data; indices from here up to
        /// ColorMapSize - 1 are black.
        /// </summary>
        private   const int NumColours = 96;
        private   const int ColorMapSize = 256;
        private   const string SignatureRLE = "FBRLE2D";

        public DateTime TimeStamp
        {
            get => timeStamp;
            set => timeStamp = value;
        }

        public Image Image => image;

        /// <summary>
        /// screen constructor
        /// </summary>
        /// <param name="data">buffer</param>
        public SelmetraScreen(byte[] data = null)
        {
            // initializing colors and gray tones
            bitmap       = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            colorMap     = new Color[ColorMapSize];
            blackwhiteMap = new Color[ColorMapSize];

            // A null data argument adds nothing, leaving blockData empty until AddBlock is called.
            AddBlock(data);
        }

        /// <summary>
        /// add block
        /// </summary>
        /// <param name="block">buffer</param>
        public void AddBlock(byte[] block)
        {
            if (block != null)
            {
                this.blockData.PushArray(block);
            }
        }

        /// <summary>
        /// decode screen image from raw data
        /// </summary>
        /// <param name="screen">screenshown</param>
        /// <returns>success</returns>
        public bool DecodePNGFromReport(out byte[] screen)
        {
            var result = false;
            screen = null;

            try
            {
                // With an empty array the previous image stays in place.
                screen = this.blockData.PopArray();
                if (screen.Length != 0)
                {
                    using (var stream = new MemoryStream(screen))
                    using (var decoded = Image.FromStream(stream))
                    {
                        // Copying into a new Bitmap lets the stream and the decoded image be
                        // disposed here, because an image from Image.FromStream needs its stream
                        // kept open.
                        image = new Bitmap(decoded);
                    }
                }

                // Now is the fallback when no usable creation time is found below.
                timeStamp = DateTime.Now;

                // To change the time stamp for PNG from the CreationTime in MetaData
                var reader = FileHelper.CreatePngReader(new MemoryStream(screen));
                reader.SetCrcCheckDisabled();
                var meta = reader.GetMetadata();
                // The text is expected as day-month-year and hour:minute:second joined by a comma;
                // any other shape, or a value that DateTime rejects, keeps the Now timestamp.
                var createTime = meta.GetTxtForKey("Creation Time");
                if (createTime != null && createTime != "")
                {
                    try
                    {
                        var temp = createTime.Split(',');
                        if (temp.Length == 2)
                        {
                            var temp1 = temp[0].Split('-');
                            if (temp1.Length == 3)
                            {
                                var temp2 = temp[1].Split(':');
                                // Three or more time parts are accepted, and only the first three
                                // are used.
                                if (temp2.Length >= 3)
                                {
                                    int day, month, year, hour, minute, second;

                                    day    = int.Parse(temp1[0]);
                                    month  = int.Parse(temp1[1]);
                                    year   = int.Parse(temp1[2]);
                                    hour   = int.Parse(temp2[0]);
                                    minute = int.Parse(temp2[1]);
                                    second = int.Parse(temp2[2]);
                                    timeStamp = new DateTime(year, month, day, hour, minute, second);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Nothing: creation time is not in the expected format.
                    }
                }

                // An exception anywhere before this point, including in the metadata read, returns
                // false even if image was already replaced above.
                result = true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "DecodePNGFromReport - Exception in decoding image");
            }

            return result;
        }
        /// <summary>
        /// decode PNG screen image from raw data
        /// </summary>
        /// <returns></returns>
        public bool DecodePng()
        {
            try
            {
                // With nothing queued there is nothing to decode, and the method returns false
                // with image and timestamp untouched.
                if (this.blockData.Count > 0)
                {
                    // Same decode as DecodePNGFromReport but with no metadata timestamp; a null
                    // PopArray result returns false.
                    byte[] rawScreen = this.blockData.PopArray();
                    if (rawScreen != null)
                    {
                        using (var stream = new MemoryStream(rawScreen))
                        using (var decoded = Image.FromStream(stream))
                        {
                            image = new Bitmap(decoded);
                        }
                        // timestamp not supported
                        timeStamp = DateTime.Now;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "decoding PNG raw data:" + ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// decode screen image from raw data
        /// </summary>
        /// <returns>success</returns>
        public bool Decode()
        {
            try
            {
                if (this.blockData.Count > 0)
                {
                    var rawScreen = this.blockData.PopArray();
                    if (rawScreen != null)
                    {
                        var offset = 0;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        // Bytes 0 to 6 must spell the signature exactly; a buffer shorter than
                        // seven bytes throws here, and the catch returns false.
                        this.signature = Encoding.UTF8.GetString(rawScreen, offset, 7);
                        this.log.Verbose("   screen signature is " + this.signature);
                        if (this.signature != SignatureRLE)
                        {
                            this.log.Error("SelmetraScreen.Decode - signature read from buffer is " + this.signature +
                                           " and should be FBRLE2D");
                            return false;
                        }

                        // Byte 7 is skipped. Every field below is read at a fixed position, so the
                        // offset that BinToUShort leaves behind is never used.
                        offset = 8;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var year = SelmetraDataConverter.BinToUShort(rawScreen, ref offset, false);
                        this.log.Verbose($"   screen year is {year}");

                        // Bytes 10 to 14 hold month, day, hour, minute and second, one byte each.
                        offset = 10;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var month = (int)rawScreen[offset];
                        this.log.Verbose($"   screen month is {month}");

                        offset = 11;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var day = (int)rawScreen[offset];
                        this.log.Verbose($"   screen day is {day}");

                        offset = 12;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var hour = (int)rawScreen[offset];
                        this.log.Verbose($"   screen hour is {hour}");

                        offset = 13;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var minutes = (int)rawScreen[offset];
                        this.log.Verbose($"   screen minutes is {minutes}");

                        offset = 14;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        var seconds = (int)rawScreen[offset];
                        this.log.Verbose($"   screen seconds is {seconds}");
                        // Years outside 1 to 9999 are rejected here, and a bad month, day or time
                        // byte makes the DateTime constructor throw; both cases end in the catch
                        // returning false.
                        if (year >= 1 && year <= 9999)
                        {
                            this.timeStamp = new DateTime(year, month, day, hour, minutes, seconds);
                            this.log.Verbose($"   screen timestamp is {this.timeStamp}");
                        }
                        else
                        {
                            throw new ArgumentException("Invalid year specified");
                        }

                        offset = 15;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        // Two palettes of 96 three-byte entries follow the header at byte 15, 288
                        // bytes each, so the pixel data starts at 15 + 576 = 591.
                        this.FillPalettes(rawScreen, 15);
                        offset = 591;
                        this.log.Verbose($"   screen decoding offset {offset}");
                        this.RleUncompressImage(rawScreen, 591);
                        // Cloned because the next Decode draws into the same bitmap and would
                        // otherwise change the published image.
                        this.image = (Image)this.bitmap.Clone();
                        this.log.Verbose("SelmetraScreen.Decode succeeded");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex, "Exception in decoding image");
                return false;
            }
            return false;
        }

        /// <summary>
        /// save screen image to PNG file
        /// </summary>
        /// <param name="fileName">file to be written</param>
        public void SaveToPng(string fileName)
        {
            // A missing image or a null file name makes this a no-op rather than an error.
            if (this.image != null && fileName != null)
            {
                this.image.Save(fileName, ImageFormat.Png);
            }
        }

        /// <summary>
        /// fill colour and grayscale palettes
        /// </summary>
        /// <param name="rawData">raw screen data</param>
        /// <param name="offs">palette offset value</param>
        private void FillPalettes(byte[] rawData, int offs)
        {
            this.log.Verbose($"       screen FillPalettes Start at offset {offs}");

            Assert.NotNull(rawData, "RawData not specified");

            byte blue = 0;
            byte green = 0;
            byte red = 0;

            // Each entry is stored as blue, green, red in that order and becomes an opaque Color.
            for (var bytePixel = 0; bytePixel < NumColours; bytePixel++)
            {
                // If the data runs out, offs stops advancing and the last component values read
                // are reused, so the remaining entries repeat those components.
                if (offs >= 0 && offs < rawData.Length)
                {
                    blue = rawData[offs++];
                }
                if (offs >= 0 && offs < rawData.Length)
                {
                    green = rawData[offs++];
                }
                if (offs >= 0 && offs < rawData.Length)
                {
                    red = rawData[offs++];
                }

                this.colorMap[bytePixel] = Color.FromArgb(red, green, blue);
            }

            // Indices 96 to 255 are filled black, which is what any plain pixel byte from 96 to
            // 127 will show.
            for (var bytePixel = NumColours; bytePixel < ColorMapSize; bytePixel++)
            {
                this.colorMap[bytePixel] = Color.FromArgb(0, 0, 0);
            }

            // The second set of 96 triples continues where the colour palette ended, offs having
            // advanced by 288.
            for (var bytePixel = 0; bytePixel < NumColours; bytePixel++)
            {
                if (offs >= 0 && offs < rawData.Length)
                {
                    blue = rawData[offs++];
                }
                if (offs >= 0 && offs < rawData.Length)
                {
                    green = rawData[offs++];
                }
                if (offs >= 0 && offs < rawData.Length)
                {
                    red = rawData[offs++];
                }

                this.blackwhiteMap[bytePixel] = Color.FromArgb(red, green, blue);
            }

            for (var bytePixel = NumColours; bytePixel < ColorMapSize; bytePixel++)
            {
                this.blackwhiteMap[bytePixel] = Color.FromArgb(0, 0, 0);
            }
        }

        /// <summary>
        /// RLE uncompress screen image
        /// </summary>
        /// <param name="rawData">raw screen data</param>
        /// <param name="offset">start offset value</param>
        private void RleUncompressImage(byte[] rawData, int offset)
        {
            Assert.NotNull(rawData, "RawData not specified");

            int lineCount;
            int bytePixel;
            var rawIndex = offset;
            byte byteValue = 0;
            byte tempValue;
            int runCount = 0;
            byte ctrlByte = 0;
            int tempPos = 0;

            // Each of the 240 lines is filled with 320 pixels from a stream of control bytes, and
            // a run describes count + 2 pixels, either of one colour or copied from earlier lines.
            for (lineCount = 0; lineCount < Height; lineCount++)
            {
                bytePixel = 0;
                while (bytePixel < Width)
                {
                    // When rawIndex has passed the end, ctrlByte keeps its previous value instead
                    // of being read.
                    if (rawIndex >= 0 && rawIndex < rawData.Length)
                    {
                        ctrlByte = rawData[rawIndex];
                    }
                    // A set high bit marks a two-byte run header; otherwise the control byte
                    // itself is the pixel's palette index.
                    if ((ctrlByte & 0x80) > 0)
                    {
                        if (rawIndex >= 0 && rawIndex < rawData.Length)
                        {
                            // The low seven bits choose the run type and the next byte gives the
                            // length, so 0x85 0x03 paints five pixels of palette entry 5.
                            byteValue = (byte)(rawData[rawIndex++] & 0x7F);
                            runCount = rawData[rawIndex++] + 2;
                        }
                        else
                        {
                            bytePixel = Width; // exit while-loop
                        }
                        // Values 0 to 95 are single-colour runs.
                        if (byteValue < NumColours)
                        {
                            for (; runCount > 0; runCount--)
                            {
                                try
                                {
                                    // Run pixels past the end of the line are counted off but
                                    // neither drawn nor stored, so a run never wraps onto the next
                                    // line.
                                    if (bytePixel < Width)
                                    {
                                        imgData.PushBack(byteValue);
                                        bitmap.SetPixel(bytePixel, lineCount, colorMap[byteValue]);
                                    }

                                    bytePixel++;
                                }
                                catch (Exception ex)
                                {
                                    // A failing pixel is logged and the run continues with the
                                    // next count, without advancing bytePixel.
                                    log.Error("Screen decoding error(if (bytePixel < SelmetraScreen.NumColours). exception message is " + ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // Values 96 to 127 copy from (128 - value) lines back: 0xFF copies
                            // from 320 entries back and 0xE0 from 32 lines back. This lands on the
                            // same column when every earlier line stored exactly 320 entries.
                            tempPos = imgData.Count - (Width * (128 - byteValue));
                            for (; runCount > 0; runCount--)
                            {
                                try
                                {
                                    if (bytePixel < Width)
                                    {
                                        tempValue = imgData[tempPos++];
                                        // Each copied index is pushed too, keeping one imgData
                                        // entry per drawn pixel.
                                        imgData.PushBack(tempValue);
                                        bitmap.SetPixel(bytePixel, lineCount, colorMap[tempValue]);
                                    }
                                    bytePixel++;
                                }
                                catch (Exception ex)
                                {
                                    log.Error("Screen decoding error. (for (; runCount > 0; runCount--)). exception message is " + ex.Message);
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // rawIndex advances only here, by one byte per plain pixel.
                            if (bytePixel < Width)
                            {
                                imgData.PushBack(ctrlByte);
                                rawIndex++;
                                bitmap.SetPixel(bytePixel, lineCount, colorMap[ctrlByte]);
                            }
                            bytePixel++;
                        }
                        catch (Exception ex)
                        {
                            log.Error("Screen decoding error. exception message is " + ex.Message);
                        }
                    }
                }
            }
            this.log.Verbose($"       screen RleUncompressImage End at offset {offset}");
        }
    }
}
