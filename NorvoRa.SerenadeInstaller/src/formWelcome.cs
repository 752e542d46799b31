/*
 * Runs a single-window installer wizard that installs the application through Windows Installer,
 * swapping one form's banner text, instruction text and button states for each step. On load it
 * picks a default install folder, then cmdNext_Click shows each step according to the nextForm
 * field, which names the step to show on the next Next press. determineFeatures reads the registry
 * to choose a fresh install, a repair, an upgrade or a refusal to install an older version, and
 * records whether a second registry key is absent. The install step starts msiexec on a worker
 * thread that stores the process id in m_serenade.Pid. A timer polls that id until the process is
 * gone, then checks the registry Version to choose the completion screen or the interruption
 * screen.
 */
namespace NorvoRa.SerenadeInstaller
{
  using System;
  using System.Drawing;
  using System.Management;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Runtime.InteropServices;

  public class formWelcome : System.Windows.Forms.Form
  {
    /// <summary>
    /// Wizard steps in the order cmdNext_Click moves through them; each member is one more than the
    /// last, so the values run 0 to 3.
    /// </summary>
    private enum InstallerStep
    {
      WELCOME_SCREEN       = 0,
      ITUNES_INSTALL       = (WELCOME_SCREEN + 1),
      INSTALL_IN_PROGRESS  = (ITUNES_INSTALL + 1),
      INSTALL_COMPLETE     = (INSTALL_IN_PROGRESS + 1)
    }

    // Global Definitions
    public const string SERENADE_VERSION = "1.30.0.0";

    private const string PRODUCT_NAME    = "Cynolor DJ";
    /// <summary>
    /// Used as the window title and as the caption of the cancel confirmation box.
    /// </summary>
    private const string INSTALLER_NAME  = PRODUCT_NAME+" Installer";

    public const int EXTRA_WIN_HEIGHT  = 14;

    // user interface definitions
    private System.Windows.Forms.Label lblFeature1;
    private System.Windows.Forms.Panel pnlBackground;
    private System.Windows.Forms.PictureBox picCherries;
    private System.Windows.Forms.Label lblBannerText;
    private System.Windows.Forms.Label lblInstruction;
    private System.Windows.Forms.Button cmdCancel;
    private System.Windows.Forms.Button cmdBack;
    private System.Windows.Forms.Button cmdNext;
    public System.Resources.ResourceManager rm;
    /// <summary>
    /// Step that the next cmdNext_Click call will show; Back, the timer and the close guard all
    /// read it, so every screen change passes through this field.
    /// </summary>
    private InstallerStep nextForm;

    public int formLocationsCount;

    /// <summary>
    /// Entry points of the native helper library, resolved when first called; the pointer
    /// parameters need an unsafe context at the call site.
    /// </summary>
    [DllImport("SerenadeInstallLib.dll")] 
    static unsafe extern uint ExecCmd(byte *pszCmd, [MarshalAsAttribute(UnmanagedType.Bool)] bool infiniteWait);
    [DllImport("SerenadeInstallLib.dll")] 
    unsafe static extern uint SpawnCmd(byte *pszCmd);
    [DllImport("SerenadeInstallLib.dll")] 
    static extern uint IsPlatformNT();
    [DllImport("SerenadeInstallLib.dll")] 
    static extern uint CheckProcess(int processID);

    /// <summary>
    /// Blocks the calling thread for t milliseconds.
    /// </summary>
    [DllImport("kernel32")]
    public static extern void Sleep(uint t);

    /// <summary>
    /// A Windows Forms timer ticks on the UI thread, so tmrNext_Tick can change controls directly.
    /// </summary>
    private System.Windows.Forms.Timer tmrNext;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// State of the one installable feature, shared by the UI thread and the install thread:
    /// install type, target folder, the Checked, InProgress and Finished flags, and the msiexec
    /// process id.
    /// </summary>
    public Feature m_serenade;
    /// <summary>
    /// Set only by setupComplete; the Launch button starts the program only when this is true.
    /// </summary>
    public bool successfulInstall = false;

    /// <summary>
    /// Builds the controls, hides lblFeature1, and sets the current directory to the installer's
    /// own folder so relative paths resolve there rather than where the installer was started.
    /// </summary>
    public formWelcome()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      lblFeature1.Visible = false;

      m_serenade = new Feature();

      System.Reflection.Assembly myAssembly;
      myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
      // GetParent of the assembly's file path gives the folder that holds the executable.
      System.IO.Directory.SetCurrentDirectory(System.IO.Directory.GetParent(myAssembly.Location.ToString()).ToString());
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Managed components are released only on an explicit Dispose; the base class handles the
      // rest either way.
      if (disposing)
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }


    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(formWelcome));
      this.cmdCancel = new System.Windows.Forms.Button();
      this.cmdBack = new System.Windows.Forms.Button();
      this.cmdNext = new System.Windows.Forms.Button();
      this.lblBannerText = new System.Windows.Forms.Label();
      this.lblInstruction = new System.Windows.Forms.Label();
      this.tmrNext = new System.Windows.Forms.Timer(this.components);
      this.lblFeature1 = new System.Windows.Forms.Label();
      this.pnlBackground = new System.Windows.Forms.Panel();
      this.picCherries = new System.Windows.Forms.PictureBox();
      this.pnlBackground.SuspendLayout();
      this.SuspendLayout();
      // 
      // cmdCancel
      // 
      this.cmdCancel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.cmdCancel.Location = new System.Drawing.Point(414, 322);
      this.cmdCancel.Name = "cmdCancel";
      this.cmdCancel.Size = new System.Drawing.Size(70, 25);
      this.cmdCancel.TabIndex = 2;
      this.cmdCancel.Text = "Cancel";
      this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
      // 
      // cmdBack
      // 
      this.cmdBack.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.cmdBack.Location = new System.Drawing.Point(256, 322);
      this.cmdBack.Name = "cmdBack";
      this.cmdBack.Size = new System.Drawing.Size(70, 25);
      this.cmdBack.TabIndex = 1;
      this.cmdBack.Text = "< &Back";
      this.cmdBack.Click += new System.EventHandler(this.cmdBack_Click);
      // 
      // cmdNext
      // 
      this.cmdNext.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.cmdNext.Location = new System.Drawing.Point(328, 322);
      this.cmdNext.Name = "cmdNext";
      this.cmdNext.Size = new System.Drawing.Size(70, 25);
      this.cmdNext.TabIndex = 0;
      this.cmdNext.Text = "&Next >";
      this.cmdNext.Click += new System.EventHandler(this.cmdNext_Click);
      // 
      // lblBannerText
      // 
      this.lblBannerText.BackColor = System.Drawing.Color.White;
      this.lblBannerText.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.lblBannerText.Location = new System.Drawing.Point(182, 10);
      this.lblBannerText.Name = "lblBannerText";
      this.lblBannerText.Size = new System.Drawing.Size(300, 22);
      this.lblBannerText.TabIndex = 5;
      // 
      // lblInstruction
      // 
      this.lblInstruction.BackColor = System.Drawing.Color.White;
      this.lblInstruction.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.lblInstruction.Location = new System.Drawing.Point(180, 40);
      this.lblInstruction.Name = "lblInstruction";
      this.lblInstruction.Size = new System.Drawing.Size(310, 266);
      this.lblInstruction.TabIndex = 6;
      // 
      // tmrNext
      // 
      this.tmrNext.Tick += new System.EventHandler(this.tmrNext_Tick);
      // 
      // lblFeature1
      // 
      this.lblFeature1.Location = new System.Drawing.Point(62, 148);
      this.lblFeature1.Name = "lblFeature1";
      this.lblFeature1.Size = new System.Drawing.Size(233, 20);
      this.lblFeature1.TabIndex = 27;
      // 
      // pnlBackground
      // 
      this.pnlBackground.BackColor = System.Drawing.Color.White;
      this.pnlBackground.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.pnlBackground.Controls.Add(this.picCherries);
      this.pnlBackground.ForeColor = System.Drawing.Color.White;
      this.pnlBackground.Location = new System.Drawing.Point(0, 0);
      this.pnlBackground.Name = "pnlBackground";
      this.pnlBackground.Size = new System.Drawing.Size(494, 310);
      this.pnlBackground.TabIndex = 37;
      // 
      // picCherries
      // 
      this.picCherries.BackColor = System.Drawing.Color.Transparent;
      this.picCherries.Image = ((System.Drawing.Image)(resources.GetObject("picCherries.Image")));
      this.picCherries.Location = new System.Drawing.Point(4, 6);
      this.picCherries.Name = "picCherries";
      this.picCherries.Size = new System.Drawing.Size(482, 298);
      this.picCherries.TabIndex = 37;
      this.picCherries.TabStop = false;
      // 
      // formWelcome
      // 
      this.AcceptButton = this.cmdNext;
      this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(495, 358);
      this.Controls.Add(this.lblInstruction);
      this.Controls.Add(this.lblBannerText);
      this.Controls.Add(this.cmdNext);
      this.Controls.Add(this.cmdBack);
      this.Controls.Add(this.cmdCancel);
      this.Controls.Add(this.pnlBackground);
      this.Controls.Add(this.lblFeature1);
      this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "formWelcome";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = INSTALLER_NAME;
      this.Closing += new System.ComponentModel.CancelEventHandler(this.formWelcome_Closing);
      this.Load += new System.EventHandler(this.formWelcome_Load);
      this.pnlBackground.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main() 
    {
      // Blocks until Application.Exit is called or the form closes.
      Application.Run(new formWelcome());
    }

    private void formWelcome_Load(object sender, System.EventArgs e)
    {
      // Install folder defaults to Program Files. If that path is null or empty, it falls back to
      // C:\Program Files, and if that folder does not exist, to the first drive DiskCollection
      // lists. The product subfolder is then appended.
      m_serenade.VersionToInstall = formWelcome.SERENADE_VERSION;
      m_serenade.Folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);

      if( null==m_serenade.Folder || (null!=m_serenade.Folder && 0==m_serenade.Folder.Length) )
      {
        m_serenade.Folder = "C:\\Program Files";
        if( !System.IO.Directory.Exists(m_serenade.Folder) )
        {
          DiskCollection diskCollection = new DiskCollection();
          if(diskCollection.Load())
          {
            // The break means only the first drive is used, giving its Name followed by :\Program
            // Files; if Load fails or lists no drives, the folder stays C:\Program Files.
            foreach(DiskCollection.LogicalDriveInfo drive in diskCollection)
            {
              m_serenade.Folder = drive.Name.ToString()+":\\Program Files";
              break;
            }
          }
        }
      }

      m_serenade.Folder+="\\Cynolor DJ";

      // The welcome screen is shown by setting the step and calling the Next handler, so it goes
      // through the same path as a button press.
      nextForm = InstallerStep.WELCOME_SCREEN;

      cmdNext_Click(sender, e);

    }

    /// <summary>
    /// Back is disabled on the first step; moving nextForm on means the next Next press runs the
    /// second registry key check.
    /// </summary>
    void setupWelcome()
    {
      lblBannerText.Text = "Welcome to "+formWelcome.PRODUCT_NAME+"™, iTunes Edition";
      lblInstruction.Text = "Cynolor DJ is a companion to iTunes that makes it easy for you to create good playlists from your library, to shop for new music 'by sound,' and to rediscover songs you own but may have forgotten about.\n\nIt also serves as your personal DJ.  As you listen to music, Cynolor DJ matches the songs you own against an online database of musical, lyrical, and cultural attributes spanning hundreds of thousands of songs.  It then watches what you play, and uses artificial intelligence to pick other songs from your library that complement the music you're listening to.  As it does so, it recommends similar songs that you don't own, concert tickets, and related items for you to check out.\n\nWe hope you enjoy Cynolor DJ.  Our goal is to help you enjoy more of the music you love!\n\n";
      cmdNext.Enabled = true;
      cmdBack.Enabled = false;
      nextForm = InstallerStep.ITUNES_INSTALL;
    }

    
    /// <summary>
    /// Next is disabled, so only Back or Cancel leave this screen; nextForm stays ITUNES_INSTALL,
    /// which is the one case cmdBack_Click handles.
    /// </summary>
    void setupiTunes()
    {
      lblBannerText.Text = "iTunes is not installed on this computer";
      lblInstruction.Text =   "The installer has not detected iTunes on this computer.\n\nDownload iTunes from:\n\n    http://www.apple.com/itunes/download\n\n...and then restart the "+formWelcome.PRODUCT_NAME+" Installer.";
      cmdBack.Enabled = true;
      cmdNext.Enabled = false;
    }
    
    /// <summary>
    /// Terminal screen. Relabelling Cancel as &amp;Close makes cmdCancel_Click exit at once and
    /// lifts the window-closing guard; the other terminal screens below rely on the same label.
    /// </summary>
    void installationCancelled()
    {
      lblBannerText.Text =  formWelcome.PRODUCT_NAME+" Installation Interrupted";
      lblInstruction.Text =   "The installation was interrupted before "+formWelcome.PRODUCT_NAME+" could be installed.\n\nPlease restart the installer to try again.";
      cmdBack.Enabled = false;
      cmdNext.Enabled = false;
      cmdCancel.Text= "&Close";
      cmdCancel.Enabled = true;
      Show();

    }

    void uninstallSuccessful()
    {
      lblBannerText.Text =  formWelcome.PRODUCT_NAME+" Successfully Uninstalled";
      lblInstruction.Text =   formWelcome.PRODUCT_NAME+" has been successfully uninstalled from your machine.";
      cmdBack.Enabled = false;
      cmdNext.Enabled = false;
      cmdCancel.Text= "&Close";
      cmdCancel.Enabled = true;
      Show();

    }

    void installationFailedAttemptToInstallOlderVersion()
    {
      lblBannerText.Text =  formWelcome.PRODUCT_NAME+" Installation Failed";
      lblInstruction.Text =   "You are attempting to install an older version of "+formWelcome.PRODUCT_NAME+" than the copy that is already installed on this computer.\n\nPlease download a newer copy of "+formWelcome.PRODUCT_NAME+" to upgrade your installation.";
      cmdBack.Enabled = false;
      cmdNext.Enabled = false;
      cmdCancel.Text= "&Close";
      cmdCancel.Enabled = true;
      Show();
    }
    
    /// <summary>
    /// Refresh paints the new text at once; without it the two-second Sleep, which blocks the UI
    /// thread before msiexec is started, would leave the old screen showing.
    /// </summary>
    void setupInProgress()
    {
      lblBannerText.Text =  formWelcome.PRODUCT_NAME+" Installation in Progress";
      lblInstruction.Text =   "Please wait -- "+formWelcome.PRODUCT_NAME+" is being installed.";
      cmdBack.Enabled = false;
      cmdCancel.Enabled = false;
      cmdNext.Text = "&Next";
      cmdNext.Enabled = false;
      Show();
      Invalidate();
      Refresh();
      System.Threading.Thread.Sleep(2000);
    }
    
    /// <summary>
    /// Relabelling Next as &amp;Launch is what sends the next cmdNext_Click into its launch branch
    /// instead of the step switch.
    /// </summary>
    void setupComplete()
    {
      Cursor.Current = Cursors.Default;
      this.Text =  PRODUCT_NAME+" - Installation Complete";
      lblBannerText.Text =  PRODUCT_NAME+" - Installation Complete";
      lblInstruction.Text =   PRODUCT_NAME+" has been successfully installed on your computer.\n\n\n"+PRODUCT_NAME+" works best with iTunes 6.0.5 or later. To download the latest version, go to:\n\n    http://www.apple.com/itunes/download\n\n\nFor optimal audio playback, turn off crossfading in iTunes by unchecking 'Crossfade Playback' on the Playback tab under the iTunes 'Preferences' menu item.";
      cmdBack.Visible = false;
      cmdNext.Text = "&Launch";
      cmdNext.Enabled = true;
      cmdCancel.Text= "&Close";
      cmdCancel.Enabled = true;
      successfulInstall = true;
    }
    
    /// <summary>
    /// Called by the Next button and also directly from Load, Back, the timer, and itself, so each
    /// screen change, including the first, runs through this switch.
    /// </summary>
    private void cmdNext_Click(object sender, System.EventArgs e)
    {
      // The branch is chosen by the button's text, so any change to the &Launch label in
      // setupComplete must be matched here.
      if( cmdNext.Text.Equals("&Launch") )
      {
        if( successfulInstall )
        {
          System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo("CynolorDJ.exe");
          // Rereads the registry Location so the program starts from where msiexec put it; if the
          // key or value is missing, Folder keeps its earlier value.
          getInstallFolder();
          ps.FileName = System.IO.Path.Combine(m_serenade.Folder, "CynolorDJ.exe");
          // Started by its full path in the installed folder, which is also its working folder.
          ps.WorkingDirectory = m_serenade.Folder;
          ps.UseShellExecute = true;
          System.Diagnostics.Process.Start(ps);
        }
        
        // Exits whether or not the program was started.
        Application.Exit();
      }
      else
      {
        switch( nextForm )
        {
          case InstallerStep.WELCOME_SCREEN:
          {
            determineFeatures();
          
            setupWelcome();
            
            Show();
          }
          break;

          case InstallerStep.ITUNES_INSTALL:
          {
            // True when determineFeatures found no registry key under that path.
            if(m_serenade.InstalliTunes)
            {
              // Display the warning that iTunes is not installed
              setupiTunes();
              Show();
            }
            else
            {
              // Moves straight to the install step by calling this handler once more, with no
              // extra button press.
              nextForm = InstallerStep.INSTALL_IN_PROGRESS;
              cmdNext_Click(sender, e);
            }
          }
          break;

          case InstallerStep.INSTALL_IN_PROGRESS:
          { 
            // Install, repair and upgrade start msiexec; olderVersion shows the failure screen;
            // any other type leaves the screen as it is.
            if( m_serenade.Type==Feature.InstallType.install || m_serenade.Type==Feature.InstallType.repair || m_serenade.Type==Feature.InstallType.upgrade )
            {
              // InProgress blocks a second launch if this step is reached again while msiexec is
              // running.
              if(m_serenade.Checked && !m_serenade.InProgress && !m_serenade.Finished)
              {
                m_serenade.InProgress=true;
                setupInProgress();

                LaunchSerenadeMSIInstaller();

                // Polling starts at one-second ticks; tmrNext_Tick re-arms the timer while msiexec
                // is still running.
                tmrNext.Interval = 1000;
                tmrNext.Enabled = true;
              }
            }
            else if(m_serenade.Type==Feature.InstallType.olderVersion)
              installationFailedAttemptToInstallOlderVersion();
          }
          break;

          // Reached only from tmrNext_Tick once the registry shows the expected version.
          case InstallerStep.INSTALL_COMPLETE:
          {
            setupComplete();
            Show();
          }
          break;
        }
      }
    }

    /// <summary>
    /// Only the iTunes warning screen has a Back target; in other steps the click does nothing.
    /// </summary>
    private void cmdBack_Click(object sender, System.EventArgs e)
    {
      switch(nextForm)
      {
        case InstallerStep.ITUNES_INSTALL:
        {
          nextForm = InstallerStep.WELCOME_SCREEN;
          cmdNext_Click(sender, e);
        }
        break;
      }
    }

    /// <summary>
    /// The label decides the action: &amp;Close exits at once; otherwise a Yes answer switches to
    /// the interruption screen, whose button is then Close, and No changes nothing.
    /// </summary>
    private void cmdCancel_Click(object sender, System.EventArgs e)
    {
      if(cmdCancel.Text.Equals("&Close"))
      {
        Application.Exit();
      }
      else
      {
        DialogResult result = MessageBox.Show(this, "The installation is not yet complete.  Are you sure you want to exit?", INSTALLER_NAME, MessageBoxButtons.YesNo);
        if(result == DialogResult.Yes)
        {
          installationCancelled();
        }
      }
    }

    /// <summary>
    /// The timer disables itself first and is re-enabled only while still waiting, so polling stops
    /// once the outcome is decided. A Pid of -1 means no install is pending.
    /// </summary>
    private void tmrNext_Tick(object sender, System.EventArgs e)
    {
      tmrNext.Enabled = false;

      if( nextForm == InstallerStep.INSTALL_IN_PROGRESS && m_serenade.Pid!=-1)
      {
        if( m_serenade.Type == Feature.InstallType.install || m_serenade.Type == Feature.InstallType.repair || m_serenade.Type==Feature.InstallType.upgrade)
        {
          if( m_serenade.Finished==false )
          {
            // Pid is still 0 until the worker thread has started msiexec and stored its id, so
            // keep waiting.
            if(m_serenade.Pid==0)
              tmrNext.Enabled = true;
            else 
            {
              System.Diagnostics.Process proc=null;
              try
              {
                // GetProcessById throws when no process has that id. The empty catch leaves proc
                // null; a process found that has exited counts as gone too.
                proc=System.Diagnostics.Process.GetProcessById(m_serenade.Pid);
                
              }catch{}
              if(null!=proc && !proc.HasExited)
                tmrNext.Enabled = true;
              else
              {
                // installation finished;
                
                if( !isSerenadeInstalled() )
                {
                  // msiexec has ended but Version is missing or differs from VersionToInstall. For
                  // a repair this is reported as an uninstall, otherwise as an interruption; Pid
                  // -1 makes later ticks do nothing.
                  m_serenade.Finished=true;
                  tmrNext.Interval = 100;
                  m_serenade.Pid = -1;
                  
                  // THERE WAS A PROBLEM WITH THE INSTALL
                  if( m_serenade.Type==Feature.InstallType.repair )
                    uninstallSuccessful();
                  else
                    installationCancelled();

                }
                else
                {
                  // Version matches, so the step moves to INSTALL_COMPLETE and the Next handler is
                  // called to show the completion screen.
                  m_serenade.Finished=true;
                  tmrNext.Interval = 100;
                  m_serenade.Pid = -1;
                  
                  // The install successfully finished, continue on to the next form
                  nextForm = InstallerStep.INSTALL_COMPLETE;
                  cmdNext_Click(this,e);                
                }
              }
            }
          }
        }
      }
    }


    /// <summary>
    /// Sets Folder to the parent of the registry Location plus PRODUCT_NAME; if the key or the
    /// value is missing, Folder is left unchanged.
    /// </summary>
    void getInstallFolder()
    {
      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine; 
      key = key.OpenSubKey("SOFTWARE\\Cynolor\\Cynolor DJ");

      string folder=string.Empty;
      if( null!=key )
      { 
        Object keyValue = key.GetValue("Location");
        if(keyValue!=null)
        {
          folder = getFolderPath(keyValue.ToString());
          m_serenade.Folder = folder+PRODUCT_NAME;
        }
      }
    }
    /// <summary>
    /// Missing key or missing Version means a fresh install. Installed version equal to
    /// SERENADE_VERSION means repair, lower means upgrade, and higher means olderVersion, which is
    /// disabled and left unchecked.
    /// </summary>
    void determineFeatures()
    {
      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine; 
      key = key.OpenSubKey("SOFTWARE\\Cynolor\\Cynolor DJ");

      string folder=string.Empty;
      if( null!=key )
      { 
        Object keyValue = key.GetValue("Version");
        if(keyValue==null)
        {
          m_serenade.Required = true;
          m_serenade.Checked = true;
          m_serenade.Type = Feature.InstallType.install;
        }
        else
        {
          
          m_serenade.VersionAlreadyInstalled = keyValue.ToString();
          
          Object folderValue = key.GetValue("Location");
          if(folderValue!=null)
          {
            folder=getFolderPath(folderValue.ToString());
            m_serenade.Folder = folder+PRODUCT_NAME;
          }
          
          if(newerVersion(keyValue.ToString(), m_serenade.VersionToInstall, 4)==0)
          {
            m_serenade.Type=Feature.InstallType.repair;
            m_serenade.Checked = true;
          }
          else if(newerVersion(keyValue.ToString(), m_serenade.VersionToInstall, 4)==1)
          {
            m_serenade.Type=Feature.InstallType.upgrade;
            m_serenade.Checked = true;
          }
          else 
          {
            m_serenade.Type=Feature.InstallType.olderVersion;
            m_serenade.Enabled = false;            
          }
        }
        // An open key keeps the values it read, so a Version written by msiexec later would
        // stay unseen.
        key.Close();
      }
      else
      {
        m_serenade.Required = true;
        m_serenade.Checked = true;
        m_serenade.Type = Feature.InstallType.install;
      }
      
      

      key = Microsoft.Win32.Registry.LocalMachine;
      key = key.OpenSubKey("SOFTWARE\\Apple Computer, Inc.\\iTunes");
      // A null key means the path was not found, which sets InstalliTunes and leads to the warning
      // screen.
      m_serenade.InstalliTunes=(key==null);
    }
    public string getFolderPath(string fullPath)
    {    
      // LastIndexOfAny (\ or /) searches backward from the second-to-last character, so a trailing backslash
      // is skipped and the parent folder comes back with its trailing backslash. For example,
      // "C:\Program Files\Cynolor DJ\" gives "C:\Program Files\", to which callers append
      // PRODUCT_NAME.
      return fullPath.Substring(0, fullPath.LastIndexOfAny(new char[] {'\\', '/'}, (fullPath.Length-2), (fullPath.Length-2)) +1);
    }
    
    /// <summary>
    /// Pid is set to 0 before the thread starts, so the first timer tick treats the install as
    /// started with its id still pending.
    /// </summary>
    private void LaunchSerenadeMSIInstaller()
    {
      m_serenade.Pid=0;
      System.Threading.ThreadStart tsInstall = new System.Threading.ThreadStart(InstallSerenade);
      System.Threading.Thread tInstall = new System.Threading.Thread(tsInstall);
      tInstall.Start();


    }

    /// <summary>
    /// Runs on the worker thread. A repair passes only the package and REBOOT=ReallySuppress. Other
    /// types also write a verbose log beside the installer and pass ALLUSERS=2 and TARGETDIR set to
    /// Folder. REBOOT=ReallySuppress keeps Windows Installer from restarting the machine.
    /// </summary>
    private void InstallSerenade()
    {
      string aloptions = "ALLUSERS=2";

      // use a process
      System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
      startInfo.FileName = "msiexec.exe";
      startInfo.Arguments = "/I \""+System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location.ToString()).ToString()+"\\CynolorDJInstall.msi\"";
      if(m_serenade.Type == Feature.InstallType.repair)
      {
        startInfo.Arguments+=" REBOOT=ReallySuppress ";
      }
      else
      {
        startInfo.Arguments+=" /l*v \""+System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location.ToString()).ToString()+"\\CynolorDJInstalllog.txt\" "+aloptions+" REBOOT=ReallySuppress TARGETDIR=\""+m_serenade.Folder+"\"";
      }
      
      startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;

      startInfo.UseShellExecute=false;
      System.Diagnostics.Process p = System.Diagnostics.Process.Start(startInfo);
      // Written on the worker thread and read by tmrNext_Tick on the UI thread.
      m_serenade.Pid=p.Id;

    }

    // returns 0 if equal, 1 if new is newer, -1 if new is older
    int newerVersion(string oldVersion, string newVersion, int position)
    {
      // Major and minor are the first two dot-separated parts; with position 4, the third part is
      // the build and an optional fourth is the revision, which otherwise stays 0. A string with
      // fewer than three parts makes Substring throw, and a non-numeric part makes ToInt32 throw.
      int oldMajor, oldMinor, oldBuild;
      int oldRevision = 0;
      
      int newMajor, newMinor, newBuild;
      int newRevision = 0;

      int oldStartTokenPos = oldVersion.IndexOf(".",0);
      oldMajor = System.Convert.ToInt32(oldVersion.Substring(0,oldStartTokenPos));
      int oldTokenPos = oldVersion.IndexOf(".",(oldStartTokenPos+1));
      oldMinor = System.Convert.ToInt32(oldVersion.Substring(oldStartTokenPos+1,(oldTokenPos-oldStartTokenPos-1)));
      
      oldStartTokenPos = oldTokenPos;
      if(position==4)
      {
        oldTokenPos = oldVersion.IndexOf(".",(oldStartTokenPos+1));
        if(oldTokenPos!=-1)
        {
          oldBuild = System.Convert.ToInt32(oldVersion.Substring(oldStartTokenPos+1,(oldTokenPos-oldStartTokenPos-1)));
          oldRevision = System.Convert.ToInt32(oldVersion.Substring(oldTokenPos+1,oldVersion.Length-oldTokenPos-1));
        }
        else
          oldBuild = System.Convert.ToInt32(oldVersion.Substring(oldStartTokenPos+1,oldVersion.Length-oldStartTokenPos-1));
      }
      else
        oldBuild = System.Convert.ToInt32(oldVersion.Substring(oldTokenPos+1,oldVersion.Length-oldTokenPos-1));

      
      // new version
      int newStartTokenPos = newVersion.IndexOf(".",0);
      newMajor = System.Convert.ToInt32(newVersion.Substring(0,newStartTokenPos));
      int newTokenPos = newVersion.IndexOf(".",(newStartTokenPos+1));
      newMinor = System.Convert.ToInt32(newVersion.Substring(newStartTokenPos+1,(newTokenPos-newStartTokenPos-1)));
      
      newStartTokenPos = newTokenPos;
      if(position==4)
      {
        newTokenPos = newVersion.IndexOf(".",(newStartTokenPos+1));
        if(newTokenPos!=-1)
        {
          newBuild = System.Convert.ToInt32(newVersion.Substring(newStartTokenPos+1,(newTokenPos-newStartTokenPos-1)));
          newRevision = System.Convert.ToInt32(newVersion.Substring(newTokenPos+1,newVersion.Length-newTokenPos-1));
        }
        else
          newBuild = System.Convert.ToInt32(newVersion.Substring(newStartTokenPos+1,newVersion.Length-newStartTokenPos-1));
      }
      else
        newBuild = System.Convert.ToInt32(newVersion.Substring(newTokenPos+1,newVersion.Length-newTokenPos-1));
      

      if( oldMajor > newMajor )
        return -1;
      if( oldMajor < newMajor )
        return 1;
      
      if( oldMajor==newMajor )
      {
        if( oldMinor > newMinor )
          return -1;
        if( oldMinor < newMinor )
          return 1;

        if( oldMinor == newMinor )
        {
          if( oldBuild > newBuild )
            return -1;
          
          if( oldBuild < newBuild )
            return 1;
          
          if( oldBuild == newBuild )
          {
            if(position==3)
              return 0;

            if( oldRevision > newRevision )
              return -1;
          
            if( oldRevision < newRevision )
              return 1;
          
            if( oldRevision == newRevision )
              return 0;
          }
        }
      }
      return 0;
    }

    private void formWelcome_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The window cannot be closed while the install runs; once the button says Close it can.
      if(nextForm == InstallerStep.INSTALL_IN_PROGRESS && !cmdCancel.Text.Equals("&Close"))
      {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Opens a fresh key on each call so a Version written by msiexec is seen. Returns true only
    /// when Version compares equal to VersionToInstall; a missing key, a missing value or any other
    /// version gives false.
    /// </summary>
    private bool isSerenadeInstalled()
    {
      Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine; 
      key = key.OpenSubKey("SOFTWARE\\Cynolor\\Cynolor DJ");

      if( null!=key )
      { 
        Object keyValue = key.GetValue("Version");
        key.Close();
        if(keyValue==null)
          return false;
        else if(newerVersion(keyValue.ToString(), m_serenade.VersionToInstall, 4)==0)
          return true;
        else 
          return false;
      }
      else
        return false;

    }
    

  }
}
