/*
 * Runs a collection browse from an invisible form: the constructor stores the connection settings
 * and hides the window, Load starts a timer, and the first tick calls
 * ExportConnector.BrowseCollection. On success, Collection and CollectionId are set and the result
 * becomes OK.
 */
using System;
using System.Windows.Forms;

namespace LannoRen._3.Dialogs
{
  // This dialog opens the DocuShare collections.
  public partial class BrowseDialog : Form
  {
    private readonly string m_LogDirectory;

    private readonly string m_Url;
    private readonly string m_UserName;
    private readonly string m_Password;
    private readonly string m_Domain;
    private readonly string m_Collection;

    internal string Collection { get; private set; }
    internal string CollectionId { get; private set; }

    public BrowseDialog( string logDirectory, string url, string userName, string password, string domain, string collection )
    {
      m_LogDirectory = logDirectory;
      m_Url = url;
      m_UserName = userName;
      m_Password = password;
      m_Domain = domain;
      m_Collection = collection;

      InitializeComponent();

      // The off-screen position and zero opacity keep the window from being seen while the browse
      // runs.
      Location = new System.Drawing.Point( -1000, 0 );
      Opacity = 0.0;
    }

    private void BrowseDialog_Load( object sender, EventArgs e )
    {
      // A timer lets Load finish before the browse call starts.
      timerLoad.Start();
    }

    private void timerLoad_Tick( object sender, EventArgs e )
    {
      // Stopped first so the tick does not repeat the browse.
      timerLoad.Stop();
      // Set before the call so a false return or an exception leaves the dialog cancelled.
      DialogResult = DialogResult.Cancel;
      try
      {
        string collection, collectionId;
        if ( ExportConnector.BrowseCollection( m_LogDirectory, m_Url, m_UserName, m_Password, m_Domain, m_Collection, out collection, out collectionId ) )
        {
          Collection = collection;
          CollectionId = collectionId;
          DialogResult = DialogResult.OK;
        }
      }
      catch
      {
      }
    }
  }
}
