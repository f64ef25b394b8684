/*
 * Keeps one shared instance per process, which CreateInstance must make before Instance is read;
 * DocuShareSettings.Setup does so before the setup dialog uses it. The activation code is kept as
 * text in ActivationCode.txt inside the per-user settings folder from Utilities.GetSpecialName.
 * CheckActivated passes it with the id, Express id and license level to ActivationCheck.IsValid
 * and records the expired flag.
 */
using System.IO;
using Activation;

namespace CB.Common
{
    // The connector's settings on this machine, seen by every batch class: the Express id and the
    // activation code, kept per user.
    public class ExportConnectorSettings
    {
        private readonly string m_StringId;
        private readonly int m_LicenseLevel;

        private ExportConnectorSettings(string stringId, string expressId, int licenseLevel)
        {
            m_StringId = stringId;
            m_LicenseLevel = licenseLevel;
            ExpressId = expressId;
        }

        public static ExportConnectorSettings Instance { get; private set; }

        public static void CreateInstance(string stringId, string expressId, int licenseLevel)
        {
            Instance = new ExportConnectorSettings(stringId, expressId, licenseLevel);
        }

        public string ExpressId { get; private set; }

        public bool IsExpired { get; private set; }

        private string ActivationFile
        {
            get { return Path.Combine(Utilities.GetSpecialName(Utilities.SpecialName.SettingsDirectory, m_StringId), "ActivationCode.txt"); }
        }

        public string ActivationCode
        {
            // A missing file reads as an empty code; the setter replaces the whole file.
            get { return File.Exists(ActivationFile) ? File.ReadAllText(ActivationFile) : ""; }
            set { File.WriteAllText(ActivationFile, value); }
        }

        public bool CheckActivated()
        {
            bool expired;
            bool activated = ActivationCheck.IsValid(m_StringId, ExpressId, m_LicenseLevel, ActivationCode, out expired);
            IsExpired = expired;
            return activated;
        }
    }
}
