using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling
{
    /// <summary>
    /// This class contains all basic properties and implementations for a protocol.
    /// </summary>
    public abstract class FrameProtocol : IProtocol, IDentifialble
    {
        /// <summary>
        /// This property holds the unique identification for the protocol.
        /// </summary>
        public string Identification { get; private set; }
        /// <summary>
        /// This property holds the data which has been received.
        /// </summary>
        public IDeque<byte> InputDataBuffer { get; set; }
        /// <summary>
        /// this property holds the validity of the protocol or connection respectively. It is false if any parsing error has occurred.
        /// </summary>
        public bool Flawless { get; set; }

        /// <summary>
        /// This property holds if the protocol converter is in process of decoding data
        /// </summary>
        public virtual bool IsDecoding { get; private set; }

        /// <summary>
        /// This property holds the data to send.
        /// </summary>
        public IDeque<byte> OutputDataBuffer { get; set; }

        public FrameProtocol(string identification)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            Identification = identification;
            Flawless = true;
            InputDataBuffer = new Deque<byte>();
            OutputDataBuffer = new Deque<byte>();
            IsDecoding = false;
        }

        public virtual ResponseFrame Decode(byte[] receivedData, ref int offset)
        {
            // The bytes are decoded from offset, advancing it, until a frame is built or the
            // array ends.
            ResponseFrame frame = null;
            while (frame == null && offset < receivedData.Length)
            {
                frame = Decode(receivedData[offset++]);
            }
            return frame;
        }

        /// <summary>
        /// This method decodes the received data from a device.
        /// </summary>
        /// <returns>A frame or Null if the frame has no valid data</returns>
        public virtual ResponseFrame Decode(byte received)
        {
            ResponseFrame l_ResponseFrame = null;

            // Bytes are collected one at a time until CheckInputData decides what happens to the
            // buffer.
            InputDataBuffer.PushBack(received);

            DataValidity dataValidity = CheckInputData(InputDataBuffer);

            switch (dataValidity)
            {
                case DataValidity.InputDataValid:
                    {
                        // The layers consume the buffer while they build the frame, and it is
                        // cleared afterwards so that nothing left over is carried into the next
                        // frame.
                        l_ResponseFrame = ConstructResponseFrame(InputDataBuffer);
                        InputDataBuffer.Clear();
                        break;
                    }
                case DataValidity.ShiftInputData:
                    {
                        // Only the oldest byte is dropped, so a frame start that comes later in
                        // the buffer is still found.
                        InputDataBuffer.PopFront();
                        break;
                    }
                case DataValidity.EraseInputData:
                    {
                        InputDataBuffer.Clear();
                        break;
                    }
                // ExpandInputData and Undefined keep the buffer as it is and wait for more bytes.
                default:
                    break;
            }

            return l_ResponseFrame;
        }

        /// <summary>
        /// This method converts a CommandFrame to a data stream.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public virtual byte[] Encode(CommandFrame frame)
        {
			Assert.NotNull(frame);
			OutputDataBuffer.Clear();

			// ConstructOutputData may return a different deque, and that deque replaces the
			// buffer.
			OutputDataBuffer = ConstructOutputData(frame);

            // PopArray hands out the encoded bytes; the next Encode call clears the buffer again
            // in any case.
            return OutputDataBuffer.PopArray();
        }

        /// <summary>
        /// This method returns an output data frame which depends on the command frame which shall be sent.
        /// </summary>
        /// <param name="commandToSend">The Command Frame which delivers the necessary information for construction of the output data.</param>
        /// <returns>An IDeque<byte> object which contains the data for the command.</returns>
        public abstract IDeque<byte> ConstructOutputData(CommandFrame commandToSend);

        /// <summary>
        /// This method constructs a response frame based on the given input data.
        /// </summary>
        /// <param name="inputDataBuffer">The data which has been received.</param>
        /// <returns>A Response Frame which holds the received command code and the received data.</returns>
        public abstract ResponseFrame ConstructResponseFrame(IDeque<byte> inputDataBuffer);

        /// <summary>
        /// This method is a helper for the decoding method. If it evaluates the available input data
        /// and returns any of the DataValidity results, the decoding method behaves accordingly:
        /// </summary>
        /// <param name="inputDataBuffer">The data which has been passed from the port to the decoding process.</param>
        /// <returns></returns>
        public abstract DataValidity CheckInputData(IDeque<byte> inputDataBuffer);

        /// <summary>
        /// LayeredProtocol casts the int results of the layers to this enum; the layers return its
        /// members as int.
        /// </summary>
        public enum DataValidity
        {
            Undefined,
            /// <summary>
            /// All passed input data is valid.
            /// </summary>
            InputDataValid,
            /// <summary>
            /// The first input data byte is corrupted and mus be removed from the queue.
            /// </summary>
            ShiftInputData,
            /// <summary>
            /// The input data his incomplete and more bytes are needed.
            /// </summary>
            ExpandInputData,
            /// <summary>
            /// All available input data is corrupted and must be removed.
            /// </summary>
            EraseInputData
        }
    }
}
