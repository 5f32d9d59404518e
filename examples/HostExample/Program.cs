using System.Threading;
using MD_CD_PST_Rename;

namespace HostExample
{
    /// <summary>
    /// Does the CAD host's part: calls the start class on an STA thread, as WPF needs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var thread = new Thread(() => new MD_CD_PST_RenameHook().Run());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
