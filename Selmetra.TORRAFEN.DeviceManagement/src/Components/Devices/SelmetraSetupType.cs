namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Setup numbers of the setup commands (QS, PS): 0 is the active setup, stored setups count
    /// from 1.
    /// </summary>
    public enum SelmetraSetupType
    {
        Active = 0
    }
}
