namespace LannoRen._3.Dialogs
{
  partial class BrowseDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.timerLoad = new System.Windows.Forms.Timer(this.components);
      this.SuspendLayout();
      // 
      // timerLoad
      // 
      this.timerLoad.Tick += new System.EventHandler(this.timerLoad_Tick);
      // 
      // BrowseDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size( 234, 61 );
      this.Name = "BrowseDialog";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "BrowseDialog";
      this.Load += new System.EventHandler( this.BrowseDialog_Load );
      this.ResumeLayout( false );

    }

    #endregion

    private System.Windows.Forms.Timer timerLoad;
  }
}
