/*
 * Backs an activation dialog. Each edit of the three key fields re-validates their combined string
 * to enable or disable the activate button. Activate blocks its calling thread until one of the
 * two commands sets the shared finished event, and returns the shared activated flag. It therefore
 * has to run on a thread other than the one that executes the commands.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using GalaSoft.MvvmLight.Command;

namespace Selmetra.TORRAFEN.UserInterface.ViewModel
{
    public class ActivationViewModel : ViewModel
    {                
        private bool                  activated;        
        private readonly ManualResetEvent finished = new ManualResetEvent(false);
        
        public async Task<bool> Activate()
        {                                    
            // Resetting before the wait discards a Set left from an earlier round, and clearing
            // activated means only the activate command yields true.
            activated = false;
            finished.Reset();            
            finished.WaitOne();
            // The value is already known here; all waiting happened synchronously in WaitOne.
            return await Task.FromResult(activated);
        }

        private string activationKey1 = string.Empty;
        public  string ActivationKey1
        {
            get => activationKey1;
            set
            {
                activationKey1 = value;
                RaisePropertyChanged(() => ActivationKey1);
                CheckActivationKeys();
            }
        }

        private string activationKey2 = string.Empty;
        public  string ActivationKey2
        {
            get => activationKey2;
            set
            {
                activationKey2 = value;
                RaisePropertyChanged(() => ActivationKey2);
                CheckActivationKeys();
            }
        }

        private string activationKey3 = string.Empty;
        public  string ActivationKey3
        {
            get => activationKey3;
            set
            {
                activationKey3 = value;
                RaisePropertyChanged(() => ActivationKey3);
                CheckActivationKeys();
            }
        }

        /// <summary>
        /// Runs after every key field change, so ActivationButtonEnabled follows the current
        /// combination of all three fields.
        /// </summary>
        private void CheckActivationKeys()
        {
            string keyString = ActivationKey.ComposeKeyString(activationKey1, activationKey2, activationKey3);
            ActivationButtonEnabled = ActivationKey.IsActivationKeyValid(keyString);
        }


        /// <summary>
        /// The key is written before the flag and event are set, so an exception from
        /// WriteActivationKey leaves Activate still waiting.
        /// </summary>
        public RelayCommand ActivateCommand =>
            new RelayCommand(() =>
            {                
                WriteRegistry();
                activated = true;
                finished.Set();
            }
            );

        /// <summary>
        /// Demo leaves activated false, so Activate returns false and no key is written.
        /// </summary>
        public RelayCommand DemoCommand =>
            new RelayCommand(() =>
            {
                activated = false;
                finished.Set();
            }
            );

        void WriteRegistry()
        {
          
            // Composes the same string CheckActivationKeys validated, from the same three fields.
            string key = ActivationKey.ComposeKeyString(activationKey1, activationKey2, activationKey3);
            SubsystemControl.Classes.ActivationKey.WriteActivationKey(key);

        }

        private bool activationButtonEnabled;
        public  bool ActivationButtonEnabled {
            get => activationButtonEnabled;
            set => Set(ref activationButtonEnabled, value);
        }
    }
}
