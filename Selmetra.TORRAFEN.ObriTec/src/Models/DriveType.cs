/*
 * Chooses the drivetype query value that GetDriveInfo sends.
 */
namespace Selmetra.TORRAFEN.ObriTec.Models
{
    public enum DriveType
    {
        Internal,
        External
    }
}
