/*
 * Tests the file validation service and PostFileEntry. IsFileNameValid trims the name in place and
 * sets ApplyEnabled on the view model it is given. Extension checks, version checks, extension
 * fix-up and time-stamped package names are tested directly. A PostFileEntry edit is traced
 * through BaseFileName, EndEdit and CancelEdit.
 */
using MD_CD_PST_Rename.Interfaces;
using MD_CD_PST_Rename.Models;
using MD_CD_PST_Rename.Services;
using Unity;
using Xunit;

namespace MD_CD_PST_Rename.Tests
{
    public class NamingTests
    {
        /// <summary>
        /// A minimal IAppliable whose ApplyEnabled records what the validation sets on it.
        /// </summary>
        private class Appliable : IAppliable
        {
            public bool ApplyEnabled { get; set; }
        }

        private readonly IFileValidationService validation = StandInMachine.CreateContainer().Resolve<IFileValidationService>();

        [Fact]
        public void NamesAreTrimmedAndBadOrEmptyNamesDisableApply()
        {
            var viewModel = new Appliable();
            string name = "  New Mill ";
            Assert.True(this.validation.IsFileNameValid(ref name, false, viewModel));
            Assert.Equal("New Mill", name);
            Assert.True(viewModel.ApplyEnabled);

            // Blank, holding a slash, or null: each name must be refused and must turn
            // ApplyEnabled off.
            foreach (string bad in new[] { "   ", "sub/name", null })
            {
                string refused = bad;
                Assert.False(this.validation.IsFileNameValid(ref refused, false, viewModel));
                Assert.False(viewModel.ApplyEnabled);
            }
        }

        [Fact]
        public void ExtensionsVersionAndFixUp()
        {
            var machine = new StandInMachine();
            Assert.True(this.validation.CheckControlFileExtension("a.MCAM-Control"));
            Assert.True(this.validation.CheckControlFileExtension("a.mcam-wmd"));
            Assert.False(this.validation.CheckControlFileExtension("a.pst"));
            Assert.True(this.validation.IsValidVersion(machine.MachineFile));
            Assert.False(this.validation.IsValidVersion(machine.ActivePost));
            Assert.False(this.validation.IsValidVersion(machine.PathOf("missing.mcam-mmd")));

            string name = "New.mcam-lmd";
            // An existing extension is replaced, so .mcam-lmd becomes .mcam-mmd, and a name
            // without one gets the extension appended.
            this.validation.FixUpFileName(ref name, ".mcam-mmd");
            Assert.Equal("New.mcam-mmd", name);
            name = "New";
            this.validation.FixUpFileName(ref name, ".pst");
            Assert.Equal("New.pst", name);
            // New.pst stays as it is for .PST, so the existing extension is compared ignoring
            // case.
            this.validation.FixUpFileName(ref name, ".PST");
            Assert.Equal("New.pst", name);
            // Package names gain an underscore, eight digits, an underscore and six digits before
            // their extension.
            Assert.Matches(@"^/b/MD_CD_PST_Rename_Mill_\d{8}_\d{6}\.mcam-content$", this.validation.ValidateContentFileName("/b/MD_CD_PST_Rename_Mill"));
            Assert.Matches(@"^/b/x_\d{8}_\d{6}\.zip$", this.validation.ValidateZipFileName("/b/x.zip"));
        }

        [Fact]
        public void PostEntryEditBuildsTheNewFileAndCancelEditRestoresIt()
        {
            var pst = new FileData { File = "/posts/Old Post.pst" };
            // The FileData is shared with the entry, so the test reads the entry's results
            // straight from pst.UpdatedFile.
            var entry = new PostFileEntry(this.validation, pst, 2, 0, 4, true);
            int changes = 0;
            entry.PostFileNameChanged += (sender, e) => changes++;

            entry.BaseFileName = "New Post";
            Assert.Equal("/posts/New Post.pst", pst.UpdatedFile);
            Assert.Equal("New Post", entry.BaseFileName);
            entry.EndEdit();

            // Bad is set after EndEdit and then cancelled, so UpdatedFile returns to the New Post
            // path committed at EndEdit.
            entry.BaseFileName = "Bad";
            entry.CancelEdit();
            Assert.Equal("/posts/New Post.pst", pst.UpdatedFile);

            // Setting the original name again clears UpdatedFile to empty, so an unchanged post
            // has no new file.
            entry.BaseFileName = "Old Post";
            Assert.Equal(string.Empty, pst.UpdatedFile);
            Assert.Equal("Old Post", entry.BaseFileName);
            // The test expects exactly three PostFileNameChanged events over these edits.
            Assert.Equal(3, changes);
        }
    }
}
