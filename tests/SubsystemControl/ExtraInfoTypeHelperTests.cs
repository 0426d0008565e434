using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The extra info text of a snapshot: a plain comment and the report fields written beside it.</summary>
    public class ExtraInfoTypeHelperTests
    {
        [Fact]
        public void APlainCommentIsKeptWhenReportFieldsAreWritten()
        {
            foreach (var info in new[]
            {
                ExtraInfoTypeHelper.ReplaceYorktownReport("bearing noise", "run 7"),
                ExtraInfoTypeHelper.ReplaceYorktownMasterSnapshotID("bearing noise", 7),
                ExtraInfoTypeHelper.ReplaceYorktownChildrenSnapshotIDS("bearing noise", new long[] { 8, 9 }),
            })
                Assert.Equal("bearing noise", ExtraInfoTypeHelper.ExtractComment(info));
        }
    }
}
