namespace Selmetra.TORRAFEN.DeviceManagement.Components.Devices
{
    /// <summary>
    /// Setup numbers of the setup commands: the active setup is -1 ("QS? -1"), stored setups count
    /// from 1.
    /// </summary>
    public enum SelmetraSetupType
    {
        Active = -1
    }
}
