/*
 * One folder per process under the system temp path, named by the id and a new GUID, lasts from
 * Open until Close deletes it with its content.
 */
using System;
using System.IO;

namespace CB.Common
{
    // The temporary folder of one export.
    public static class TempDirectory
    {
        private static string m_Path;
        private static int m_MaxNumber, m_Count;

        public static void Open(string stringId, int maxNumber)
        {
            m_Path = Path.Combine(Path.GetTempPath(), stringId + "." + Guid.NewGuid().ToString("N"));
            m_MaxNumber = maxNumber;
            Directory.CreateDirectory(m_Path);
        }

        public static string NewShortFileName(string extension)
        {
            // Unused, as the folder is new.
            m_Count = (m_Count + 1) % m_MaxNumber;
            // With maxNumber 3 the numbers run 1, 2, 0, 1..., so a name repeats after maxNumber
            // calls; maxNumber 0 throws DivideByZeroException.
            return Path.Combine(m_Path, m_Count + extension);
        }

        public static void Close()
        {
            if (null != m_Path && Directory.Exists(m_Path))
            {
                Directory.Delete(m_Path, true);
            }
            m_Path = null;
        }
    }
}
