// The start: a console program that plays Kofax Express for the connector, no more; the README
// tells the batch folder's layout. Usage: Example.exe setup|export SETTINGS BATCH [SERIAL]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Kofax.Eclipse.Base;

namespace ExampleHost
{
    public class Field : IIndexField { public string Label { get; set; } }

    /// <summary>
    /// Each call loads the file anew; Image.FromFile keeps the file locked until the image is
    /// disposed, so the caller owns the result and must dispose it, as PngConverter does.
    /// </summary>
    public class Page : IPage { public string Path; public Image GetImage() => Image.FromFile(Path); }

    /// <summary>
    /// One line of index.txt: Labels is the header array shared by every document of the batch, and
    /// Values[i] belongs to Labels[i], with the page folder column already dropped.
    /// </summary>
    public class Document : IDocument
    {
        public IList<IPage> PageList;
        public string[] Labels, Values;
        public int Number { get; set; }
        public int PageCount => PageList.Count;
        public IEnumerable<IPage> Pages => PageList;
        public int IndexDataCount => Labels.Length;
        // An empty value is null, as the host hands it.
        public string GetIndexDataValue(int index) => 0 <= index && index < Values.Length && 0 < Values[index].Length ? Values[index] : null;
        /// <summary>
        /// An unknown label gives -1 from Array.IndexOf, which the range check turns into null:
        /// with labels Number;Amount, asking for Total returns null.
        /// </summary>
        public string GetIndexDataValue(string label) => GetIndexDataValue(Array.IndexOf(Labels, label));
    }

    // The batch, and its batch class's job.
    public class Batch : IBatch, IJob
    {
        public IList<IDocument> DocumentList;
        public string Name { get; set; }
        public int DocumentCount => DocumentList.Count;
        public IEnumerable<IDocument> Documents => DocumentList;
        public IIndexField[] IndexFields { get; set; }

        /// <summary>
        /// Blank lines are dropped; the first remaining line holds the ';'-separated labels, and
        /// each later line a folder name and then the values. For header Number;Amount and line
        /// doc1;A-7;42, document 1 gets values A-7 and 42 and every file of folder doc1 as pages,
        /// sorted as strings, so p10.tif comes before p2.tif. A file without a non-empty line
        /// throws at lines[0].
        /// </summary>
        public static Batch Read(string folder)
        {
            string[] lines = File.ReadAllLines(Path.Combine(folder, "index.txt")).Where(line => 0 < line.Length).ToArray();
            string[] labels = lines[0].Split(';');
            return new Batch
            {
                Name = new DirectoryInfo(folder).Name,
                IndexFields = labels.Select(label => new Field { Label = label }).ToArray(),
                DocumentList = lines.Skip(1).Select(line => line.Split(';')).Select((values, i) => (IDocument)new Document
                {
                    Number = i + 1, Labels = labels, Values = values.Skip(1).ToArray(),
                    PageList = Directory.GetFiles(Path.Combine(folder, values[0])).OrderBy(file => file).Select(file => (IPage)new Page { Path = file }).ToList()
                }).ToList()
            };
        }
    }

    /// <summary>
    /// The serial number from the command line, or empty, is what DocuShareSettings.Setup hands
    /// ExportConnectorSettings as the Express id; the license level is fixed at 1.
    /// </summary>
    public class HostApplication : IApplication { public string SerialNumber { get; set; } public int LicenseLevel => 1; }

    // The document converter: the pages drawn one under another into one PNG.
    public class PngConverter : IDocumentOutputConverter
    {
        /// <summary>
        /// Settings keep the chosen converter by this id and SetupDialog reselects it by id, so
        /// changing it loses saved choices.
        /// </summary>
        public Guid Id => new Guid("0b7c2a4e-5d1f-4c3a-8e6b-9f2d1a7c3e50");
        public string Name => "PNG image";
        public string DefaultExtension => "png";

        /// <summary>
        /// The result is as wide as the widest page and as tall as all pages together: pages of 800
        /// by 1000 and 600 by 1200 give 800 by 2200, with the narrower page left-aligned. A new
        /// Bitmap starts transparent, so Clear fills the strip beside narrower pages with white. A
        /// document without pages throws from Max.
        /// </summary>
        public void Convert(IDocument document, string fileName)
        {
            List<Image> images = document.Pages.Select(page => page.GetImage()).ToList();
            using (Bitmap result = new Bitmap(images.Max(image => image.Width), images.Sum(image => image.Height)))
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.White);
                int top = 0;
                foreach (Image image in images)
                {
                    graphics.DrawImage(image, 0, top, image.Width, image.Height);
                    top += image.Height;
                    image.Dispose();
                }
                result.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }

    public static class Host
    {
        /// <summary>
        /// Loads LannoRen.3.dll from the program's folder and creates the first type in it that
        /// implements IReleaseScript2, which needs a public parameterless constructor; First throws
        /// when there is none.
        /// </summary>
        public static IReleaseScript2 LoadConnector()
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LannoRen.3.dll"));
            return (IReleaseScript2)Activator.CreateInstance(assembly.GetTypes().First(typeof(IReleaseScript2).IsAssignableFrom));
        }

        public static int Main(string[] args)
        {
            IReleaseScript2 connector = LoadConnector();
            Batch batch = Batch.Read(args[2]);
            IList<IExporter> exporters = new IExporter[] { new PngConverter() };
            var releaseData = new Dictionary<string, string>();
            var application = new HostApplication { SerialNumber = 3 < args.Length ? args[3] : "" };
            // A missing settings file gives an empty stream, which DocuShareSettings.Deserialize
            // reads as default settings.
            using (Stream input = File.Exists(args[1]) ? (Stream)File.OpenRead(args[1]) : new MemoryStream())
            {
                connector.DeserializeSettings(input);
            }
            // Any first argument other than setup runs the export.
            if ("setup" == args[0])
            {
                connector.Setup(exporters, batch, releaseData, application);
                using (Stream output = File.Create(args[1]))
                {
                    connector.SerializeSettings(output);
                }
                return 0;
            }
            // Both stay null until their start call returns, so a failure in StartRelease or
            // StartBatch hands null handles to the end calls below.
            object handle = null, batchHandle = null;
            try
            {
                handle = connector.StartRelease(exporters, batch.IndexFields, releaseData, application);
                batchHandle = connector.StartBatch(batch);
                foreach (IDocument document in batch.Documents)
                {
                    connector.Release(document);
                }
                connector.EndBatch(batch, batchHandle, ReleaseResult.Succeeded);
                connector.EndRelease(handle, ReleaseResult.Succeeded);
                Console.WriteLine("Exported " + batch.DocumentCount + " documents.");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // On any failure both ends are still called, with Failed, and the exit code is 1.
                connector.EndBatch(batch, batchHandle, ReleaseResult.Failed);
                connector.EndRelease(handle, ReleaseResult.Failed);
                return 1;
            }
        }
    }
}
