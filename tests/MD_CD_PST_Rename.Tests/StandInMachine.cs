using System;
using System.IO;
using MD_CD_PST_Rename;
using MD_CD_PST_Rename.Interfaces;
using Unity;
using Xunit;

// The tests share the log file in the temp folder and the static configuration.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MD_CD_PST_Rename.Tests
{
    /// <summary>
    /// A folder with a stand-in machine definition (the MachineData XML that the stand-in C-Hook
    /// reads), its control definition and two posts, the active one with a compiled .psb.
    /// </summary>
    public class StandInMachine
    {
        public StandInMachine(bool withControlFile = true)
        {
            this.Folder = Path.Combine(Path.GetTempPath(), "MD_CD_PST_Rename.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Folder);
            this.MachineFile = this.PathOf("Mill 3X.mcam-mmd");
            this.ControlFile = this.PathOf("Ctrl.mcam-control");
            this.ActivePost = this.PathOf("Active.pst");
            this.OtherPost = this.PathOf("Other.pst");
            File.WriteAllText(this.MachineFile, $@"<?xml version=""1.0""?>
<MdCdPst>
  <MachCtrlDataPackage>
    <EntId>1</EntId>
    <MachineFile>{this.MachineFile}</MachineFile>
    <ControlFile><File>{this.ControlFile}</File></ControlFile>
    <PostFile><File>{this.ActivePost}</File></PostFile>
    <CDs>
      <CdPst><EntId>2</EntId><CtrlType>0</CtrlType><Pst><File>{this.ActivePost}</File></Pst></CdPst>
      <CdPst><EntId>3</EntId><CtrlType>2</CtrlType><Pst><File>{this.OtherPost}</File></Pst></CdPst>
    </CDs>
  </MachCtrlDataPackage>
</MdCdPst>");
            if (withControlFile)
            {
                File.WriteAllText(this.ControlFile, $"<Control>\n<Post EntId=\"2\">{this.ActivePost}</Post>\n<Post EntId=\"3\">{this.OtherPost}</Post>\n</Control>\n");
            }

            foreach (string post in new[] { this.ActivePost, this.OtherPost })
            {
                File.WriteAllText(post, "[CTRL_MILL|Ctrl]\nline\n[CTRL_TEXT|CTRL]\n[POST_MILL|Ctrl]\n");
            }

            File.WriteAllText(Path.ChangeExtension(this.ActivePost, ".psb"), "compiled");
        }

        public string Folder { get; }

        public string MachineFile { get; }

        public string ControlFile { get; }

        public string ActivePost { get; }

        public string OtherPost { get; }

        public string PathOf(string name)
        {
            return Path.Combine(this.Folder, name);
        }

        /// <summary>
        /// The start class's container; the WPF message box cannot load under Mono, so none is
        /// shown and paths that would show one are not taken.
        /// </summary>
        public static IUnityContainer CreateContainer()
        {
            IUnityContainer container = MD_CD_PST_RenameHook.CreateContainer();
            container.RegisterInstance<IMessageBoxService>(null);
            return container;
        }
    }
}
