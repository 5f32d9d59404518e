/*
 * Tests the whole rename run against a StandInMachine folder. RenameAll reads the machine data the
 * way the view model does and fills a ChangeFiles, and FileUpdater resolves the file updater with
 * this test's post list. One test checks a successful apply, one checks a failed apply followed by
 * a revert from a content package, and one checks the counts from the post text fix-up. xUnit
 * creates a new instance for each test, so each one gets its own container and machine folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Services;
using Unity;
using Unity.Resolution;
using Xunit;

namespace MD_CD_PST_Rename.Tests
{
    public class ApplyTests
    {
        private readonly IUnityContainer container = StandInMachine.CreateContainer();
        private readonly StandInMachine machine = new StandInMachine();
        private readonly List<PostFileEntry> posts = new List<PostFileEntry>();
        private MachCtrlDataPackage package;

        /// <summary>
        /// Reads the machine as the view model does and fills a ChangeFiles as it does for new
        /// machine and control names and a new name for the active post.
        /// </summary>
        private ChangeFiles RenameAll(string newPost)
        {
            string xml = this.machine.PathOf("MachineData.xml");
            // The result must be 3 before the package is read from MachineData.xml.
            Assert.Equal(3, CHookInterop.GetMachineAndControlFileData(this.machine.MachineFile, xml, new StringBuilder(512), 512));
            this.package = SerializationService.DeserializeObject<MdCdPst>(xml).MachCtrlDataPackage;
            var validation = this.container.Resolve<IFileValidationService>();
            // One PostFileEntry is made for each CdPst, in file order. The last argument is true
            // only for EntId 2, whose post is Active.pst.
            this.posts.AddRange(this.package.CDs.Select(cd => new PostFileEntry(validation, cd.Pst, cd.EntId, cd.CtrlType.Value, 0, cd.EntId == 2)));
            // Setting BaseFileName on the first entry makes its UpdatedFile the new path in the
            // same folder, for example New Active.pst.
            this.posts[0].BaseFileName = newPost;

            var changes = new ChangeFiles { MachineEntityId = this.package.EntId, ControlFile = this.package.ControlFile, PostFile = this.package.PostFile };
            changes.PostFilesList.Add(this.posts[0]);
            // The machine's own PostFile gets the same new path as the renamed post entry.
            changes.PostFile.UpdatedFile = this.posts[0].PostFileData.UpdatedFile;
            changes.HasActivePostNameChange = true;
            changes.ControlFile.UpdatedFile = this.machine.PathOf("New Ctrl.mcam-control");
            changes.MachineFile.File = this.package.MachineFile;
            changes.MachineFile.UpdatedFile = this.machine.PathOf("New Mill.mcam-mmd");
            return changes;
        }

        private IFileUpdaterService FileUpdater()
        {
            // The file updater's postProcessors constructor argument is supplied with this test's
            // entries.
            return this.container.Resolve<IFileUpdaterService>(new ParameterOverride("postProcessors", this.posts));
        }

        [Fact]
        public void ApplyRenamesTheFilesAndUpdatesReferencesAndPostText()
        {
            ChangeFiles changes = this.RenameAll("New Active");

            Assert.True(this.FileUpdater().ApplyFileUpdates(changes));

            string newMachine = this.machine.PathOf("New Mill.mcam-mmd");
            string newControl = this.machine.PathOf("New Ctrl.mcam-control");
            string newPost = this.machine.PathOf("New Active.pst");
            // The old machine and control files are gone, while Active.pst still exists. A New
            // Active.psb holds the original .psb text.
            Assert.False(File.Exists(this.machine.MachineFile));
            Assert.False(File.Exists(this.machine.ControlFile));
            Assert.True(File.Exists(this.machine.ActivePost));
            Assert.Equal("compiled", File.ReadAllText(this.machine.PathOf("New Active.psb")));

            string machineText = File.ReadAllText(newMachine);
            // The new machine file points at the new control file and post. In the control file
            // only the EntId 2 post is renamed, and EntId 3 keeps its path.
            Assert.Contains($"<ControlFile><File>{newControl}</File>", machineText);
            Assert.Contains($"<PostFile><File>{newPost}</File>", machineText);
            string controlText = File.ReadAllText(newControl);
            Assert.Contains($"<Post EntId=\"2\">{newPost}</Post>", controlText);
            Assert.Contains($"<Post EntId=\"3\">{this.machine.OtherPost}</Post>", controlText);

            // In both the renamed post and Other.pst, CTRL sections naming the old control, in any
            // case (CTRL_TEXT|CTRL too), now name New Ctrl. POST_MILL is another type and keeps
            // Ctrl.
            string fixedPost = "[CTRL_MILL|New Ctrl]\nline\n[CTRL_TEXT|New Ctrl]\n[POST_MILL|Ctrl]\n";
            Assert.Equal(fixedPost, File.ReadAllText(newPost));
            Assert.Equal(fixedPost, File.ReadAllText(this.machine.OtherPost));
            // Active.pst keeps its old text, so the fixed text went only to the new post file.
            Assert.Contains("[CTRL_MILL|Ctrl]", File.ReadAllText(this.machine.ActivePost));

            var reloaded = new StringBuilder(512);
            // Reading the renamed machine through the hook must report the new control path.
            Assert.Equal(3, CHookInterop.GetMachineAndControlFileData(newMachine, this.machine.PathOf("MachineData.xml"), reloaded, 512));
            Assert.Equal(newControl, reloaded.ToString());
        }

        [Fact]
        public void FailedApplyLogsAnErrorAndRevertRestoresTheBackup()
        {
            // The active post is renamed to Other, the name the second post already has, and the
            // machine file is then overwritten with plain text. With these changes,
            // ApplyFileUpdates must return false.
            ChangeFiles changes = this.RenameAll("Other");
            var log = this.container.Resolve<ILogReadWriteService>();
            log.DeleteLog(log.LogFilePath);
            // The machine, control and active post are backed up under machine type Mill before
            // anything changes.
            string backup = this.container.Resolve<IZippingService>().CreateContentFilePackage(
                this.machine.PathOf("Backups/MD_CD_PST_Rename"),
                new List<string> { "Mill", this.machine.MachineFile, this.machine.ControlFile, this.machine.ActivePost });
            Assert.EndsWith(".mcam-content", backup);
            File.WriteAllText(this.machine.MachineFile, "changed");
            IFileUpdaterService fileUpdater = this.FileUpdater();

            Assert.False(fileUpdater.ApplyFileUpdates(changes));
            // The failure must leave an Error entry in the freshly deleted log, and New
            // Mill.mcam-mmd exists afterwards.
            Assert.NotEmpty(log.ReadLogFile(log.LogFilePath, LogEntryType.Error));
            Assert.True(File.Exists(this.machine.PathOf("New Mill.mcam-mmd")));

            // The revert must remove the new machine and control files and bring back the original
            // machine XML. Other.pst, which is not in the backup, still exists.
            Assert.True(fileUpdater.RevertAllFiles(backup));
            Assert.False(File.Exists(this.machine.PathOf("New Mill.mcam-mmd")));
            Assert.False(File.Exists(this.machine.PathOf("New Ctrl.mcam-control")));
            Assert.StartsWith("<?xml", File.ReadAllText(this.machine.MachineFile));
            Assert.True(File.Exists(this.machine.ControlFile));
            Assert.True(File.Exists(this.machine.OtherPost));
        }

        [Fact]
        public void PostTextFixUpCountsTheRenamedSections()
        {
            var fixUp = this.container.Resolve<IPostTextFixUpService>();

            // Matching ignores case, so ctrl finds CTRL_MILL|Ctrl and CTRL_TEXT|CTRL, giving 2.
            // POST_MILL is another type and is left alone.
            Assert.Equal(2, fixUp.FixPostTextReference(this.machine.OtherPost, "CTRL", "ctrl", "Lathe Ctrl"));
            Assert.Equal("[CTRL_MILL|Lathe Ctrl]\nline\n[CTRL_TEXT|Lathe Ctrl]\n[POST_MILL|Ctrl]\n", File.ReadAllText(this.machine.OtherPost));
            // Nothing names Ctrl any more, so the count is 0 and the file is not written. A file
            // that cannot be read gives -1.
            Assert.Equal(0, fixUp.FixPostTextReference(this.machine.OtherPost, "CTRL", "Ctrl", "x"));
            Assert.Equal(-1, fixUp.FixPostTextReference(this.machine.PathOf("missing.pst"), "CTRL", "Ctrl", "x"));
        }
    }
}
