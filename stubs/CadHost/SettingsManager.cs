// Stand-in for the CAD host's settings manager, which comes with the host program: the one member
// this dialog calls, the host's shared data folder, here the user's documents folder.
using System;

namespace Mastercam.IO
{
    public static class SettingsManager
    {
        public static string SharedDirectory
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments); }
        }
    }
}
