/*
 * Shared helpers for the total pages of a batch, the host's license level and the connector's
 * per-user folders.
 */
using System;
using System.IO;
using System.Linq;
using Kofax.Eclipse.Base;

namespace CB.Common
{
    public static class Utilities
    {
        public enum SpecialName { SettingsDirectory, ExportLogDirectory }

        public static int BatchPageCount(IBatch batch)
        {
            // An empty batch gives 0.
            return batch.Documents.Sum(document => document.PageCount);
        }

        public static int LicenseLevel(IApplication application)
        {
            return application.LicenseLevel;
        }

        // A folder of the connector under the user's application data, created when missing.
        public static string GetSpecialName(SpecialName name, string stringId)
        {
            // For id X, SettingsDirectory gives ApplicationData\LannoRen.3\X and
            // ExportLogDirectory adds \Log below it; CreateDirectory does nothing for an existing
            // folder, so repeated calls succeed.
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LannoRen.3", stringId);
            if (SpecialName.ExportLogDirectory == name)
            {
                directory = Path.Combine(directory, "Log");
            }
            Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
