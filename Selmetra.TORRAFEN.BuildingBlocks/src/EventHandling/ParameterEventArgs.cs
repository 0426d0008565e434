using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.Common;
using System;

namespace Selmetra.TORRAFEN.BuildingBlocks.EventHandling
{
    /// <summary>
    /// Represents arguments for a generic parameter event.
    /// </summary> 
    public class ParameterEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor for the ParameterEventArgs.
        /// </summary>
        /// <param name="parameters">Set of parameters to associate with this event.</param>
        public ParameterEventArgs(params object[] parameters)
        {
            // Calling with no arguments gives an empty array. Only an explicit null fails the
            // assert.
            Assert.NotNull(parameters);

            this.Parameters = new Params(parameters);
        }

        /// <summary>
        /// A set of application-defined parameters.
        /// </summary>
        public Params Parameters { get; private set; }
    }
}
