/*
 * Static paths under the machine-wide common application data folder: a root folder, the addins,
 * packages and logs folders built from it, and a server endpoint value.
 */
using System;

namespace Evritra.Voice.Utilities.Addin
{
    public class AddinConfigUtil
    {
        public static string AddinRootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\AMMW";
        public static string AddinsFolder = AddinRootFolder + @"\Addins";
        public static string AddinPackagesFolder = AddinRootFolder + @"\AddinPackages";
        public static string AddinsLogFolder = AddinRootFolder + @"\AddinLogs";
        public static string AddinsServerEndpoint = "f78574fd-eba7-4d2c-9397-f0061c7658fa"; 
    }
}
