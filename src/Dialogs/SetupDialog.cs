/*
 * Edits a DocuShareSettings object in place: the constructor copies each setting into a control,
 * and OK copies them back and closes with DialogResult.OK. Browse asks for a collection with the
 * current connection values and, on OK, takes its title and id; the id lives in a field because
 * the text box shows only the title. Activate works on the shared ExportConnectorSettings, which
 * DocuShareSettings.Setup creates before opening this dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CB.Common;
using CB_DocuShare.DocuShare;
using Kofax.Eclipse.Base;
using Microsoft.VisualBasic;

namespace LannoRen._3.Dialogs
{
  // The export setup dialog: OK writes its values into the settings, Cancel leaves them.
  public partial class SetupDialog : Form
  {
    private readonly string m_StringId;
    private readonly DocuShareSettings m_Settings;
    private string m_CollectionId;

    public SetupDialog( string stringId, DocuShareSettings settings, IList<IExporter> exporters, IJob job )
    {
      m_StringId = stringId;
      m_Settings = settings;

      InitializeComponent();

      Text = stringId + " export setup";
      textBoxUrl.Text = settings.Url;
      textBoxUserName.Text = settings.UserName;
      textBoxPassword.Text = settings.Password;
      textBoxDomain.Text = settings.Domain;
      textBoxCollection.Text = settings.Collection;
      m_CollectionId = settings.CollectionId;
      textBoxObjectType.Text = settings.ExportObjectType;
      textBoxDocumentName.Text = settings.DocumentName;
      // The items are the exporters themselves, shown by Name. A saved id that no exporter has
      // leaves nothing selected, and OK then keeps the old FileType.
      comboBoxFileType.Items.AddRange( exporters.ToArray() );
      comboBoxFileType.SelectedItem = exporters.FirstOrDefault( exporter => exporter.Id == settings.FileType );
      textBoxDateFormat.Text = settings.DateFormat;
      checkBoxLog.Checked = settings.Log;
      // A mapped label that the job lacks stays, to be corrected.
      columnIndexField.Items.AddRange( new[] { "" }.Concat( job.IndexFields.Select( field => field.Label ) ).Concat( settings.IndexFieldMapping.Values ).Distinct().ToArray<object>() );
      // Rows come after the column items are filled, since a combo cell whose value is not among
      // its column's items raises DataError; the leading empty item lets a row be unmapped.
      foreach ( KeyValuePair<string, string> kvp in settings.IndexFieldMapping )
      {
        dataGridViewMapping.Rows.Add( kvp.Key, kvp.Value );
      }
    }

    private void buttonBrowse_Click( object sender, EventArgs e )
    {
      // The log folder is created and passed only when Log is checked.
      string logDirectory = checkBoxLog.Checked ? Utilities.GetSpecialName( Utilities.SpecialName.ExportLogDirectory, m_StringId ) : "";
      using ( BrowseDialog browse = new BrowseDialog( logDirectory, textBoxUrl.Text, textBoxUserName.Text, textBoxPassword.Text, textBoxDomain.Text, textBoxCollection.Text ) )
      {
        if ( DialogResult.OK == browse.ShowDialog( this ) )
        {
          textBoxCollection.Text = browse.Collection;
          m_CollectionId = browse.CollectionId;
        }
      }
    }

    private void buttonActivate_Click( object sender, EventArgs e )
    {
      ExportConnectorSettings connector = ExportConnectorSettings.Instance;
      // InputBox returns an empty string on Cancel, so an empty entry leaves the stored code as it
      // is.
      string code = Interaction.InputBox( "Express id: " + connector.ExpressId + Environment.NewLine + "Activation code:", Text, connector.ActivationCode );
      if ( 0 < code.Length )
      {
        // The code is saved before the check, so an invalid one stays on file too.
        connector.ActivationCode = code;
        MessageBox.Show( connector.CheckActivated() ? "The connector is activated." :
          "The activation code is not valid. The connector stays in demonstration mode.", Text );
      }
    }

    private void buttonOK_Click( object sender, EventArgs e )
    {
      m_Settings.Url = textBoxUrl.Text;
      m_Settings.UserName = textBoxUserName.Text;
      m_Settings.Password = textBoxPassword.Text;
      m_Settings.Domain = textBoxDomain.Text;
      m_Settings.Collection = textBoxCollection.Text;
      m_Settings.CollectionId = m_CollectionId;
      m_Settings.ExportObjectType = textBoxObjectType.Text;
      m_Settings.DocumentName = textBoxDocumentName.Text;
      if ( null != comboBoxFileType.SelectedItem )
      {
        m_Settings.FileType = ( (IExporter)comboBoxFileType.SelectedItem ).Id;
      }
      m_Settings.DateFormat = textBoxDateFormat.Text;
      m_Settings.Log = checkBoxLog.Checked;
      // Rebuilt from the grid: the new-row placeholder and rows without a property id are skipped,
      // a repeated id keeps its last row, and a missing label becomes empty, meaning not exported.
      m_Settings.IndexFieldMapping = new Dictionary<string, string>();
      foreach ( DataGridViewRow row in dataGridViewMapping.Rows )
      {
        if ( !row.IsNewRow && !string.IsNullOrEmpty( (string)row.Cells[0].Value ) )
        {
          m_Settings.IndexFieldMapping[(string)row.Cells[0].Value] = (string)row.Cells[1].Value ?? "";
        }
      }
      DialogResult = DialogResult.OK;
    }
  }
}
