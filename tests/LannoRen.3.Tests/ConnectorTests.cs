/*
 * Builds a fixture under a new temp folder: one collection, an object type "Doc" with two
 * properties, and a batch "b" of two documents with two blank pages each plus an index file. It
 * then starts DocuShareServer on a random local port to serve that folder. Each test drives the
 * connector either through Host.Main, via Run, or directly through Host.LoadConnector. Run
 * redirects Console output for the whole process, and the demonstration test changes the shared
 * ExportConnectorSettings.Instance, so tests can affect one another through that state.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CB.Common;
using CB_DocuShare.DocuShare;
using CB_ProductInfo;
using DocuShareStandIn;
using ExampleHost;
using Kofax.Eclipse.Base;
using Xunit;

// The connector as the example host loads and drives it, against the DocuShare stand-in.
public class ConnectorTests
{
    /// <summary>
    /// GetTempPath ends in a separator, so Dir is a GUID-named folder directly in temp; Random.Next
    /// excludes 60000, giving ports 20000 to 59999.
    /// </summary>
    static readonly string Dir = Path.GetTempPath() + Guid.NewGuid(), Url = "http://127.0.0.1:" + new Random().Next(20000, 60000) + "/";

    static ConnectorTests()
    {
        Directory.CreateDirectory(Dir + "/types");
        File.WriteAllText(Dir + "/collections.txt", "Collection-1\tInbox");
        File.WriteAllText(Dir + "/types/Doc.txt", "no\tstring\nday\tdate");
        // "1 2".Split() gives "1" and "2", so this saves four blank 200x100 PNGs: b/d1/1, b/d2/1,
        // b/d1/2 and b/d2/2.
        foreach (string page in "1 2".Split().SelectMany(page => new[] { "/b/d1/" + page, "/b/d2/" + page }))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Dir + page));
            new Bitmap(200, 100).Save(Dir + page + ".png");
        }
        // Has a header row of labels, then one row per document folder; d2 leaves Day empty.
        File.WriteAllText(Dir + "/b/index.txt", "Nr;Day\nd1;7;13.12.2026\nd2;8;");
        // The user, password and domain here must match Settings, or the login fails.
        new DocuShareServer(Url, Dir, "u", "p", "d").Start();
    }

    static DocuShareSettings Settings() => new DocuShareSettings
    {
        Url = Url, UserName = "u", Password = "p", Domain = "d", Collection = "Inbox", CollectionId = "Collection-1", ExportObjectType = "Doc",
        DocumentName = "{0}_{1:yyyy}_{2:00}_{3}_{4:yyyy}_{5}_{6}", FileType = new PngConverter().Id, DateFormat = "dd.MM.yyyy", IndexFieldMapping = { ["no"] = "Nr", ["day"] = "Day" }
    };

    // Runs the example host: its exit code, what it printed and the settings file.
    static string Run(string job, DocuShareSettings settings)
    {
        string file = Dir + Guid.NewGuid();
        using (Stream output = File.Create(file))
        {
            // A null settings object leaves the file empty, so the setup job starts from nothing
            // and whatever it writes is read back below.
            settings?.Serialize("DocuShare", output);
        }
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        // The result is the exit code, a space, the printed text and the settings file, which is
        // why callers match on prefixes such as "0 Exported".
        return Host.Main(new[] { job, file, Dir + "/b" }) + " " + printed + File.ReadAllText(file);
    }

    [Fact]
    public void Connector_identifies_itself()
    {
        IReleaseScript2 connector = Host.LoadConnector();
        Assert.True(connector.IsSupported(ReleaseMode.Local));
        // Casting 1 gives a mode outside the enum, which must be reported as unsupported.
        Assert.False(connector.IsSupported((ReleaseMode)1));
        string[] info = ((ICbProductInfo)connector).ProductInfos(null)["CB.Id"];
        Assert.Equal(new[] { "6f1d2c8e-3b4a-4e5f-9a7c-2d8b1e0f4c63", "DocuShare", "DocuShare", "3.0.0.0" }, info.Skip(1).Take(4));
        Assert.Equal(info[1] + info[2], connector.Id + connector.Name);
    }

    [Fact]
    public void Export_uploads_each_document_titled_with_mapped_values_and_stamped()
    {
        Assert.StartsWith("0 Exported 2 documents.", Run("export", Settings()));
        string year = DateTime.Now.Year + "_";
        // The title traces the format: b_, the current year, 01, 2, the year again, then Nr 7 and
        // Day 13.12.2026, read with dd.MM.yyyy. The day property is sent back as 2026-12-13.
        Assert.Matches("collection\tCollection-1\ntype\tDoc\ntitle\tb_" + year + "01_2_" + year + "7_13.12.2026\nfile.*\nprop.no\t7\nprop.day\t2026-12-13\n", File.ReadAllText(Dir + "/Document-1/properties.txt"));
        // d2's empty Day yields an empty title segment and an empty day property instead of a
        // failure.
        Assert.Matches("title\tb_" + year + "02_2_" + year + "8_\nfile.*\nprop.no\t8\nprop.day\t\n", File.ReadAllText(Dir + "/Document-2/properties.txt"));
        // Single requires exactly one PNG per uploaded document.
        Bitmap image = new Bitmap(Directory.GetFiles(Dir + "/Document-1", "*.png").Single());
        // The first 6000 pixels are the top 30 rows. Blank pages hold no reddish pixel, so finding
        // one proves the connector drew on the image.
        Assert.Contains(Enumerable.Range(0, 6000).Select(i => image.GetPixel(i % 200, i / 200)), pixel => pixel.R > 200 && pixel.G < 80);
        // No DocuShare.* working folders may remain in temp after export.
        Assert.Empty(Directory.GetDirectories(Path.GetTempPath(), "DocuShare.*"));
        DocuShareSettings unmapped = Settings();
        unmapped.IndexFieldMapping.Clear();
        Assert.StartsWith("0 Exported 2 documents.", Run("export", unmapped));
    }

    [Fact]
    public void Export_refuses_what_the_setup_lacks_or_the_server_has_not()
    {
        // Each case changes one valid setting and expects exit code 1 with a given message. "size"
        // is not a property of Doc, "Number" is no index label, and {7} lies beyond placeholders 0
        // to 6.
        foreach (var refusal in new (Action<DocuShareSettings> change, string message)[]
        {
            (s => s.Collection = "", "1 No collection selected"),
            (s => s.DocumentName = "", "1 No document name"),
            (s => s.FileType = Guid.Empty, "1 Cannot find file type converter."),
            (s => s.Password = "x", "1 DocuShare refused: Login refused for user 'u'"),
            (s => s.IndexFieldMapping["size"] = "Nr", "1 Invalid 'Index Fields' mapping."),
            (s => s.IndexFieldMapping["no"] = "Number", "1 Express index field 'Number',"),
            (s => s.DocumentName = "{7}", "1 Invalid document name."),
        })
        {
            DocuShareSettings settings = Settings();
            refusal.change(settings);
            Assert.StartsWith(refusal.message, Run("export", settings));
        }
    }

    [Fact]
    public void Demonstration_mode_exports_at_most_10_documents_and_100_images_and_refuses_a_kept_code()
    {
        IReleaseScript2 connector = Host.LoadConnector();
        // Only the counts matter here, so the pages are null entries.
        Func<int, int, Batch> batch = (documents, pages) => new Batch { DocumentList = new IDocument[documents].Select(d => (IDocument)new Document { PageList = new IPage[pages] }).ToList() };
        ExportConnectorSettings.CreateInstance("DocuShare", "", 1);
        // Ten documents of ten pages reach exactly the 10-document and 100-image limits and are
        // still accepted.
        Assert.Null(connector.StartBatch(batch(10, 10)));
        Assert.Contains("demonstration mode", Assert.Throws<Exception>(() => connector.StartBatch(batch(11, 1))).Message);
        Assert.Contains("demonstration mode", Assert.Throws<Exception>(() => connector.StartBatch(batch(1, 101))).Message);
        ExportConnectorSettings.Instance.ActivationCode = "ABCD-1234";
        bool activated = ExportConnectorSettings.Instance.CheckActivated();
        // The code is cleared before the assertion so that a failure does not leave it set in the
        // shared instance.
        ExportConnectorSettings.Instance.ActivationCode = "";
        Assert.False(activated);
    }

    [Fact]
    public void Setup_dialog_keeps_what_the_user_entered()
    {
        // The Tick handler runs on this thread's message loop, which the modal setup dialog pumps
        // while Run is blocked.
        Timer timer = new Timer { Enabled = true };
        timer.Tick += (sender, e) =>
        {
            // Stopping first keeps the handler from firing again once the dialog has closed.
            timer.Stop();
            Form dialog = Application.OpenForms[0];
            // The indexes follow the dialog's control order: 0 is the URL box and 2 the password
            // box.
            TextBox[] boxes = dialog.Controls.OfType<TextBox>().ToArray();
            boxes[0].Text = Url;
            boxes[2].Text = "secret";
            dialog.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
            dialog.Controls.OfType<DataGridView>().Single().Rows.Add("no", "Nr");
            dialog.AcceptButton.PerformClick();
        };
        string written = Run("setup", null);
        // The mapping must appear as a serialized key/value pair, and the file type as the PNG
        // converter's Id.
        foreach (string value in new[] { "0 ", Url, "secret", new PngConverter().Id.ToString(), "no</b:Key><b:Value>Nr" })
        {
            Assert.Contains(value, written);
        }
    }
}
