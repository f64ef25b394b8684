/*
 * Each batch class's export settings, with their defaults, go to and from a stream through
 * DataContractSerializer, with the connector's id as the root namespace, so they read back only
 * under the same id. Setup creates the shared ExportConnectorSettings from the host's serial
 * number and license level, then shows the setup dialog, which edits this object in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using CB.Common;
using Kofax.Eclipse.Base;
using LannoRen._3.Dialogs;

namespace CB_DocuShare.DocuShare
{
    // The export settings of one batch class.
    public class DocuShareSettings
    {
        public string Url { get; set; } = "http://localhost/";
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public string Domain { get; set; } = "DocuShare";
        public string Collection { get; set; } = "";
        public string CollectionId { get; set; } = "";
        public string ExportObjectType { get; set; } = "Document";
        /// <summary>
        /// Read by EvaluateDocumentName as the batch name and the document number joined by an
        /// underscore: batch B7, document 3 gives B7_3.
        /// </summary>
        public string DocumentName { get; set; } = "{0}_{2}";
        /// <summary>
        /// The Id of the chosen converter, set only when the dialog has one selected.
        /// </summary>
        public Guid FileType { get; set; }
        // DocuShare property id -> Express index field label; an empty label is not exported.
        public Dictionary<string, string> IndexFieldMapping { get; set; } = new Dictionary<string, string>();
        public string DateFormat { get; set; } = "yyyy-MM-dd";
        public bool Log { get; set; }

        private static DataContractSerializer Serializer(string stringId)
        {
            return new DataContractSerializer(typeof(DocuShareSettings), stringId, "");
        }

        // An empty stream gives a new connector's settings.
        public static DocuShareSettings Deserialize(string stringId, Stream input)
        {
            // Copying to memory lets an empty input be detected even on streams that cannot report
            // Length.
            MemoryStream content = new MemoryStream();
            input.CopyTo(content);
            content.Position = 0;
            return 0 == content.Length ? new DocuShareSettings() : (DocuShareSettings)Serializer(stringId).ReadObject(content);
        }

        public void Serialize(string stringId, Stream output)
        {
            Serializer(stringId).WriteObject(output, this);
        }

        public void Setup(string stringId, IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData)
        {
            ExportConnectorSettings.CreateInstance(stringId, licenseData.SerialNumber, Utilities.LicenseLevel(licenseData));
            using (SetupDialog dialog = new SetupDialog(stringId, this, exporters, job))
            {
                dialog.ShowDialog();
            }
        }
    }
}
