/*
 * Immutable progress report: Actual steps out of Max, whether to show it, and whether cancelling
 * is offered, which defaults to true.
 */
using System;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class Progress
    {
        public Progress(int max, int actual, bool show, bool cancel = true)
        {
            Max = max;
            Actual = actual;
            Show = show;
            Cancel = cancel;
        }

        public int Max {get; private set;}
        public int Actual {get; private set;}
        public bool Show {get; private set;}
        public bool Cancel {get; private set;}
    }
}
