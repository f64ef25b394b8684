// Stand-in for the host's SDK assembly (no registry serves it): the interfaces and enums that the
// connector and the example host use, written from their callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Kofax.Eclipse.Base
{
    public enum ReleaseMode { Local }

    public enum ReleaseResult { Succeeded, Failed }

    public interface IIndexField { string Label { get; } }

    public interface IPage { Image GetImage(); }

    public interface IDocument
    {
        int Number { get; }
        int PageCount { get; }
        IEnumerable<IPage> Pages { get; }
        int IndexDataCount { get; }
        string GetIndexDataValue(int index);
        string GetIndexDataValue(string label);
    }

    public interface IBatch
    {
        string Name { get; }
        int DocumentCount { get; }
        IEnumerable<IDocument> Documents { get; }
    }

    public interface IExporter
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IDocumentOutputConverter : IExporter
    {
        string DefaultExtension { get; }
        void Convert(IDocument document, string fileName);
    }

    public interface IJob { IIndexField[] IndexFields { get; } }

    public interface IApplication
    {
        string SerialNumber { get; }
        int LicenseLevel { get; }
    }

    public interface IReleaseScript2
    {
        Guid Id { get; }
        string Name { get; }
        string Description { get; }
        ReleaseMode WorkingMode { get; }
        bool IsSupported(ReleaseMode mode);
        void DeserializeSettings(Stream input);
        void SerializeSettings(Stream output);
        void Setup(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData);
        void Setup(IList<IExporter> exporters, IJob job, IDictionary<string, string> releaseData, IApplication licenseData);
        void CustomizeSettings(IList<IExporter> exporters, IJob job, IApplication licenseData);
        object StartRelease(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData);
        object StartRelease(IList<IExporter> exporters, IIndexField[] indexFields, IDictionary<string, string> releaseData, IApplication licenseData);
        object StartBatch(IBatch batch);
        object StartDocument(IDocument doc);
        void Release(IDocument document);
        void Release(IPage page);
        void EndDocument(IDocument doc, object handle, ReleaseResult result);
        void EndBatch(IBatch batch, object handle, ReleaseResult result);
        void EndRelease(object handle, ReleaseResult result);
    }
}
