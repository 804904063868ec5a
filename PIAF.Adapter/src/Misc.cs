/*
 * Builds file paths under the machine-wide application data folder, inside a vendor folder and its
 * SimApi subfolder.
 */
using System;
using System.IO;

namespace PIAF.Adapter
{
    internal sealed class Misc
    {
        public static string GetFilePath(string fileName)
        {
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cynevel"), "SimApi"), fileName);
        }

        public static string GetLogFilePath(string name)
        {
            // The name "Plant1" gives PIAFSimApiPlant1.log, and a null name gives PIAFSimApi.log.
            return GetFilePath("PIAFSimApi" + name + ".log");
        }
    }
}
