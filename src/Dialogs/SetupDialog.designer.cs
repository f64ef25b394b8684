using System.Drawing;
using System.Windows.Forms;

namespace LannoRen._3.Dialogs
{
  partial class SetupDialog
  {
    // Places a control in the given row, beside its caption.
    private T Row<T>( int row, T control, int width = 320, int left = 110 ) where T : Control
    {
      control.Location = new Point( left, 12 + 27 * row );
      control.Width = width;
      Controls.Add( control );
      return control;
    }

    private void InitializeComponent()
    {
      string[] captions = { "URL:", "User name:", "Password:", "Domain:", "Collection:", "Object type:", "Document name:", "File type:", "Date format:", "", "Index Fields:" };
      for ( int i = 0; i < captions.Length; i++ )
      {
        Controls.Add( new Label { Text = captions[i], Location = new Point( 12, 15 + 27 * i ), AutoSize = true } );
      }
      textBoxUrl = Row( 0, new TextBox() );
      textBoxUserName = Row( 1, new TextBox() );
      textBoxPassword = Row( 2, new TextBox { UseSystemPasswordChar = true } );
      textBoxDomain = Row( 3, new TextBox() );
      textBoxCollection = Row( 4, new TextBox { ReadOnly = true }, 230 );
      buttonBrowse = Row( 4, new Button { Text = "Browse..." }, 80, 350 );
      textBoxObjectType = Row( 5, new TextBox() );
      textBoxDocumentName = Row( 6, new TextBox() );
      comboBoxFileType = Row( 7, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" } );
      textBoxDateFormat = Row( 8, new TextBox() );
      checkBoxLog = Row( 9, new CheckBox { Text = "Log" } );
      columnIndexField = new DataGridViewComboBoxColumn { HeaderText = "Express index field", Width = 175 };
      dataGridViewMapping = new DataGridView { Location = new Point( 12, 309 ), Size = new Size( 418, 130 ) };
      dataGridViewMapping.Columns.AddRange( new DataGridViewTextBoxColumn { HeaderText = "DocuShare property id", Width = 180 }, columnIndexField );
      buttonActivate = new Button { Text = "Activate...", Location = new Point( 12, 450 ), Width = 90 };
      buttonOK = new Button { Text = "OK", Location = new Point( 270, 450 ) };
      buttonCancel = new Button { Text = "Cancel", Location = new Point( 355, 450 ), DialogResult = DialogResult.Cancel };
      buttonBrowse.Click += buttonBrowse_Click;
      buttonActivate.Click += buttonActivate_Click;
      buttonOK.Click += buttonOK_Click;
      Controls.AddRange( new Control[] { dataGridViewMapping, buttonActivate, buttonOK, buttonCancel } );
      AcceptButton = buttonOK;
      CancelButton = buttonCancel;
      ClientSize = new Size( 442, 485 );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = false;
      StartPosition = FormStartPosition.CenterScreen;
    }

    private TextBox textBoxUrl, textBoxUserName, textBoxPassword, textBoxDomain, textBoxCollection, textBoxObjectType, textBoxDocumentName, textBoxDateFormat;
    private ComboBox comboBoxFileType;
    private CheckBox checkBoxLog;
    private DataGridView dataGridViewMapping;
    private DataGridViewComboBoxColumn columnIndexField;
    private Button buttonBrowse, buttonActivate, buttonOK, buttonCancel;
  }
}
