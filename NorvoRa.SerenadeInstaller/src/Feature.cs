namespace NorvoRa.SerenadeInstaller
{
    /// <summary>
    /// Feature (product) that can be installed.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Configuration types.
        /// </summary>
        public enum ConfigType : int
        {
            /// <summary>
            /// The values carry explicit int underlying type; their positions are their numeric
            /// values, so inserting or reordering members changes any value stored or compared as
            /// an int.
            /// </summary>
            None, Client, Node, Master
        }

        /// <summary>
        /// Kind of install possible.
        /// </summary>
        public enum InstallType : int
        {
            /// <summary>
            /// Members are numbered from zero in declaration order, so notApplicable is 0, which is
            /// also the default for an InstallType field that was never assigned.
            /// </summary>
            notApplicable, notInstalled, alreadyInstalled,
            alreadyInstalledNeedInstance, install, upgrade,
            repair, olderVersion
        }

        /// <summary>
        /// feature is required.
        /// </summary>
        private bool m_Required;
        /// <summary>
        /// feature is enabled.
        /// </summary>
        private bool m_Enabled;
        /// <summary>
        /// user has selected to install this feature.
        /// </summary>
        private bool m_Checked;
        /// <summary>
        /// flag to indicate feature is complete at the end of install/upgrade.
        /// </summary>
        private bool m_Finished;
        /// <summary>
        /// current status of feature install.
        /// </summary>
        private bool m_InProgress;
        /// <summary>
        /// allow install for all users on machine.
        /// </summary>
        private bool m_ForEveryone;
        /// <summary>
        /// allow this feature to be installed.
        /// </summary>
        private bool m_Allowed;
        /// <summary>
        /// type of install that has been detected.
        /// </summary>
        private InstallType m_Type;
        /// <summary>
        /// version to install.
        /// </summary>
        private string m_VersionToInstall;
        /// <summary>
        /// version that is already installed.
        /// </summary>
        private string m_VersionAlreadyInstalled;
        /// <summary>
        /// folder for data storage.
        /// </summary>
        private string m_Folder;
        /// <summary>
        /// process id.
        /// </summary>
        private int m_Pid;
        /// <summary>
        /// flag for whether iTunes should be installed.
        /// </summary>
        private bool m_installiTunes;
        /// <summary>
        /// flag for whether a Cynolor account should be created.
        /// </summary>
        private bool m_createCynolorAccount;
        /// <summary>
        /// username for a Cynolor account.
        /// </summary>
        private string m_username;
        /// <summary>
        /// password for a Cynolor account.
        /// </summary>
        private string m_password;
        /// <summary>
        /// email address for a Cynolor account.
        /// </summary>
        private string m_email;

        /// <summary>
        /// Gets or sets Required.
        /// </summary>
        public bool Required
        {
            get { return m_Required; }
            set { m_Required = value; }
        }
        /// <summary>
        /// Gets or sets Enabled.
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
        /// <summary>
        /// Gets or sets Checked.
        /// </summary>
        public bool Checked
        {
            get { return m_Checked; }
            set { m_Checked = value; }
        }
        /// <summary>
        /// Gets or sets Finished.
        /// </summary>
        public bool Finished
        {
            get { return m_Finished; }
            set { m_Finished = value; }
        }
        /// <summary>
        /// Gets or sets InProgress.
        /// </summary>
        public bool InProgress
        {
            // InProgress and Finished are set independently; this class never enforces that both
            // are not true together.
            get { return m_InProgress; }
            set { m_InProgress = value; }
        }
        /// <summary>
        /// Gets or sets ForEveryone.
        /// </summary>
        public bool ForEveryone
        {
            get { return m_ForEveryone; }
            set { m_ForEveryone = value; }
        }
        /// <summary>
        /// Gets or sets Allowed.
        /// </summary>
        public bool Allowed
        {
            get { return m_Allowed; }
            set { m_Allowed = value; }
        }
        /// <summary>
        /// Gets or sets Type.
        /// </summary>
        public InstallType Type
        {
            // Type holds the detected install kind; nothing here ties it to VersionToInstall or
            // VersionAlreadyInstalled, so callers must keep them consistent.
            get { return m_Type; }
            set { m_Type = value; }
        }
        /// <summary>
        /// Gets or sets VersionToInstall.
        /// </summary>
        public string VersionToInstall
        {
            get { return m_VersionToInstall; }
            set { m_VersionToInstall = value; }
        }
        /// <summary>
        /// Gets or sets VersionAlreadyInstalled.
        /// </summary>
        public string VersionAlreadyInstalled
        {
            get { return m_VersionAlreadyInstalled; }
            set { m_VersionAlreadyInstalled = value; }
        }
        /// <summary>
        /// Gets or sets Folder.
        /// </summary>
        public string Folder
        {
            get { return m_Folder; }
            set { m_Folder = value; }
        }
        /// <summary>
        /// Gets or sets Pid.
        /// </summary>
        public int Pid
        {
            get { return m_Pid; }
            set { m_Pid = value; }
        }
        /// <summary>
        /// Gets or sets InstalliTunes.
        /// </summary>
        public bool InstalliTunes
        {
            get { return m_installiTunes; }
            set { m_installiTunes = value; }
        }
        /// <summary>
        /// Gets or sets CreateCynolorAccount.
        /// </summary>
        public bool CreateCynolorAccount
        {
            get { return m_createCynolorAccount; }
            set { m_createCynolorAccount = value; }
        }
        /// <summary>
        /// Gets or sets Username.
        /// </summary>
        public string Username
        {
            get { return m_username; }
            set { m_username = value; }
        }
        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        public string Password
        {
            // The password is kept as a plain managed string for the life of this object and is
            // returned unchanged to any caller.
            get { return m_password; }
            set { m_password = value; }
        }
        /// <summary>
        /// Gets or sets Email.
        /// </summary>
        public string Email
        {
            get { return m_email; }
            set { m_email = value; }
        }

        /// <summary>
        /// Feature class constructor
        /// </summary>
        public Feature()
        {
            m_Required = false;
            m_Enabled = false;
            m_Checked = false;
            m_Finished = false;
            m_InProgress = false;
            m_ForEveryone = false;
            // Allowed is the only flag that starts true; every other flag starts false, so a new
            // Feature may be installed but is not yet required, enabled, selected, running or
            // done.
            m_Allowed = true;
            // notApplicable matches the zero default, so a Feature starts in the same install
            // state whether or not this line runs.
            m_Type = Feature.InstallType.notApplicable;
            // Strings start empty rather than null, so callers can compare or concatenate them on
            // a new Feature without a null check; the setters accept null, so this holds only
            // until a caller assigns one.
            m_VersionToInstall = string.Empty;
            m_VersionAlreadyInstalled = string.Empty;
            m_Folder = string.Empty;
            // -1 is outside the range of real process ids, so it can be tested to tell that no
            // process has been recorded; 0 would not serve, because 0 is the field's own default.
            m_Pid = -1;
            m_installiTunes = false;
            m_createCynolorAccount = false;
            // Account details start empty and are kept even when CreateCynolorAccount is false, so
            // readers should check that flag before using them.
            m_username = string.Empty;
            m_password = string.Empty;
            m_email = string.Empty;
        }
    }
}
