/*
 * Rewrites matching references of a given type in a file, returning an int.
 */
namespace MD_CD_PST_Rename.Interfaces
{
    public interface IPostTextFixUpService
    {
        int FixPostTextReference(string filename, string type, string match, string replace);
    }
}
