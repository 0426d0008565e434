/*
 * Collects candidate timestamps for one snapshot from its setup, screen, waveforms and trigger,
 * ignoring inputs that are null or not set. Get returns the best one: the waveform time first,
 * then the trigger, then the setup, then the screen time, which may itself be the default
 * DateTime.
 */
using System;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
   public class SelmetraSnapShotInfoTimestamp {
      DateTime setup = new DateTime();
      DateTime screen = new DateTime();
      DateTime wave = new DateTime();
      DateTime trigger = new DateTime();

      public DateTime Get()
      {
         if (wave.IsSet()) return wave;
         if (trigger.IsSet()) return trigger;
         if (setup.IsSet()) return setup;
         return screen;
      }

      public void Add(SelmetraSetup s) {
         if (s!=null && s.TimeStamp.IsSet())
         {
            setup = s.TimeStamp;
         }
      }

      public void AddTrigger(DateTime time)
      {
         if (time.IsSet())
         {
            trigger = time;
         }
      }

      public void Add(SelmetraScreen s) {
         if (s != null && s.TimeStamp.IsSet())       
         {
            screen = s.TimeStamp;
         }
      }

      public void Add(SelmetraWaveform s) {
         if (s != null && s.TimeStamp.IsSet())           
         {
            // Across several waveforms only the latest timestamp is kept.
            if (!wave.IsSet() || s.TimeStamp > wave)
            {
               wave = s.TimeStamp;
            }
         }
      }
   }
}
