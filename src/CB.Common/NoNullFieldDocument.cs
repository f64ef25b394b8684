/*
 * Forwards every member to the wrapped document, except that both index lookups turn null into an
 * empty string, so callers can concatenate or test Length without null checks; Pages is virtual so
 * that a subclass can swap the pages.
 */
using System.Collections.Generic;
using Kofax.Eclipse.Base;

namespace CB.Common
{
    // A document whose null index values read as empty strings.
    public class NoNullFieldDocument : IDocument
    {
        protected readonly IDocument m_Document;

        public NoNullFieldDocument(IDocument document)
        {
            m_Document = document;
        }

        public int Number { get { return m_Document.Number; } }
        public int PageCount { get { return m_Document.PageCount; } }
        public virtual IEnumerable<IPage> Pages { get { return m_Document.Pages; } }
        public int IndexDataCount { get { return m_Document.IndexDataCount; } }

        public string GetIndexDataValue(int index)
        {
            return m_Document.GetIndexDataValue(index) ?? "";
        }

        public string GetIndexDataValue(string label)
        {
            return m_Document.GetIndexDataValue(label) ?? "";
        }
    }
}
