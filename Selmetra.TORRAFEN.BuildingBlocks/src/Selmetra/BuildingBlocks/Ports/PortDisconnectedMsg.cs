/*
 * Message object carrying the port that disconnected, fixed when it is created.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Ports;

namespace Selmetra.BuildingBlocks.Ports
{
    public class PortDisconnectedMsg
    {
        public readonly IPort Port;
        public PortDisconnectedMsg(IPort port) 
        {
            this.Port = port;
        }                
    }
}
