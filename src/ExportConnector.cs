using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Kofax.Eclipse.Base;
using CB.Common;
using CB_DocuShare.DocuShare;
using CB_ProductInfo;

namespace LannoRen._3
{
    ///<summary>
    ///The main class of the connector LannoRen.3.dll
    /// </summary>
    public class ExportConnector : IReleaseScript2, ICbProductInfo
    {
        #region Private members

        private const int MaxiDocuments = 10;
        private const int MaxiPages = 100;

        private bool m_Activated;
        private DocuShareSettings m_Settings;
        private IDocumentOutputConverter m_FileTypeConverter;
        private IBatch m_Batch;
        private DateTime m_ExportStart;
        private List<string> m_IndexFieldValues;
        private IIndexField[] m_IndexFields;

        private static readonly IDestination m_DocuShare = new DestDocuShare();

        #endregion

        ///<summary>
        /// return the string that identifies the export connector shown in the UI
        /// </summary>
        internal static string StringId
        {
            get
            {
                return "DocuShare";
            }
        }

        #region IReleaseScript2 Members

        /// <summary>
        /// guid that identifies the export connector, read from the assembly's Guid attribute
        /// </summary>
        public Guid Id
        {
            get
            {
                // Throws if the assembly carries no Guid attribute, because the cast result would
                // be null.
                return new Guid(((GuidAttribute)Attribute.GetCustomAttribute(Assembly.GetAssembly(GetType()), typeof(GuidAttribute), false)).Value);
            }
        }

        /// <summary>
        /// the string that identifies the export connector shown in the UI
        /// </summary>
        public string Name
        {
            get
            {
                return StringId;
            }
        }

        public string Description
        {
            get
            {
                return "Export to DocuShare";
            }
        }

        /// <summary>
        /// Indicates that most of the work done by this script is to save files to the local
        /// file system and Kofax Express can therefore optimize the process by running it as a
        /// Local script, on the same machine where the server or client is running.
        /// </summary>
        public ReleaseMode WorkingMode
        {
            get
            {
                return ReleaseMode.Local;
            }
        }

        /// <summary>
        /// Verify that the an export connector is compatible with the calling Kofax Express
        /// or Kofax Capture work mode. This method is called after the script DLL has been
        /// inspected by Express or Capture. An export connector is only called from a Kofax
        /// Express or Kofax Capture Batch Class.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool IsSupported(ReleaseMode mode)
        {
            // Only local mode is accepted.
            return mode == WorkingMode;
        }

        /// <summary>
        /// preserve the settings from the Setup() method
        /// </summary>
        /// <param name="input"></param>
        public void DeserializeSettings(Stream input)
        {
            m_Settings = DocuShareSettings.Deserialize(StringId, input);
        }

        /// <summary>
        /// retrieve the settings previously preserved by DeserializeSettings()
        /// </summary>
        /// <param name="output"></param>
        public void SerializeSettings(Stream output)
        {
            // Requires DeserializeSettings to have run first, otherwise the settings field is
            // null.
            m_Settings.Serialize(StringId, output);
        }

        /// <summary>
        /// Called before Release() method.
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        public object StartBatch(IBatch batch)
        {
            m_Batch = batch;
            m_ExportStart = DateTime.Now;

            if (!m_Activated)
            {
                // Prefixed to both the refusal and the confirmation so an expired code is named as
                // the reason for demonstration mode.
                string expired = ExportConnectorSettings.Instance.IsExpired ? "Your Activation Code has expired. " : "";
                // A batch is refused when it has more than 10 documents or more than 100 images in
                // total; exactly 10 documents and 100 images still export.
                if ((MaxiDocuments < batch.DocumentCount) || (MaxiPages < Utilities.BatchPageCount(batch)))
                {
                    string info =
                        "You are currently running in demonstration mode, " +
                        "only batches containing up to " + MaxiDocuments + " documents or a total of " + MaxiPages + " images can be exported." +
                        Environment.NewLine +
                        "Please delete some documents or images and try again.";
                    // The hint about activating is shown only when an Express id is known.
                    string express = string.IsNullOrEmpty(ExportConnectorSettings.Instance.ExpressId) ? "" :
                        Environment.NewLine + "To switch the selected export connector to production mode, click 'Activate...' in the export setup dialog.";
                    throw new Exception(expired + info + express);
                }
                else
                {
                    string proceed =
                        "Do you want to export batch " + batch.Name + "?";
                    // The confirmation is asked only when an activation code is present; with no
                    // code, a small batch exports stamped without asking.
                    if (!string.IsNullOrEmpty(ExportConnectorSettings.Instance.ActivationCode) &&
                        System.Windows.Forms.DialogResult.Yes !=
                        System.Windows.Forms.MessageBox.Show(
                        expired +
                        "You are currently running in demonstration mode, a stamp may be applied to some or all images." +
                        Environment.NewLine + Environment.NewLine + proceed,
                        Name,
                        System.Windows.Forms.MessageBoxButtons.YesNo))
                    {
                        throw new Exception("Export cancelled by user.");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A new document saved by Kofax Express during a release operation.
        /// Called between StartBatch and EndBatch.
        /// Document does not accept null values.
        /// </summary>
        /// <param name="nullFieldDocument"></param>
        public void Release(IDocument nullFieldDocument)
        {
            // Wrapping first means every later read, including the name pattern and the mapped
            // index values, goes through the non-null view; the stamp wrapper is layered on top
            // only for unactivated copies.
            IDocument document = new NoNullFieldDocument(nullFieldDocument);
            if (!m_Activated)
            {
                document = new StampedDocument(document);
            }

            // The converter is only set in StartRelease; CustomizeSettings clears it, so Release
            // relies on StartRelease having run since then.
            string exportFilename = TempDirectory.NewShortFileName("." + m_FileTypeConverter.DefaultExtension);
            m_FileTypeConverter.Convert(document, exportFilename);

            string documentName;
            try
            {
                m_IndexFieldValues = new List<string>();
                for (int i = 0; i < document.IndexDataCount; i++)
                {
                    m_IndexFieldValues.Add(document.GetIndexDataValue(i));
                }
                // The pattern gets the batch name, the time StartBatch ran (shared by every
                // document in the batch), the document number, its page count, the current time
                // and the index values in field order.
                documentName = EvaluateDocumentName.Instance.Evaluate(m_Settings.DocumentName, m_Batch.Name, m_ExportStart, document.Number, document.PageCount, DateTime.Now, m_IndexFieldValues);
            }
            catch (Exception)
            {
                throw new Exception("Invalid document name.");
            }

            IDictionary<string, string> indexData = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kvp in m_Settings.IndexFieldMapping)
            {
                // Mappings with an empty source field are skipped here and in StartRelease, so
                // they mean "not exported" and are never validated.
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    string value = document.GetIndexDataValue(kvp.Value);
                    // A null value leaves the server property out of the upload instead of sending
                    // it empty.
                    if (null != value)
                    {
                        // Add would throw on a repeated key, but keys come from the mapping
                        // dictionary and are therefore distinct.
                        indexData.Add(kvp.Key, value);
                    }
                }
            }

            m_DocuShare.UploadFile(exportFilename, m_Settings.ExportObjectType, m_Settings.Collection, m_Settings.CollectionId, documentName, indexData, m_Settings.DateFormat);
        }

        /// <summary>
        /// obsolete
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public object StartDocument(IDocument doc)
        {
            // Only the whole-document Release is supported; the per-page entry points always
            // throw.
            throw new Exception("Multipage connector is called like a single-page one: " + Name);
        }
        /// <summary>
        /// obsolete
        /// </summary>
        /// <param name="page"></param>
        public void Release(IPage page)
        {
            throw new Exception("Multipage connector is called like a single-page one: " + Name);
        }
        /// <summary>
        /// obsolete
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="handle"></param>
        /// <param name="result"></param>
        public void EndDocument(IDocument doc, object handle, ReleaseResult result)
        {
            throw new Exception("Multipage connector is called like a single-page one: " + Name);
        }

        /// <summary>
        /// Called after Release() method.
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="handle"></param>
        /// <param name="result"></param>
        public void EndBatch(IBatch batch, object handle, ReleaseResult result)
        {
        }

        /// <summary>
        /// Acknowledges the end of the release cycle
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="result"></param>
        public void EndRelease(object handle, ReleaseResult result)
        {
            // The temporary directory is closed even if closing the server connection throws.
            try
            {
                m_DocuShare.Close();
            }
            finally
            {
                TempDirectory.Close();
            }
        }

        /// <summary>
        /// Called when the Export Connector setup is invoked and after Release(3.0) or StartRelease(3.1).
        /// The intent of this method is for the Export Connector to allow the user to specify how the exported
        /// files should be supplied to the Export connector and provide the export connector with details needed,
        /// to do the export such as file location, login name and password.
        /// </summary>
        /// <param name="exporters">List of available output converters</param>
        /// <param name="job">The document job to be configured</param>
        /// <param name="releaseData"></param>
        /// <param name="licenseData"></param>
        public void Setup(
            IList<IExporter> exporters,
            IJob job,
            IDictionary<string, string> releaseData,
            IApplication licenseData)
        {
            m_Settings.Setup(StringId, exporters, job, releaseData, licenseData);
        }

        /// <summary>
        /// customize the list of exporter or activation code (or dispatcher)
        /// </summary>
        /// <param name="exporters"></param>
        /// <param name="job"></param>
        /// <param name="licenseData"></param>
        public void CustomizeSettings(IList<IExporter> exporters, IJob job, IApplication licenseData)
        {
            // Forces StartRelease to look up the converter again from the current exporter list.
            m_FileTypeConverter = null;
        }

        /// <summary>
        /// Called once on Server when a job has committed to
        /// doing the export and before the Executive requests
        /// any images or index data.
        /// </summary>
        /// <param name="exporters"></param>
        /// <param name="indexFields"></param>
        /// <param name="releaseData"></param>
        public object StartRelease(
            IList<IExporter> exporters,
            IIndexField[] indexFields,
            IDictionary<string, string> releaseData,
            IApplication licenseData)
        {
            // The settings singleton has to be created before CheckActivated and before StartBatch
            // reads IsExpired, ExpressId and ActivationCode.
            ExportConnectorSettings.CreateInstance(StringId, licenseData.SerialNumber, Utilities.LicenseLevel(licenseData));
            m_Activated = ExportConnectorSettings.Instance.CheckActivated();
            m_IndexFields = indexFields;

            // open a new temporary directory
            TempDirectory.Open(StringId, 899999999);
            // Closing first drops any connection left open by an earlier run, since the
            // destination is static and shared by all instances.
            m_DocuShare.Close();

            // These checks use reference-free string equality against empty only; a null setting
            // passes them.
            if (string.Empty == m_Settings.Collection)
            {
                throw new Exception(@"No collection selected in the export setup dialog box.");
            }
            if (string.Empty == m_Settings.CollectionId)
            {
                throw new Exception(@"No collection id. Please browse and select a destination collection in the export setup dialog box.");
            }
            if (string.Empty == m_Settings.DocumentName)
            {
                throw new Exception(@"No document name defined in the export setup dialog box.");
            }

            // create a log file if required
            string logFilename = string.Empty;
            // Logging needs the user's consent for each release; declining aborts before the
            // converter lookup and before any connection is opened.
            if (m_Settings.Log)
            {
                logFilename = Utilities.GetSpecialName(Utilities.SpecialName.ExportLogDirectory, StringId);
                if (System.Windows.Forms.DialogResult.Yes !=
                    System.Windows.Forms.MessageBox.Show(
                    "Logging is enabled.\r\n\r\nThe communication information will be saved in:\r\n" + logFilename +
                    "\r\n\r\nThis option should only be used temporarily during testing.\r\n\r\nDo you want to continue?",
                    Name,
                    System.Windows.Forms.MessageBoxButtons.YesNo))
                {
                    throw new Exception("Export cancelled by user.");
                }
            }

            // lookup the destination document type converter
            foreach (IExporter exporter in exporters)
            {
                if (exporter.Id == m_Settings.FileType)
                {
                    m_FileTypeConverter = exporter as IDocumentOutputConverter;
                    break;
                }
            }
            if (null == m_FileTypeConverter)
            {
                throw new Exception("Cannot find file type converter.");
            }

            // open the DocuShare connection
            m_DocuShare.Open(logFilename, new Uri(m_Settings.Url), m_Settings.UserName, m_Settings.Password, m_Settings.Domain, false);

            // result starts false so that any exception thrown while reading server fields, or a
            // failed check, closes the connection in the finally block.
            bool result = false;
            try
            {
                List<CB_DocuShare.DocuShare.IndexField> destinationIndexFields = m_DocuShare.GetIndexFields(m_Settings.ExportObjectType);

                foreach (KeyValuePair<string, string> kvp in m_Settings.IndexFieldMapping.Where(kvp => !string.IsNullOrEmpty(kvp.Value)))
                {
                    // Each mapping key must be a property id of the chosen object type on the
                    // server, compared case-sensitively with current culture.
                    result =
                        destinationIndexFields.Any(
                        indexField => string.Compare(indexField.Id, kvp.Key, StringComparison.CurrentCulture) == 0);
                    if (!result)
                    {
                        throw new Exception("Invalid 'Index Fields' mapping. See in the export setup dialog box.");
                    }

                    // Each mapping value must match the label of one of the batch's index fields,
                    // so a renamed field is caught before any document is uploaded.
                    result = m_IndexFields.Any(indexField => string.Compare(indexField.Label, kvp.Value, StringComparison.CurrentCulture) == 0);
                    if (!result)
                    {
                        throw new Exception("Express index field '" + kvp.Value + "', as defined in the export setup dialog box, does not exist.");
                    }
                }
                result = true;
            }
            finally
            {
                // After a successful check result is true and the connection stays open for
                // Release; it is closed in EndRelease.
                if (!result)
                {
                    m_DocuShare.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// obsolete
        /// </summary>
        /// <param name="exporters"></param>
        /// <param name="indexFields"></param>
        /// <param name="releaseData"></param>
        public void Setup(
            IList<IExporter> exporters,
            IIndexField[] indexFields,
            IDictionary<string, string> releaseData)
        {
            // The version 1.0 entry points without license data always throw; only the overloads
            // taking IApplication are used.
            throw new Exception("Obsolete method is called: Setup() v1.0");
        }

        /// <summary>
        /// obsolete
        /// </summary>
        /// <param name="exporters"></param>
        /// <param name="indexFields"></param>
        /// <param name="releaseData"></param>
        public object StartRelease(
            IList<IExporter> exporters,
            IIndexField[] indexFields,
            IDictionary<string, string> releaseData)
        {
            throw new Exception("Obsolete method is called: StartRelease() v1.0");
        }

        #endregion

        /// <summary>
        /// lets the user pick a collection of the server; false when cancelled or failed
        /// </summary>
        internal static bool BrowseCollection(string logDirectory, string url, string userName, string password, string domain, string currentCollection, out string collection, out string collectionId)
        {
            collection = collectionId = null;
            IDictionary<string, string> collections;
            try
            {
                m_DocuShare.Open(logDirectory, new Uri(url), userName, password, domain, true);
                collections = m_DocuShare.GetCollections();
            }
            finally
            {
                m_DocuShare.Close();
            }

            using (Form picker = new Form { Text = StringId + " collections", StartPosition = FormStartPosition.CenterScreen })
            using (ListBox list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Value" })
            using (Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK })
            {
                list.Items.AddRange(collections.Cast<object>().ToArray());
                list.SelectedItem = collections.FirstOrDefault(kvp => kvp.Value == currentCollection);
                list.DoubleClick += (sender, e) => picker.DialogResult = DialogResult.OK;
                picker.Controls.AddRange(new Control[] { list, ok });
                picker.AcceptButton = ok;
                if (DialogResult.OK != picker.ShowDialog() || null == list.SelectedItem)
                {
                    return false;
                }
                KeyValuePair<string, string> pick = (KeyValuePair<string, string>)list.SelectedItem;
                collection = pick.Value;
                collectionId = pick.Key;
                return true;
            }
        }

        #region ICbProductInfo Members

        /// <summary>
        /// obtain information about this export connector
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public IDictionary<string, string[]> ProductInfos(IDictionary<string, string[]> parameters)
        {
            IDictionary<string, string[]> productInfos = new Dictionary<string, string[]>();

            // versioned product identification (Id, name and version...)
            productInfos.Add("CB.Id",
                new string[] { "0", Id.ToString(), Name, StringId, 
                                Assembly.GetAssembly(GetType()).GetName().Version.ToString(),
                                "Kofax Express,Export Connectors",
                "Kofax Express,3.3"});

            // extra instruction for the uninstaller
            productInfos.Add("CB.Exp.Bin.DelIfLast", new string[] { "CB_ProductInfo.dll" });

            return productInfos;
        }

        #endregion
    }
}
