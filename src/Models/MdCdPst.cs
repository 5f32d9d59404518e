using System.Collections.Generic;

namespace MD_CD_PST_Rename.Models
{
    /// <summary>
    /// The root of MachineData.xml, which the C-Hook writes from a machine definition.
    /// </summary>
    public class MdCdPst
    {
        public MachCtrlDataPackage MachCtrlDataPackage { get; set; }
    }

    public class MachCtrlDataPackage
    {
        public int EntId { get; set; }

        public string MachineFile { get; set; }

        public string MachineFileUpdated { get; set; }

        public FileData ControlFile { get; set; }

        /// <summary>
        /// The machine's active post processor.
        /// </summary>
        public FileData PostFile { get; set; }

        public List<CdPst> CDs { get; set; } = new List<CdPst>();
    }

    /// <summary>
    /// One entry of the control definition: its control type and post processor.
    /// </summary>
    public class CdPst
    {
        public int EntId { get; set; }

        public int? CtrlType { get; set; }

        public FileData Pst { get; set; }
    }
}
