/*
 * Checks that status enums survive an XML round trip and that snapshot stages lie inside the
 * ranges that mark a running snapshot. The first test serializes a module status set with
 * engine-side member names and requires that reading it back gives the manager-side members. The
 * second asserts that every listed stage falls within both range pairs, and that a failed snapshot
 * and Logged do not.
 */
using System.IO;
using System.Xml.Serialization;
using Fenriro.Common;
using Xunit;
using Status = Fenriro.Common.Definitions.Status;

namespace Fenriro.Tests
{
    public class EnumDialectTests
    {
        [Fact]
        public void StatusWrittenInEngineSpellingIsReadInManagerSpelling()
        {
            XMLStatusModule engine = new XMLStatusModule();
            engine.Status = Status.sSnapshot_PreparingForSnapshot;
            engine.PendingStatus = Definitions.PendingStatus.Backup_Pending;
            // The same serializer writes and reads, so the round trip depends only on how the enum
            // members map to XML names.
            XmlSerializer xs = new XmlSerializer(typeof(XMLStatusModule));
            StringWriter w = new StringWriter();
            xs.Serialize(w, engine);
            XMLStatusModule manager = (XMLStatusModule)xs.Deserialize(new StringReader(w.ToString()));
            Assert.Equal(Status.ProcessingLog, manager.Status);
            Assert.Equal(Definitions.PendingStatus.SnapshotRequested, manager.PendingStatus);
        }

        [Fact]
        public void EverySnapshotStageLiesInTheRangesThatMarkARunningSnapshot()
        {
            Status[] stages = { Status.sSnapshot_Start, Status.sSnapshot_PreparingForSnapshot, Status.sSnapshot_ProcessingTreeViewOperations,
                Status.sFirstBackup_Start, Status.sSnapshot_PatchingHistoryDirectory, Status.ModuleSimulationInProgress,
                Status.ModuleCopyInProgress, Status.ModuleFinalisation };
            foreach (Status s in stages)
            {
                // Each stage must lie, bounds included, both between AASNAPSHOT and
                // AAPAUSETIMEDBACKUP and between Busy and ProcessingLog.
                Assert.InRange(s, Status.AASNAPSHOT, Status.AAPAUSETIMEDBACKUP);
                Assert.InRange(s, Status.Busy, Status.ProcessingLog);
            }
            // A failed snapshot and Logged lie outside the first range, so neither counts as a
            // running snapshot.
            Assert.NotInRange(Status.sSnapshot_Failed, Status.AASNAPSHOT, Status.AAPAUSETIMEDBACKUP);
            Assert.NotInRange(Status.Logged, Status.AASNAPSHOT, Status.AAPAUSETIMEDBACKUP);
        }
    }
}
