/*
 * Machine kinds, numbered 0 to 5 in order, with Unknown last.
 */
namespace MD_CD_PST_Rename.Models
{
    public enum MachineType
    {
        Mill,
        Router,
        Lathe,
        Wire,
        MillTurn,
        Unknown
    }
}
