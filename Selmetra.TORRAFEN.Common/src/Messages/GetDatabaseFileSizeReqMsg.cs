using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Selmetra.TORRAFEN.Common.Messages
{
    /// <summary>
    /// Asks the open database for the size of its file in bytes; the reply is 0 when it is unknown.
    /// </summary>
    public class GetDatabaseFileSizeReqMsg : RequestMessage<long>
    {
    }
}
