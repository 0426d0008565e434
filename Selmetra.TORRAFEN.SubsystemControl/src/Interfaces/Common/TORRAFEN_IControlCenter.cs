/*
 * Extends IControlCenter with one property giving the TORRAFEN setting control.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Subsystems;

namespace Selmetra.TORRAFEN.SubsystemControl.Interfaces.Common
{
    public interface TORRAFEN_IControlCenter : IControlCenter
    {
        TORRAFEN_ISettingControl TORRAFEN_SettingControl { get; }
    }
}
