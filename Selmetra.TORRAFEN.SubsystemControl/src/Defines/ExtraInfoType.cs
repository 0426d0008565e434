/*
 * Kinds of text stored with a snapshot, 0 to 10. IDataStorage.StoreExtraInfo and GetAllExtraInfo
 * take these.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum ExtraInfoType
    {
        Title = 0,
        SubTitle = 1,
        CompanyName = 2,
        CompanyInfo = 3,
        ContactPerson = 4,
        ContactInfo = 5,
        TestDevice = 6,
        Comments = 7,
        YorktownReport = 8,
        YorktownReportMaster = 9,
        YorktownReportChildren = 10
    }
}
