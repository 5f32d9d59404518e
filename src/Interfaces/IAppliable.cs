/*
 * Lets a service turn a view model's Apply availability on or off.
 */
namespace MD_CD_PST_Rename.Interfaces
{
    public interface IAppliable
    {
        bool ApplyEnabled { get; set; }
    }
}
