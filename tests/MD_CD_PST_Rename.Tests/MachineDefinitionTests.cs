/*
 * Checks the C-Hook interop and the XML deserialization on a StandInMachine folder. A complete
 * machine gives result 3, the control file path in the buffer, and a package whose entity ids,
 * control types and post paths match what StandInMachine wrote. Without a control file the result
 * is 1, but the path is still returned. A missing machine file gives a result other than 1.
 */
using System.IO;
using System.Linq;
using System.Text;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Services;
using Xunit;

namespace MD_CD_PST_Rename.Tests
{
    public class MachineDefinitionTests
    {
        [Fact]
        public void HookAndSerializationReadTheMachineData()
        {
            var machine = new StandInMachine();
            string xml = machine.PathOf("MachineData.xml");
            var controlFile = new StringBuilder(512);

            Assert.Equal(3, CHookInterop.GetMachineAndControlFileData(machine.MachineFile, xml, controlFile, 512));
            Assert.Equal(machine.ControlFile, controlFile.ToString());
            MachCtrlDataPackage package = SerializationService.DeserializeObject<MdCdPst>(xml).MachCtrlDataPackage;
            Assert.Equal(1, package.EntId);
            Assert.Equal(machine.ControlFile, package.ControlFile.File);
            Assert.Equal(machine.ActivePost, package.PostFile.File);
            Assert.Equal(new[] { 2, 3 }, package.CDs.Select(cd => cd.EntId));
            Assert.Equal(new int?[] { 0, 2 }, package.CDs.Select(cd => cd.CtrlType));
            Assert.Equal(machine.OtherPost, package.CDs[1].Pst.File);
        }

        [Fact]
        public void MissingControlFileAndUnreadableDataAreReported()
        {
            var machine = new StandInMachine(withControlFile: false);
            var controlFile = new StringBuilder(512);

            Assert.Equal(1, CHookInterop.GetMachineAndControlFileData(machine.MachineFile, machine.PathOf("MachineData.xml"), controlFile, 512));
            Assert.Equal(machine.ControlFile, controlFile.ToString());
            Assert.NotEqual(1, CHookInterop.GetMachineAndControlFileData(machine.PathOf("none.mcam-mmd"), machine.PathOf("x.xml"), controlFile, 512));
            // A post file is not MdCdPst XML, so DeserializeObject catches the failure and returns
            // null rather than throwing.
            Assert.Null(SerializationService.DeserializeObject<MdCdPst>(machine.ActivePost));
        }
    }
}
