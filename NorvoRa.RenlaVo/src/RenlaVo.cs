/*
 * Wraps one shared SOAP proxy to run account calls (login, logout, sign-up, detail and password
 * changes, password email) and data calls (track lookups, playlists, stats, plays, ratings,
 * recommendations, adverts, favorites, user details, directives). Each method sets the proxy's
 * service name, usually sets its timeout, makes one remote call, and branches on the SOAP fault
 * code when the call fails. A successful Login stores the user name, password and version, and
 * most data calls reuse them to log in again when the service faults with "NotLoggedIn", then try
 * once more. Network failures go to HandleWebException, which checks connectivity and reports
 * through OnMessageBoxOK. Service failures come back as negative integers, null or false instead
 * of being thrown.
 */
using System;
using System.Web.Services;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace NorvoRa.RenlaVo
{
    /// <summary>
    /// One instance owns the proxy and the stored credentials, so every method reads or changes
    /// shared state. Timeout, service name and credentials are all mutated without locking, which
    /// means calls from several threads at once can overwrite each other's settings.
    /// </summary>
    public class RenlaVo
    {
        /// <summary>
        /// Explicit codes where success is zero and each failure is a distinct negative value.
        /// </summary>
        public enum CreateUserReturnCode : int
        {
            SUCCESS = 0,
            EMAIL_EXISTS = -1,
            USERNAME_EXISTS = -2,
            UNSPECIFIED_ERROR = -3
        }

        /// <summary>
        /// Only the first two members have explicit values, so the rest count on from 1:
        /// NO_REFERENCE_TRACKS is 2, SUCCESS is 5 and UNKNOWN_USER_OR_PASSWORD is 7.
        /// </summary>
        public enum SEMgrMethodReturnCode : int
        {
            INVALID_CLIENTSESSIONID = 0,
            INTERNAL_ERROR_PROCESSING_REQUEST = 1,
            NO_REFERENCE_TRACKS,
            NO_SELECTIONENGINE_SESSIONS_AVAILABLE_TRY_AGAIN_LATER,
            SEMGR_NOT_YET_INITIALIZED,
            SUCCESS,
            UNDEFINED_ERROR,
            UNKNOWN_USER_OR_PASSWORD
        }

        /// <summary>
        /// Win32 call that returns true when the machine reports a network connection; the first
        /// argument receives connection flags and the second must be 0.
        /// </summary>
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

        /// <summary>
        /// The single proxy that every call goes through; its service name and timeout persist
        /// between calls, so each method sets what it needs before calling.
        /// </summary>
        private SerenadeWebService m_serenadeWeb;
        private string m_appName;
        private string m_hostName; 
		/// <summary>
		/// Credentials reused for automatic re-login; ChangeUserDetails and ChangePassword keep
		/// them in step with the server after a successful change.
		/// </summary>
		private string m_userName, m_passwordDecode;
        /// <summary>
        /// Set true only by a successful Login and false only by a successful Logout; a
        /// "NotLoggedIn" fault from the service does not clear it.
        /// </summary>
        private bool m_isLoggedIn;
        /// <summary>
        /// Invoked with no arguments only when Login receives an "InvalidLogin" fault, including
        /// during an automatic re-login.
        /// </summary>
        public sirenInterfaceEventHandler OnLogonFailure;
        /// <summary>
        /// Receives every user-facing error text with an icon; each call site checks for null
        /// first, so leaving it unset just silences messages.
        /// </summary>
        public messageBoxOKHandler OnMessageBoxOK;
        /// <summary>
        /// Assigned only after a successful Login, so automatic re-login stays disabled until the
        /// first login succeeds, because every re-login check requires it to be non-null.
        /// </summary>
        private String m_version;

        /// <summary>
        /// Stores the name and credentials and creates the proxy for the given host, but does not
        /// contact the service; the caller still has to call Login, which also supplies the version
        /// needed for automatic re-login.
        /// </summary>
        public RenlaVo(string appName, String hostName, String userName, String passwordDecode)
        {
            m_appName = appName;
            m_hostName = hostName; 
			m_userName = userName; 
			m_passwordDecode = passwordDecode;
            m_isLoggedIn = false;
            String cookieHeader = String.Empty;
            m_serenadeWeb = new SerenadeWebService(hostName);
        }

        /// <summary>
        /// Write-only; changes the name that automatic re-login will send, without contacting the
        /// service.
        /// </summary>
        public string UserName
        {
            set{m_userName = value;}
        }

        /// <summary>
        /// Write-only; changes the password that automatic re-login will send, without contacting
        /// the service.
        /// </summary>
        public string PasswordDecode
        {
            set{m_passwordDecode = value;}
        }

        /// <summary>
        /// Reflects the last Login or Logout result in this object, not whether the server session
        /// is still valid.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return m_isLoggedIn; }
        }


        /// <summary>
        /// Returns 0 on success, -3 for a rejected login or version, and -2 for other faults or
        /// errors. Only a network failure is retried: after the first WebException it waits five
        /// seconds and tries once more. Other methods call this for automatic re-login and ignore
        /// its result, so a failed re-login can still show messages and fire OnLogonFailure.
        /// </summary>
        public int Login(string username, string password, string version)
        {
            // Two passes at most; the second pass runs only when the first ends in a WebException,
            // since every other outcome breaks or returns.
            for (int i = 0; i <= 1; i++)
            {
                try
                {
                    // Resets the service name because GetTrackDetails and GetSirenIDs leave the
                    // proxy pointing at a different service.
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    // This call does not set the timeout, so it runs with whatever value the
                    // previous call left on the proxy.
                    m_serenadeWeb.Login(username, password, version);
                    // Credentials and version are stored only after the service accepts them, so a
                    // failed attempt never replaces working stored values.
                    m_userName = username;
                    m_passwordDecode = password;
                    m_version = version;
                    m_isLoggedIn = true;
                    break;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    // Branches on the SOAP fault code name, which the service sets; an unlisted
                    // code falls to the default and returns -2.
                    switch (soapEx.Code.Name)
                    {
                        case "InvalidVersion":
                        case "InvalidLogin":
                            if (OnMessageBoxOK != null)
                            {
                                OnMessageBoxOK("Account doesn't exist or incorrect password.", MessageBoxIcon.Error);
                            }
                            // A version fault shows the same text as a bad password but does not
                            // raise OnLogonFailure.
                            if (soapEx.Code.Name == "InvalidLogin" && OnLogonFailure != null)
                            {
                                OnLogonFailure();
                            }
                            return -3;
                        default:
                            return -2;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    // Example: a first-pass timeout shows a message, sleeps 5000 ms and loops with
                    // i = 1; a second WebException returns -2. The sleep blocks the calling
                    // thread.
                    if (i == 0)
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    else
                    {
                        return -2;
                    }
                }
                catch (Exception e)
                {
                    if (OnMessageBoxOK != null)
                    {
                        OnMessageBoxOK("There was an error when trying to Logon to " + m_appName + ".\r\n\r\n" + e.Message,
                            MessageBoxIcon.Error);
                    }
                    return -2;
                }
            }
            // Reached only through the break after a successful login.
            return 0;
        }
        /// <summary>
        /// Returns 0 when logged out or when not logged in to begin with, and -2 on any failure, in
        /// which case IsLoggedIn stays true.
        /// </summary>
        public int Logout()
        {
            try
            {
                if (m_isLoggedIn)
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    // A short five-second timeout, and it stays on the proxy for the next call
                    // that does not set its own.
                    m_serenadeWeb.Timeout = 5000;
                    m_serenadeWeb.Logout();
                    m_isLoggedIn = false;
                }
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return -2;
            }
            catch
            {
                return -2;
            }
            return 0;
        }

        /// <summary>
        /// Registers a new account and returns 0 on success, -2 on a network failure and -3
        /// otherwise. It neither logs in nor changes the stored credentials.
        /// </summary>
        public int CreateUser(string email, string password, string country, string zipCode, DateTime dateOfBirth, char gender)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 90000;
                m_serenadeWeb.CreateUser(email, password, country, zipCode, dateOfBirth, gender);
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                // Every SOAP fault returns -3; only "LoginAlreadyExists" also shows a message, and
                // other fault codes return silently.
                switch (soapEx.Code.Name)
                {
                    case "LoginAlreadyExists":
                        if (OnMessageBoxOK != null)
                        {
                            OnMessageBoxOK.Invoke("An account with this email address already exists.", MessageBoxIcon.Error);
                        }
                        return -3;
                    default:
                        return -3;
                }
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return -2;
            }
            catch (Exception e)
            {
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK("There was an error when trying to CreateUser.\r\n\r\n" + e.Message,
                        MessageBoxIcon.Error);
                }
                return -3;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success, -2 on a network failure and -3 otherwise. A null string argument
        /// throws at its Length check inside the try, so it reaches the general handler and returns
        /// -3 before any service call.
        /// </summary>
        public int ChangeUserDetails(string email, string password, string country, string zipCode, DateTime dateOfBirth, char gender)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 90000;
                // Empty strings are sent as null, and a date in year 1 (as in default(DateTime))
                // is sent as year 0; for example, a 1985 birth date sends 1985 as a short. The
                // arguments go in a different order from this method's own parameters: email,
                // password, zip code, year, country, gender.
                m_serenadeWeb.ChangeUserDetails(email.Length == 0 ? null : email,
                    password.Length == 0 ? null : password,
                    zipCode.Length == 0 ? null : zipCode,
                    (short)(dateOfBirth.Year == 1 ? 0 : dateOfBirth.Year),
                    country.Length == 0 ? null : country,
                    gender);
                // The stored password and user name change only after the service call returns. An
                // empty email leaves the stored user name as it was, and an empty password leaves
                // the stored password as it was.
                if (password.Length > 0)
                {
                    m_passwordDecode = password;
                }
                if (email.Length > 0)
                {
                    m_userName = email;
                }
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                switch (soapEx.Code.Name)
                {
                    case "LoginAlreadyExists":
                        if (OnMessageBoxOK != null)
                        {
                            OnMessageBoxOK("An account with this email address already exists.",
                                MessageBoxIcon.Error);
                        }
                        return -3;
                    default:
                        return -3;
                }
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return -2;
            }
            catch (Exception e)
            {
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK("There was an error when trying to ChangeUserDetails.\r\n\r\n" + e.Message,
                        MessageBoxIcon.Error);
                }
                return -3;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success, -2 on a network failure and -3 for any other failure.
        /// </summary>
        public int ChangePassword(string email, string oldPassword, string newPassword)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 90000;
                m_serenadeWeb.ChangePassword(email, oldPassword, newPassword);
                // Storing the new password keeps later automatic re-logins working; the stored
                // user name is not changed even if the email differs from it.
                m_passwordDecode = newPassword;
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                switch (soapEx.Code.Name)
                {
                    case "InvalidLogin":
                        if (OnMessageBoxOK != null)
                        {
                            OnMessageBoxOK.Invoke("Account doesn't exist or incorrect password.", MessageBoxIcon.Error);
                        }
                        return -3;
                    default:
                        return -3;
                }
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return -2;
            }
            catch (Exception e)
            {
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK("There was an error when trying to ChangePassword.\r\n\r\n" + e.Message,
                        MessageBoxIcon.Error);
                }
                return -3;
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success, -2 on a network failure and -3 on any other failure. Unlike the
        /// other account calls, every SOAP fault shows a message.
        /// </summary>
        public int EmailPassword(string email)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 90000;
                m_serenadeWeb.EmailPassword(email);
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                switch (soapEx.Code.Name)
                {
                    case "InvalidLogin":
                        if (OnMessageBoxOK != null)
                        {
                            OnMessageBoxOK.Invoke("This is not a registered account, please register.", MessageBoxIcon.Error);
                        }
                        break;
                    default:
                        if (OnMessageBoxOK != null)
                        {
                            // Unknown faults show the raw fault code name to the user.
                            OnMessageBoxOK.Invoke("There was an error when trying to email your password.\r\n\r\n" + soapEx.Code.Name, MessageBoxIcon.Error);
                        }
                        break;
                }
                // Both fault branches end here, so every SOAP fault returns -3.
                return -3;
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return -2;
            }
            catch (Exception e)
            {
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK.Invoke("There was an error when trying to email your password.\r\n\r\n" + e.Message,
                        MessageBoxIcon.Error);
                }
                return -3;
            }
            return 0;
        }

        /// <summary>
        /// Returns the service's version string, or null on any failure. It is not retried, so a
        /// caller that gets null after a "NotLoggedIn" fault has to call again to benefit from the
        /// re-login.
        /// </summary>
        public string GetLatestVersion()
        {
            string latestVersion = null;
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 90000;
                latestVersion = m_serenadeWeb.GetLatestVersion();
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                switch (soapEx.Code.Name)
                {
                    case "NotLoggedIn":
                        if (m_userName != null && m_passwordDecode != null && m_version != null)
                        {
                            // A re-login runs only when all three stored values exist, which
                            // requires an earlier successful Login.
                            Login(m_userName, m_passwordDecode, m_version);
                        }
                        break;
                    default:
                        break;
                }
                // Null is returned even when the re-login just succeeded.
                return null;
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return null;
            }
            catch (Exception e)
            {
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK.Invoke("There was an error when trying to get the latest version of " + m_appName + "."
                        + "\r\n\r\n" + e.Message, MessageBoxIcon.Error);
                }
                return null;
            }
            return latestVersion;
        }

        /// <summary>
        /// Keeps retrying until the call succeeds, so it can block its thread indefinitely and
        /// returns null only if the service itself returns null. Every kind of failure is retried,
        /// and each WebException shows another message.
        /// </summary>
        public IdentifiedTrack[] GetTrackDetails(int[] trackIDs)
        {
            IdentifiedTrack[] tracks = null;
            int sleepTime = 5000;
            // The loop exits only through the break after a successful call.
            while (true)
            {
                try
                {
                    // Uses "IdentificationService" rather than the account service; later calls
                    // reset the name themselves.
                    m_serenadeWeb.SetServiceName("IdentificationService");
                    m_serenadeWeb.Timeout = 90000;
                    tracks = m_serenadeWeb.GetTracks(trackIDs);
                    break;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                }
                catch (Exception) { }
                // The wait doubles after each failure: 5000, 10000, 20000, 40000, 80000, 160000
                // ms, and then 320000 is capped at 180000 for every later retry.
                Thread.Sleep(sleepTime);
                sleepTime *= 2;
                if (sleepTime > 180000)
                {
                    sleepTime = 180000;
                }
            }
            return tracks;
        }

        /// <summary>
        /// Same unbounded retry and back-off as GetTrackDetails, against "IdentificationService",
        /// but for client-side track descriptions instead of IDs.
        /// </summary>
        public ClientIdentifiedTrack[] GetSirenIDs (ClientTrack[] tracks)
        {
            ClientIdentifiedTrack[] retval = null;
            int sleepTime = 5000;
            while (true)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("IdentificationService");
                    m_serenadeWeb.Timeout = 90000;
                    retval = m_serenadeWeb.GetSirenIds3(tracks);
                    break;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                }
                catch (Exception) { }
                Thread.Sleep(sleepTime);
                sleepTime *= 2;
                if (sleepTime > 180000)
                {
                    sleepTime = 180000;
                }
            }
            return retval;
        }

        /// <summary>
        /// Makes at most two attempts and returns the service's playlists, or null when both fail.
        /// Only a "NotLoggedIn" fault earns the second attempt.
        /// </summary>
        public Playlist[] UploadPlaylists(Playlist[] playlists)
        {
            Playlist[] returnedPlaylists = null;
            int i = 0;
            // The counter ends the loop: success and most failures add 2, and only "NotLoggedIn"
            // adds 1, allowing one more pass.
            while (i <= 1)
            {
                try
                {
                    // The timeout is set here because other calls change it on the shared proxy.
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnedPlaylists = m_serenadeWeb.UploadPlaylists(playlists);
                    i += 2;//break out of the loop
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            // Example: a first "NotLoggedIn" makes i = 1 and retries; a second one
                            // makes i = 2 and returns null.
                            i++;
                            break;
                        default:
                            i += 2; 
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i += 2; //break out of the loop
                }
                catch (Exception) { i += 2; } //break out of the loop
            }
            return returnedPlaylists;
        }

        /// <summary>
        /// Sends usage stats with at most one retry after "NotLoggedIn". It does not set a timeout,
        /// and it reports nothing to the caller.
        /// </summary>
        public void UploadStats(AppStats appStats)
        {
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    // With no timeout set here, the value left by the previous call applies. A
                    // WebException falls to the general catch, so no network message is shown.
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.UploadStats(appStats);
                    i += 2;//break out of the loop
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (Exception) { i += 2; } //break out of the loop
            }
        }

        /// <summary>
        /// Returns the service's integer array, or null on failure, with at most one retry after
        /// "NotLoggedIn". Network errors are swallowed by the general catch without a message.
        /// </summary>
        public int[] UploadTrackPlays(Play[] trackPlays)
        {
            int i = 0;
            int[] returnVal = null;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.AddPlays(trackPlays);
                    i += 2; //exit loop
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (Exception) { i += 2; } //break out of the loop
            }
            return returnVal;
        }


        /// <summary>
        /// Same flow as UploadTrackPlays, sending top-play records to a different remote method.
        /// </summary>
        public int[] UploadTopTrackPlays(TopPlay[] topTrackPlays)
        {
            int i = 0;
            int[] returnVal = null;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.AddTopPlays(topTrackPlays);
                    i += 2; //exit loop
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (Exception) { i += 2; } //break out of the loop
            }
            return returnVal;
        }

        /// <summary>
        /// Fire-and-forget report; every failure is swallowed.
        /// </summary>
        public void UploadAppException(AppException appException)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                // A one-second timeout keeps error reporting from stalling the caller, and it
                // stays on the proxy afterwards.
                m_serenadeWeb.Timeout = 1000;
                m_serenadeWeb.UploadAppException(appException);
            }
            catch (Exception){}//Do nothing all we want is to send the exceptions.
        }

        /// <summary>
        /// Fire-and-forget upload with a ten-second timeout; every failure is swallowed.
        /// </summary>
        public void UploadGenrePrint(GenrePrint gp)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 10000;
                m_serenadeWeb.UploadGenrePrint(gp);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the service's own answer, or false on any exception including a five-second
        /// timeout.
        /// </summary>
        public bool pingWebService()
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.Timeout = 5000;
                return (m_serenadeWeb.Ping());
            }
            catch (Exception) { }
            return false;
        }

		/// <summary>
		/// Returns the playlist or null, with at most one retry after "NotLoggedIn"; network and
		/// other errors leave the loop at once.
		/// </summary>
		public Playlist GetPublishedPlaylist(int playlistID)
		{
			Playlist returnVal = null;
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.GetPlaylist2(playlistID);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    // Break has the same effect as adding 2: the loop ends after the network
                    // message is shown.
                    break;
                }
                catch (Exception) { break; }
            }
			return returnVal;
		}

        /// <summary>
        /// Returns true when the call completes and false on any failure. There is no re-login or
        /// retry, and the timeout is left as the previous call set it.
        /// </summary>
        public bool UploadRatings(Track[] tracks, byte[] ratings)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.UploadRatings(tracks, ratings);
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same flow as UploadRatings, telling the service which tracks' ratings to remove.
        /// </summary>
        public bool UploadDeletedRatings(Track[] tracks)
        {
            try
            {
                m_serenadeWeb.SetServiceName("SerenadeWebService");
                m_serenadeWeb.UploadDeletedRatings(tracks);
            }
            catch (WebException wex)
            {
                HandleWebException(wex);
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns recommendations for reference track IDs, or null, with one retry only after
        /// "NotLoggedIn".
        /// </summary>
        public Recommendation[] GetRecommendations(Int32[] trackids)
        {
            Recommendation[] returnVal = null;
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.GetRecommendationsFromRefTracks3(trackids);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i += 2;
                }
                catch (Exception)
                {
                    i += 2;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Fetches promotional tracks with the usual single "NotLoggedIn" retry, then wraps each
        /// one as a Recommendation so callers can treat them like GetRecommendations results.
        /// </summary>
        public Recommendation[] GetFreeSongs(Int32[] trackids)
        {
            IdentifiedTrack[] returnVal = null;
            Recommendation[] recommendVal = null;
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    // This remote method returns identified tracks, not recommendations, hence the
                    // conversion below.
                    returnVal = m_serenadeWeb.GetPromoRecommendations(trackids);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i += 2;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i += 2;
                }
                catch (Exception)
                {
                    i += 2;
                }
            }

            // A null result gives null and an empty array gives an empty array; otherwise the
            // output keeps the input's order and length.
            if (returnVal != null)
            {
                recommendVal = new Recommendation[returnVal.Length];
                for (int j = 0; j < returnVal.Length; j++)
                {
                    Recommendation newrec = new Recommendation();
                    newrec.Track = returnVal[j];
                    newrec.Relevancy = 100;    // Always assume 100% match
                    recommendVal[j] = newrec;
                }
            }

            return recommendVal;
        }


        /// <summary>
        /// Returns adverts or null. Unlike the earlier calls, every failure adds only 1, so any
        /// error gets one more attempt and two network failures show two messages.
        /// </summary>
        public Advertisement[] GetAdvertisements(Int32[] trackids, string zipCode)
        {
            Advertisement[] returnVal = null;
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    //if no trackID was passed in the want a fill in so use NULL
                    if ((trackids.Length == 1) && (trackids[0] == -1))
                        returnVal = m_serenadeWeb.GetAdvertisements2(null);
                    else
                        returnVal = m_serenadeWeb.GetAdvertisements2(trackids);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            // Example: a fault makes i = 1 and the call runs again; a second fault
                            // makes i = 2 and the method returns null.
                            i++;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i++;
                }
                catch (Exception)
                {
                    i++;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Returns the promoted artist or null, with one more attempt after any kind of failure.
        /// </summary>
        public PromoArtist GetPromoArtist(Int32 artistID)
        {
            PromoArtist returnVal = null;
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.GetPromoArtist(artistID);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i++;
                }
                catch (Exception)
                {
                    i++;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Sends the favorite artist and track, with one more attempt after any failure; the caller
        /// is not told whether it succeeded.
        /// </summary>
        public void UpdateFavorites(Int32 artistID, Int32 trackID)
        {
            int i = 0;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    m_serenadeWeb.UpdateFavorites(artistID, trackID);
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i++;
                }
                catch (Exception)
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Returns the signed-in user's details or null, with one more attempt after any failure.
        /// </summary>
        public UserDetails GetUserDetails()
        {
            int i = 0;
            UserDetails returnVal = null;
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = m_serenadeWeb.GetUserDetails();
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i++;
                }
                catch (Exception)
                {
                    i++;
                }
            }
            return returnVal;
        }
        //ping WhatShouldSFDJDo - return SFDJDirectives object 
        public SFDJDirectives WhatShouldSFDJDo(String sfdjVersion, DateTime dateLastMessage)
        {
            int i = 0;
            // Starts as a fresh object, so if both attempts fail the caller gets a
            // default-constructed instance instead of null.
            SFDJDirectives returnVal = new SFDJDirectives();
            while (i <= 1)
            {
                try
                {
                    m_serenadeWeb.SetServiceName("SerenadeWebService");
                    m_serenadeWeb.Timeout = 90000;
                    returnVal = (m_serenadeWeb.WhatShouldSFDJDo(sfdjVersion, dateLastMessage));
                    i += 2;
                }
                catch (System.Web.Services.Protocols.SoapException soapEx)
                {
                    switch (soapEx.Code.Name)
                    {
                        case "NotLoggedIn":
                            if (m_userName != null && m_passwordDecode != null && m_version != null)
                            {
                                Login(m_userName, m_passwordDecode, m_version);
                            }
                            i++;
                            break;
                        default:
                            i++;
                            break;
                    }
                }
                catch (WebException wex)
                {
                    HandleWebException(wex);
                    i++;
                }
                catch (Exception)
                {
                    i++;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Turns a network failure into a message through OnMessageBoxOK. If the machine reports no
        /// connection, it shows the offline text and ignores the exception status.
        /// </summary>
        private void HandleWebException(WebException wex)
        {
            String errMessage;
            // Checked first, so an offline machine gets advice to reconnect instead of a
            // server-specific message.
            if (!IsConnectedToInternet())
            {
                errMessage = "You do not seem to be connected to the Internet.\n" +
                    "\n" +
                    "Please verify that you are connected and try again.";
                if (OnMessageBoxOK != null)
                {
                    OnMessageBoxOK.Invoke(errMessage, MessageBoxIcon.Error);
                }
                return;
            }
            // Three statuses get specific text naming the app; every other status gets the general
            // network message.
            switch (wex.Status)
            {
                case WebExceptionStatus.ProtocolError:
                    errMessage = "The " + m_appName + " recommendations site could not be found. Please try again later.";
                    break;
                case WebExceptionStatus.ConnectFailure:
                    errMessage = "Unable to connect to the " + m_appName + " recommendations site. Please try again later.";
                    break;
                case WebExceptionStatus.Timeout:
                    errMessage = "Time out trying to connect to the " + m_appName + " recommendations site. Please try again later.";
                    break;
                default:
                    errMessage = "General network error.  Please try again later.";
                    break;
            }
            if (OnMessageBoxOK != null)
            {
                OnMessageBoxOK.Invoke(errMessage, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reports only the local machine's connection state through wininet, not whether the
        /// service host can be reached.
        /// </summary>
        public bool IsConnectedToInternet()
        {
            int Desc;
            // The connection flags written to Desc are discarded; only the true or false result is
            // used.
            return InternetGetConnectedState(out Desc, 0);
        }
    }
}
