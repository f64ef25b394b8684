/*
 * The server operations the connector needs, implemented by DestDocuShare: Open logs in before any
 * other call, and Close ends the session.
 */
using System;
using System.Collections.Generic;

namespace CB_DocuShare.DocuShare
{
    public interface IDestination
    {
        // interactive: each failure is shown to the user too
        void Open(string logDirectory, Uri url, string userName, string password, string domain, bool interactive);
        void Close();
        // handle -> title
        IDictionary<string, string> GetCollections();
        /// <summary>
        /// Property ids with their types; UploadFile uses them to find date fields.
        /// </summary>
        List<IndexField> GetIndexFields(string objectType);
        void UploadFile(string file, string objectType, string collection, string collectionId, string title, IDictionary<string, string> indexData, string dateFormat);
    }
}
