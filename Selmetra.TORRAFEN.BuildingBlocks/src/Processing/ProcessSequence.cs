using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selmetra.TORRAFEN.BuildingBlocks.Processing
{
    /// <summary>
    /// A process sequence is a contanier of process steps.
    /// </summary>
    /// <typeparam name="TValue">The value type.</typeparam>
    public class ProcessSequence<TValue> : IProcessSequence<TValue>
    {
        /// <summary>
        /// Gets the number of process steps.
        /// </summary>
        public int NumberOfProcessSteps
        {
            get
            {
                return processSequence.Count;
            }
        }

        /// <summary>
        /// Gets the process steps.
        /// </summary>
        public IProcessStep<TValue>[] ProcessSteps
        {
            get
            {
                // Returns a copy, so changing the array does not change the sequence.
                IProcessStep<TValue>[] processSteps = new IProcessStep<TValue>[NumberOfProcessSteps];

                processSequence.CopyTo(processSteps, 0);

                return processSteps;
            }
        }

        /// <summary>
        /// Adds a process step to the sequence.
        /// </summary>
        /// <param name="processStep"></param>
        public void AddProcessStep(IProcessStep<TValue> processStep)
        {
            // Null and repeated steps are accepted, and a repeated step runs once per time it was
            // added.
            processSequence.Add(processStep);
        }

        /// <summary>
        /// Checks if given process step exists in the sequence.
        /// </summary>
        /// <param name="processStep"></param>
        /// <returns></returns>
        public bool ContainsProcessStep(IProcessStep<TValue> processStep)
        {
            return processSequence.Contains(processStep);
        }

        /// <summary>
        /// Perform the process sequence.
        /// </summary>
        /// <param name="dataValueMap"></param>
        /// <returns></returns>
        public bool ProcessData(IDataValueMap<TValue> dataValueMap)
        {
            bool flawless = true;

            foreach (IProcessStep<TValue> processStep in processSequence)
            {
                //
                // Take the returned value as a flag...
                //
                flawless &= processStep.ProcessData(dataValueMap);
            }

            return flawless;
        }
        // **** THE DATA ****

        // The process steps in the sequence.

        private Collection<IProcessStep<TValue>> processSequence = new Collection<IProcessStep<TValue>>();

    }
}
