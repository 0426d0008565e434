using System;
using Selmetra.TORRAFEN.BuildingBlocks;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.Identification;
using Selmetra.TORRAFEN.DeviceDriver.FrameHandling;

namespace Selmetra.TORRAFEN.DeviceDriver.ProtocolHandling
{
    /// <summary>
    /// Class FrameProtocol
    /// </summary>
    public abstract class FrameProtocol<DATAWORD> : IProtocol<DATAWORD>
    {
        #region public enum

        /// <summary>
        /// Return codes of CheckInputData. The numbers are what layers return as int, so they must
        /// not be renumbered.
        /// </summary>
        public enum DataValidity
        {
            Undefined = 0,
            InputDataValid = 1,
            ShiftInputData = 2,
            ExpandInputData = 3,
            EraseInputData = 4
        }

        #endregion

        #region Fields

        bool resetactivated = false;

        #endregion

        #region Abstract methods

        /// <summary>
        /// Check Input Data
        /// </summary>
        public abstract FrameProtocol<DATAWORD>.DataValidity CheckInputData(IDeque<DATAWORD> inputDataBuffer);

        /// <summary>
        /// Construct Response Frame
        /// </summary>
        public abstract ResponseFrame ConstructResponseFrame(IDeque<DATAWORD> inputDataBuffer);

        /// <summary>
        /// Construct Output Data
        /// </summary>
        public abstract IDeque<DATAWORD> ConstructOutputData(CommandFrame commandToSend);

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="identification"></param>
        public FrameProtocol(string identification)
        {
            Assert.NotNullOrEmpty(identification, "Identification not specified");
            this.Identification = identification;

            // Initialize
            this.Flawless = true;
            // Each read starts with one word; ProcessInputData asserts that every received chunk
            // has exactly this size.
            this.InputDataSize = 1;
            this.InputDataBuffer = new Deque<DATAWORD>();
            this.OutputDataBuffer = new Deque<DATAWORD>();
            this.IsProcessingInput = false;
        }

        #endregion

        #region Properties

        public IDeque<DATAWORD> InputDataBuffer { get; set; }
        public IDeque<DATAWORD> OutputDataBuffer { get; set; }

        #endregion

        #region IDentifialble implementation

        public string Identification
        {
            get;
            private set;
        }

        public bool Flawless
        {
            get;
            set;
        }

        #endregion
        #region IProtocol implementation

        /// <summary>
        /// Size of a basic Input data unit.
        /// Greater than 1 for non byte stream protocols, i.e. frame protocols that depend on preceding data (like: length control)
        /// </summary>
        public virtual int InputDataSize
        {
            get;
            private set;
        }

        public virtual bool IsProcessingInput
        {
            get;
            private set;
        }

        /// <summary>
        /// The setter ignores the given value and always clears the flag.
        /// </summary>
        public bool ResetProtocolActivated
        {
            get
            {
                return resetactivated;
            }

            set
            {
                resetactivated = false;
            }
        }

        /// <summary>
        /// Save input data
        /// </summary>
        public virtual ResponseFrame SaveInputData(DATAWORD[] receivedData)
        {
            return null;
        }


        /// <summary>
        /// Parsing input data
        /// </summary>
        public virtual ResponseFrame ParseInputData()
        {
            return null;
        }

        /// <summary>
        /// A single-word array is passed to ProcessInputData. Longer arrays are fed from offset in
        /// chunks of InputDataSize, advancing offset, until a frame is built or the array ends.
        /// </summary>
        public virtual ResponseFrame ProcessInputMultiData(DATAWORD[] receivedData, ref int offset)
        {
            if (receivedData.Length == 1)
            {
                return ProcessInputData(receivedData);
            }
            while (offset < receivedData.Length)
            {
                DATAWORD[] chunk = new DATAWORD[Math.Min(this.InputDataSize, receivedData.Length - offset)];
                Array.Copy(receivedData, offset, chunk, 0, chunk.Length);
                offset += chunk.Length;
                ResponseFrame frame = ProcessInputData(chunk);
                if (frame != null)
                {
                    return frame;
                }
            }
            return null;
        }

        /// <summary>
        /// Process Input Data
        /// </summary>
        public virtual ResponseFrame ProcessInputData(DATAWORD[] receivedData)
        {
            // NOTE: inputDataSize may change after each invocation. InputDataBuffer may be cleared
            Assert.NotNull(receivedData);
            // An empty chunk or a chunk of the wrong size fails here before anything is buffered.
            Assert.IsPositive(receivedData.Length);
            Assert.AreEqual(receivedData.Length, this.InputDataSize);

            ResponseFrame receivedFrame = null;

            InputDataBuffer.PushArray(receivedData);

            // Undefined and ExpandInputData leave the buffer as it is, so the next chunk is
            // appended and checked again.
            switch (CheckInputData(InputDataBuffer))
            {
                case DataValidity.InputDataValid:

                    receivedFrame = ConstructResponseFrame(InputDataBuffer);
                    // The buffer is cleared only after the frame is built. If construction throws,
                    // the stale words stay and are checked again with the next chunk.
                    InputDataBuffer.Clear();
                    break;

                case DataValidity.ShiftInputData:

                    // Dropping one word from the front resynchronizes on a stream that started
                    // mid-frame, one word per call.
                    InputDataBuffer.PopFront();
                    break;

                case DataValidity.EraseInputData:

                    InputDataBuffer.Clear();
                    break;
            }

            return receivedFrame;
        }

        /// <summary>
        /// Process Output Data
        /// </summary>
        public virtual DATAWORD[] ProcessOutputData(CommandFrame commandToSend)
        {
            Assert.NotNull(commandToSend);

            OutputDataBuffer.Clear();
            // The buffer is replaced by whatever the subclass returns; in LayeredProtocol this is
            // the same OutputDataBuffer instance.
            OutputDataBuffer = ConstructOutputData(commandToSend);

            // PopArray empties the buffer, so it holds no leftover data between commands.
            return OutputDataBuffer.PopArray();
        }

        #endregion
    }
}
