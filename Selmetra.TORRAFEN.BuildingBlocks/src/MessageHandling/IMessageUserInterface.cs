namespace Selmetra.TORRAFEN.BuildingBlocks.MessageHandling
{
    /// <MetaDataID>{ec8558d9-5a96-419c-80ee-620bf840f9ac}</MetaDataID>
    public interface IMessageUserInterface
    {
        /// <MetaDataID>{723155e2-cf0f-4ec8-8583-01ed7f0b3f77}</MetaDataID>
        MessageResult ShowMessage(string caption, string message, MessageButtons messageButtons,MessageIcon messageIcon);

    }

}
