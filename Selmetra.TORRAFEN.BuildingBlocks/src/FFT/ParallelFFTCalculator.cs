/*
 * Runs the same staged transform as FFTCalculator, with each stage's output range split across all
 * processors. The current thread and ProcessorCount - 1 tasks each fill one slice, and the stage
 * waits for all of them before the buffers swap, because every stage reads the whole previous
 * result.
 */
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.BuildingBlocks.FFT
{
    public sealed class ParallelFFTCalculator : AbstractFFTCalculator
    {
        private readonly Complex[] temp;
        public ParallelFFTCalculator(long size) : base(size)
        {
            this.temp = new Complex[size];
        }

        protected override void AbstractFFT(Complex[] from, Complex[] to, Complex[] coefficient)
        {
            var temp1 = (this.depth % 2 == 0) ? to : temp;
            var temp2 = (this.depth % 2 == 0) ? temp : to;

            var processors = System.Environment.ProcessorCount;
            var taskList = new Task[processors - 1];

            // Slice bounds: with size 1024 and 3 processors they are 0, 341, 682, 1024, so the
            // last slice takes the remainder. With one processor no tasks start and the current
            // thread fills the whole range.
            var partition = new long[processors + 1];

            for (var index = 0;index < processors;index++)
            {
                partition[index] = this.size / processors * index; // NOLINT
            }

            partition[processors] = this.size;

            from.CopyTo(temp1, 0);

            for (var depthIndex = 1;depthIndex <= depth;depthIndex++)
            {
                var threadsCounter = 0L;

                // Background tasks take partitions 1 to n-1; the current thread takes partition 0 (FFTWorker below)
                for (var index = 0;index < processors - 1;index++)
                {
                    // Copies taken per loop pass so each task reads this stage's buffers and
                    // depth, not the values after the swap below.
                    var currentFrom = temp1;
                    var currentTo = temp2;
                    var currentDepthIndex = depthIndex;

                    taskList[index] = Task.Factory.StartNew(() =>
                    {
                        // Each task takes a distinct counter value from 1 to processors - 1, so
                        // together they cover slices 1 onward, in whatever order they happen to
                        // start.
                        var currentThreadsCounter = Interlocked.Increment(ref threadsCounter);

                        var fromLimit = partition[currentThreadsCounter];
                        var toLimit = partition[currentThreadsCounter + 1];

                        FFTWorker(currentFrom, currentTo, coefficient, currentDepthIndex, fromLimit, toLimit);
                    });
                }

                FFTWorker(temp1, temp2, coefficient, depthIndex, partition[0], partition[1]);

                // Must finish before the swap, or the next stage would read slices still being
                // written.
                Task.WaitAll(taskList);

                // Swap the temporary buffers for the next iteration
                var temp = temp2;
                temp2 = temp1;
                temp1 = temp;
            }
        }
    }
}
