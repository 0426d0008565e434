using Selmetra.TORRAFEN.BuildingBlocks.EventHandling;
using Selmetra.TORRAFEN.BuildingBlocks.MessageHandling;
using Selmetra.TORRAFEN.BuildingBlocks.Settings;
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;
using Selmetra.TORRAFEN.BuildingBlocks.Translating;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.Plugin;

namespace Selmetra.TORRAFEN.SubsystemControl.Control
{
    /// <summary>
    /// Extends ControlCenter, passing the TORRAFEN setting control to the base as ISettingControl.
    /// </summary>
    public class TORRAFEN_ControlCenter : ControlCenter, TORRAFEN_IControlCenter
    {
        public TORRAFEN_ControlCenter(
            IPluginSystem pluginControl,
            EventControl eventControl,
            IMessageControl messageControl,
            TORRAFEN_ISettingControl settingControl,
            ITranslationControl translationControl
            ) :
            base(
            pluginControl,
            eventControl,
            messageControl,
            (ISettingControl)settingControl,
            translationControl
            )
        {
        }

        /// <summary>
        /// The constructor only takes an TORRAFEN_ISettingControl, so casting the base setting control
        /// back gives the TORRAFEN view of that same object.
        /// </summary>
        public TORRAFEN_ISettingControl TORRAFEN_SettingControl => (TORRAFEN_ISettingControl)SettingControl;
    }
}
