/*
 * Gives the client a typed SOAP proxy for a remote web service. Each public call packs its
 * arguments into an object array in declared order, passes it by method name to the inherited
 * Invoke or BeginInvoke, and casts the first element of the reply array to the declared return
 * type. The host-name constructor builds the endpoint address, gives the instance its own cookie
 * container and a 30-second timeout, and SetServiceName can later point the same host at another
 * service folder. Every outgoing request passes through the GetWebRequest override, which adds an
 * Accept-Encoding header, turns off keep-alive and wraps the request. Every reply passes through
 * GetWebResponse, which wraps it before the SOAP layer reads it. Each synchronous call blocks its
 * caller and has a Begin/End pair for non-blocking use.
 */
namespace NorvoRa.RenlaVo {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SerenadeWebServiceSoap", Namespace="http://norvora.com/")]
    public class SerenadeWebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Host part of every address this instance builds. It is set once by the host-name
        /// constructor and read again by SetServiceName; the parameterless constructor never
        /// assigns it, so there it stays null.
        /// </summary>
        private string m_hostName;

        /// <summary>
        /// Use this constructor when the host varies, for example per deployment. It is the only
        /// constructor that also sets up cookies and the timeout, so instances made through it
        /// behave differently from those made through the parameterless one.
        /// </summary>
        public SerenadeWebService(string hostName)
        {
            // Null and empty both fall back to localhost. A string of only spaces has a nonzero
            // Length, so it is kept as given and ends up inside the address.
            if( hostName != null && hostName.Length > 0 )
            {
                m_hostName = hostName;
            }
            else
            {
               m_hostName = "localhost";
            }
                       

            // The address is the scheme, then the host exactly as passed, then a fixed service
            // folder and .asmx file. Because the host is pasted in verbatim, a value such as
            // "localhost:8080" carries its port into the address unchanged.
            this.Url = "http://" + m_hostName + "/serenadewebservice/serenadewebservice.asmx";
            // A fresh container per instance keeps cookies the server returns on one call and
            // sends them back on later calls made through this same object. A second proxy
            // instance starts with an empty container and shares nothing with the first.
            this.CookieContainer = new System.Net.CookieContainer();
            // Timeout is in milliseconds, so 30 * 1000 gives 30000 ms. A synchronous call still
            // waiting after that is abandoned with an exception instead of returning.
            this.Timeout = 30 * 1000; // 30 seconds!
        }

        /// <remarks/>
        public void SetServiceName( string serviceName )
        {
            // Re-targets the proxy to another service on the same host, using the name both as the
            // folder and as the .asmx file name. For example, "Music" gives the path
            // Music/Music.asmx under the stored host. The name is inserted without checks or
            // escaping, and the cookie container and timeout are left as they were.
            Url = "http://" + m_hostName + "/" + serviceName + "/" + serviceName + ".asmx";
        }

        /// <remarks/>
        protected override System.Net.WebRequest GetWebRequest(Uri uri) 
        {
            // The base call creates the request with the current Url, timeout and cookie container
            // already applied. The cast to HttpWebRequest holds for the http addresses built by
            // the constructors and SetServiceName. An address with a non-HTTP scheme assigned
            // directly to Url would make this cast throw.
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)base.GetWebRequest(uri);
            // Tells the server the client accepts gzip or deflate encoded replies; reading such a
            // reply is left to the response side in GetWebResponse.
            request.Headers.Add("Accept-Encoding", "gzip, deflate"); // For compression.
            // With keep-alive off, each call closes its connection once the reply is read, so
            // every SOAP call opens a new connection instead of reusing a pooled one.
            request.KeepAlive = false;
            // The SOAP layer writes the message into, and sends, whatever WebRequest this method
            // returns. All settings on the inner request therefore have to be made before it is
            // wrapped here.
            return new HttpWebRequestCompressed(request);
        }
        
        /// <remarks/>
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest request) 
        {
            // The base call runs first and returns the raw reply, which is then wrapped so the
            // SOAP deserializer reads from the wrapper. If the base call throws, for example on an
            // HTTP error status, the exception propagates and nothing is wrapped.
            return new HttpWebResponseDecompressed(base.GetWebResponse(request));
        }
        
        /// <remarks/>
        public SerenadeWebService() {
            // Sets only Url, to a fixed address. No cookie container is created and the timeout
            // stays at the base class default, so cookies from one call are not carried to the
            // next. m_hostName also stays null here.
            this.Url = "http://203.0.113.52/SerenadeWebService/SerenadeWebService.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/Login", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Login(string username, string password, string version) {
            // Invoke finds this method's SOAP attribute through the name "Login" and serializes
            // the three values, in this order, as children of a wrapped request element. The reply
            // body is discarded. A SOAP fault returned by the server surfaces as an exception from
            // this call.
            this.Invoke("Login", new object[] {
                        username,
                        password,
                        version});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogin(string username, string password, string version, System.AsyncCallback callback, object asyncState) {
            // Starts the same Login request without blocking. The callback runs once the reply
            // arrives, and asyncState is handed back on the returned IAsyncResult. The argument
            // order must match Login, since the message metadata comes from that method by name.
            return this.BeginInvoke("Login", new object[] {
                        username,
                        password,
                        version}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndLogin(System.IAsyncResult asyncResult) {
            // Blocks until the call started by BeginLogin finishes, and rethrows any fault or
            // transport error from it. It must receive the IAsyncResult that BeginLogin returned.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/Logout", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Logout() {
            // An empty array, not null, is passed for a call that takes no arguments.
            this.Invoke("Logout", new object[0]);
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginLogout(System.AsyncCallback callback, object asyncState) {
            // No arguments besides the callback and state. Completion and errors are collected by
            // EndLogout.
            return this.BeginInvoke("Logout", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public void EndLogout(System.IAsyncResult asyncResult) {
            // Rethrows any error raised while logging out; there is no reply value.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/CreateUser", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CreateUser(string email, string password, string country, string zipCode, System.DateTime dateOfBirth, char gender) {
            // The six values are sent positionally. dateOfBirth goes as a full DateTime, whereas
            // ChangeUserDetails sends only a year. country comes before zipCode here, the reverse
            // of ChangeUserDetails, so both calls need checking when either signature changes.
            this.Invoke("CreateUser", new object[] {
                        email,
                        password,
                        country,
                        zipCode,
                        dateOfBirth,
                        gender});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCreateUser(string email, string password, string country, string zipCode, System.DateTime dateOfBirth, char gender, System.AsyncCallback callback, object asyncState) {
            // The array order here must stay identical to CreateUser, because both calls are
            // serialized from that method's parameter list.
            return this.BeginInvoke("CreateUser", new object[] {
                        email,
                        password,
                        country,
                        zipCode,
                        dateOfBirth,
                        gender}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndCreateUser(System.IAsyncResult asyncResult) {
            // Rethrows a server-side rejection of the new account, if there is one; otherwise
            // returns with nothing.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/ChangePassword", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangePassword(string email, string oldpassword, string newpassword) {
            // Email, old password and new password are three strings in a row. Swapping any two
            // still compiles but sends the wrong field, so the order here and at call sites must
            // agree.
            this.Invoke("ChangePassword", new object[] {
                        email,
                        oldpassword,
                        newpassword});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChangePassword(string email, string oldpassword, string newpassword, System.AsyncCallback callback, object asyncState) {
            // Same three strings in the same order as ChangePassword.
            return this.BeginInvoke("ChangePassword", new object[] {
                        email,
                        oldpassword,
                        newpassword}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndChangePassword(System.IAsyncResult asyncResult) {
            // Completes the password change started by BeginChangePassword and rethrows its error,
            // if any.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/ChangeUserDetails", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ChangeUserDetails(string email, string password, string zipCode, short yearOfBirth, string country, char gender) {
            // Takes the year alone as a short, and puts zipCode before yearOfBirth with country
            // after it. This differs from CreateUser, where country precedes zipCode. Because
            // these are all strings, a mixed-up order would compile and send wrong fields.
            this.Invoke("ChangeUserDetails", new object[] {
                        email,
                        password,
                        zipCode,
                        yearOfBirth,
                        country,
                        gender});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginChangeUserDetails(string email, string password, string zipCode, short yearOfBirth, string country, char gender, System.AsyncCallback callback, object asyncState) {
            // Mirrors ChangeUserDetails argument for argument; the element order is taken from the
            // synchronous method.
            return this.BeginInvoke("ChangeUserDetails", new object[] {
                        email,
                        password,
                        zipCode,
                        yearOfBirth,
                        country,
                        gender}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndChangeUserDetails(System.IAsyncResult asyncResult) {
            // Completes the details update and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/EmailPassword", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void EmailPassword(string email) {
            // Sends only the address; there is no reply value, so success is only shown by the
            // call returning without an exception.
            this.Invoke("EmailPassword", new object[] {
                        email});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginEmailPassword(string email, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form of EmailPassword with the single address argument.
            return this.BeginInvoke("EmailPassword", new object[] {
                        email}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndEmailPassword(System.IAsyncResult asyncResult) {
            // Completes EmailPassword and rethrows its error, if any.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetLatestVersion", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetLatestVersion() {
            // Invoke returns the deserialized reply parts in an array, and the single return value
            // is element zero.
            object[] results = this.Invoke("GetLatestVersion", new object[0]);
            // If the server sends no value, the element is null and so is the returned string.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetLatestVersion(System.AsyncCallback callback, object asyncState) {
            // Starts GetLatestVersion; the string is only available from EndGetLatestVersion.
            return this.BeginInvoke("GetLatestVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetLatestVersion(System.IAsyncResult asyncResult) {
            // EndInvoke yields the same reply array shape as Invoke, so the version string is
            // again element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetRecommendationsFromRefTracks3", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Recommendation[] GetRecommendationsFromRefTracks3(int[] trackids) {
            // The whole id array becomes one parameter element, holding one child per id in array
            // order.
            object[] results = this.Invoke("GetRecommendationsFromRefTracks3", new object[] {
                        trackids});
            // The serializer builds the element from the declared return type, so it is already a
            // Recommendation array. The cast only unboxes it from object and fails if the declared
            // return type and this cast stop matching.
            return ((Recommendation[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetRecommendationsFromRefTracks3(int[] trackids, System.AsyncCallback callback, object asyncState) {
            // Starts the recommendation lookup; the result is read with
            // EndGetRecommendationsFromRefTracks3.
            return this.BeginInvoke("GetRecommendationsFromRefTracks3", new object[] {
                        trackids}, callback, asyncState);
        }
        
        /// <remarks/>
        public Recommendation[] EndGetRecommendationsFromRefTracks3(System.IAsyncResult asyncResult) {
            // Element zero holds the recommendations, as in the synchronous form.
            object[] results = this.EndInvoke(asyncResult);
            return ((Recommendation[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetAdvertisements", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Advertisement[] GetAdvertisements(int[] trackids, int zipCode) {
            // The zip code is an int here, unlike the string zip codes sent by CreateUser and
            // ChangeUserDetails. A caller holding a string must convert it, and a value such as
            // 01234 is sent as 1234.
            object[] results = this.Invoke("GetAdvertisements", new object[] {
                        trackids,
                        zipCode});
            // Returns the deserialized advertisement array from element zero.
            return ((Advertisement[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAdvertisements(int[] trackids, int zipCode, System.AsyncCallback callback, object asyncState) {
            // Same two values in the same order as GetAdvertisements.
            return this.BeginInvoke("GetAdvertisements", new object[] {
                        trackids,
                        zipCode}, callback, asyncState);
        }
        
        /// <remarks/>
        public Advertisement[] EndGetAdvertisements(System.IAsyncResult asyncResult) {
            // Completes GetAdvertisements and returns element zero of the reply.
            object[] results = this.EndInvoke(asyncResult);
            return ((Advertisement[])(results[0]));
        }

         /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetAdvertisements2", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Advertisement[] GetAdvertisements2(int[] trackids) {
            // Variant that sends only the track ids, with no zip code, under its own SOAP action
            // name.
            object[] results = this.Invoke("GetAdvertisements2", new object[] {
                        trackids});
            // Same Advertisement array return as GetAdvertisements, read from element zero.
            return ((Advertisement[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetAdvertisements2(int[] trackids, System.AsyncCallback callback, object asyncState) {
            // Starts GetAdvertisements2 without blocking.
            return this.BeginInvoke("GetAdvertisements2", new object[] {
                        trackids}, callback, asyncState);
        }
        
        /// <remarks/>
        public Advertisement[] EndGetAdvertisements2(System.IAsyncResult asyncResult) {
            // Completes GetAdvertisements2; the array is element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((Advertisement[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetPromoRecommendations", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public IdentifiedTrack[] GetPromoRecommendations(int[] trackIds) {
            // Sends track ids and gets IdentifiedTrack records back, the same return type
            // GetTracks uses.
            object[] results = this.Invoke("GetPromoRecommendations", new object[] {
                        trackIds});
            // The cast only unboxes the already-deserialized IdentifiedTrack array.
            return ((IdentifiedTrack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPromoRecommendations(int[] trackIds, System.AsyncCallback callback, object asyncState) {
            // Starts the promo lookup; collect the tracks with EndGetPromoRecommendations.
            return this.BeginInvoke("GetPromoRecommendations", new object[] {
                        trackIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public IdentifiedTrack[] EndGetPromoRecommendations(System.IAsyncResult asyncResult) {
            // Element zero holds the promo tracks.
            object[] results = this.EndInvoke(asyncResult);
            return ((IdentifiedTrack[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadPlaylists", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Playlist[] UploadPlaylists(Playlist[] playlists) {
            // The returned playlists are new objects built from the reply XML, not the instances
            // passed in. Any values the server fills in appear only on the returned array.
            object[] results = this.Invoke("UploadPlaylists", new object[] {
                        playlists});
            return ((Playlist[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadPlaylists(Playlist[] playlists, System.AsyncCallback callback, object asyncState) {
            // Non-blocking upload. The passed array is serialized when the request is written, so
            // it should not be changed before the call completes.
            return this.BeginInvoke("UploadPlaylists", new object[] {
                        playlists}, callback, asyncState);
        }
        
        /// <remarks/>
        public Playlist[] EndUploadPlaylists(System.IAsyncResult asyncResult) {
            // Returns the server's playlist array from element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((Playlist[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetPlaylist2", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Playlist GetPlaylist2(int playlistId) {
            // Fetches one playlist by its integer id, sent as a single element.
            object[] results = this.Invoke("GetPlaylist2", new object[] {
                        playlistId});
            // Returns one Playlist, not an array.
            return ((Playlist)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPlaylist2(int playlistId, System.AsyncCallback callback, object asyncState) {
            // Starts the single-playlist fetch.
            return this.BeginInvoke("GetPlaylist2", new object[] {
                        playlistId}, callback, asyncState);
        }
        
        /// <remarks/>
        public Playlist EndGetPlaylist2(System.IAsyncResult asyncResult) {
            // Completes GetPlaylist2; element zero is the playlist.
            object[] results = this.EndInvoke(asyncResult);
            return ((Playlist)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadRatings", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UploadRatings(Track[] tracks, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] ratings) {
            // The attribute on ratings makes the byte array travel as base64 text in the XML.
            // Tracks and ratings are two separate parameters, so any pairing between them is up to
            // the caller and the server.
            object[] results = this.Invoke("UploadRatings", new object[] {
                        tracks,
                        ratings});
            // The bool reply is element zero, unboxed here.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadRatings(Track[] tracks, byte[] ratings, System.AsyncCallback callback, object asyncState) {
            // This overload has no base64 attribute on ratings. The message layout comes from
            // UploadRatings, looked up by the name passed to BeginInvoke.
            return this.BeginInvoke("UploadRatings", new object[] {
                        tracks,
                        ratings}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndUploadRatings(System.IAsyncResult asyncResult) {
            // Completes the ratings upload and unboxes its bool result.
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadDeletedRatings", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadDeletedRatings(Track[] tracks) {
            // Sends only the track array and returns nothing; success is shown by the absence of
            // an exception.
            this.Invoke("UploadDeletedRatings", new object[] {
                        tracks});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadDeletedRatings(Track[] tracks, System.AsyncCallback callback, object asyncState) {
            // Starts the deleted-ratings upload.
            return this.BeginInvoke("UploadDeletedRatings", new object[] {
                        tracks}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUploadDeletedRatings(System.IAsyncResult asyncResult) {
            // Completes it and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetDebugPage", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetDebugPage() {
            // Takes no arguments and returns one string from element zero.
            object[] results = this.Invoke("GetDebugPage", new object[0]);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetDebugPage(System.AsyncCallback callback, object asyncState) {
            // Starts GetDebugPage without blocking.
            return this.BeginInvoke("GetDebugPage", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public string EndGetDebugPage(System.IAsyncResult asyncResult) {
            // Completes GetDebugPage; the string is element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UpdateTrackData", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool UpdateTrackData() {
            // Takes no arguments; the server's bool reply is unboxed from element zero.
            object[] results = this.Invoke("UpdateTrackData", new object[0]);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateTrackData(System.AsyncCallback callback, object asyncState) {
            // Starts UpdateTrackData without blocking.
            return this.BeginInvoke("UpdateTrackData", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndUpdateTrackData(System.IAsyncResult asyncResult) {
            // Completes UpdateTrackData and unboxes its bool.
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/Ping", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool Ping() {
            // A false here comes from the server's reply. An unreachable host or a timeout throws
            // an exception instead of returning false, so callers that probe with this must catch.
            object[] results = this.Invoke("Ping", new object[0]);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPing(System.AsyncCallback callback, object asyncState) {
            // Starts Ping; a failure surfaces only when EndPing is called.
            return this.BeginInvoke("Ping", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndPing(System.IAsyncResult asyncResult) {
            // Rethrows connection or fault errors from the ping; otherwise returns the server's
            // bool.
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetSirenIds3", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ClientIdentifiedTrack[] GetSirenIds3(ClientTrack[] tracks) {
            // Sends ClientTrack records and gets ClientIdentifiedTrack records back, both as whole
            // arrays in one message.
            object[] results = this.Invoke("GetSirenIds3", new object[] {
                        tracks});
            return ((ClientIdentifiedTrack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetSirenIds3(ClientTrack[] tracks, System.AsyncCallback callback, object asyncState) {
            // Starts GetSirenIds3 with the same single array argument.
            return this.BeginInvoke("GetSirenIds3", new object[] {
                        tracks}, callback, asyncState);
        }
        
        /// <remarks/>
        public ClientIdentifiedTrack[] EndGetSirenIds3(System.IAsyncResult asyncResult) {
            // Completes GetSirenIds3; element zero is the result array.
            object[] results = this.EndInvoke(asyncResult);
            return ((ClientIdentifiedTrack[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetTracks", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public IdentifiedTrack[] GetTracks(int[] trackIds) {
            // Sends ids as an int array and returns IdentifiedTrack records from element zero.
            object[] results = this.Invoke("GetTracks", new object[] {
                        trackIds});
            return ((IdentifiedTrack[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetTracks(int[] trackIds, System.AsyncCallback callback, object asyncState) {
            // Starts GetTracks without blocking.
            return this.BeginInvoke("GetTracks", new object[] {
                        trackIds}, callback, asyncState);
        }
        
        /// <remarks/>
        public IdentifiedTrack[] EndGetTracks(System.IAsyncResult asyncResult) {
            // Completes GetTracks and returns element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((IdentifiedTrack[])(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadStats", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadStats(AppStats appStats) {
            // One AppStats object is serialized as the only parameter; there is no reply value.
            this.Invoke("UploadStats", new object[] {
                        appStats});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadStats(AppStats appStats, System.AsyncCallback callback, object asyncState) {
            // Starts UploadStats without blocking.
            return this.BeginInvoke("UploadStats", new object[] {
                        appStats}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUploadStats(System.IAsyncResult asyncResult) {
            // Completes UploadStats and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadAppException", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadAppException(AppException appException) {
            // Sends one AppException object; a failure here throws like any other call, so callers
            // reporting an earlier error should expect a second exception.
            this.Invoke("UploadAppException", new object[] {
                        appException});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadAppException(AppException appException, System.AsyncCallback callback, object asyncState) {
            // Starts UploadAppException without blocking.
            return this.BeginInvoke("UploadAppException", new object[] {
                        appException}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUploadAppException(System.IAsyncResult asyncResult) {
            // Completes UploadAppException and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UploadGenrePrint", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UploadGenrePrint(GenrePrint gp) {
            // Sends one GenrePrint object as the only parameter, with no reply.
            this.Invoke("UploadGenrePrint", new object[] {
                        gp});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUploadGenrePrint(GenrePrint gp, System.AsyncCallback callback, object asyncState) {
            // Starts UploadGenrePrint without blocking.
            return this.BeginInvoke("UploadGenrePrint", new object[] {
                        gp}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUploadGenrePrint(System.IAsyncResult asyncResult) {
            // Completes UploadGenrePrint and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetPromoArtist", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public PromoArtist GetPromoArtist(int artistId) {
            // Looks up a single PromoArtist by integer artist id.
            object[] results = this.Invoke("GetPromoArtist", new object[] {
                        artistId});
            return ((PromoArtist)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetPromoArtist(int artistId, System.AsyncCallback callback, object asyncState) {
            // Starts GetPromoArtist without blocking.
            return this.BeginInvoke("GetPromoArtist", new object[] {
                        artistId}, callback, asyncState);
        }
        
        /// <remarks/>
        public PromoArtist EndGetPromoArtist(System.IAsyncResult asyncResult) {
            // Completes GetPromoArtist; element zero is the artist object.
            object[] results = this.EndInvoke(asyncResult);
            return ((PromoArtist)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/AddPlays", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int[] AddPlays(Play[] plays) {
            // Sends the whole Play array at once and returns an int array from the reply. The
            // meaning and length of those ints are set by the server, not by this code.
            object[] results = this.Invoke("AddPlays", new object[] {
                        plays});
            return ((int[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAddPlays(Play[] plays, System.AsyncCallback callback, object asyncState) {
            // Starts AddPlays without blocking.
            return this.BeginInvoke("AddPlays", new object[] {
                        plays}, callback, asyncState);
        }
        
        /// <remarks/>
        public int[] EndAddPlays(System.IAsyncResult asyncResult) {
            // Completes AddPlays; element zero is the int array.
            object[] results = this.EndInvoke(asyncResult);
            return ((int[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/AddTopPlays", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int[] AddTopPlays(TopPlay[] topPlays) {
            // Same shape as AddPlays, but it carries TopPlay records under its own SOAP action.
            object[] results = this.Invoke("AddTopPlays", new object[] {
                        topPlays});
            return ((int[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAddTopPlays(TopPlay[] topPlays, System.AsyncCallback callback, object asyncState) {
            // Starts AddTopPlays without blocking.
            return this.BeginInvoke("AddTopPlays", new object[] {
                        topPlays}, callback, asyncState);
        }
        
        /// <remarks/>
        public int[] EndAddTopPlays(System.IAsyncResult asyncResult) {
            // Completes AddTopPlays and returns element zero.
            object[] results = this.EndInvoke(asyncResult);
            return ((int[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/UpdateFavorites", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateFavorites(int artistID, int trackID) {
            // The artist id comes before the track id. Both are int, so swapping them at a call
            // site compiles and sends the ids into the wrong fields.
            this.Invoke("UpdateFavorites", new object[] {
                        artistID,
                        trackID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateFavorites(int artistID, int trackID, System.AsyncCallback callback, object asyncState) {
            // Keep the same artist-then-track order as UpdateFavorites.
            return this.BeginInvoke("UpdateFavorites", new object[] {
                        artistID,
                        trackID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndUpdateFavorites(System.IAsyncResult asyncResult) {
            // Completes UpdateFavorites and rethrows any error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/GetUserDetails", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public UserDetails GetUserDetails() {
            // No arguments identify the user, so apart from server-side state, the only per-user
            // context this instance sends is whatever cookies its container holds.
            object[] results = this.Invoke("GetUserDetails", new object[0]);
            return ((UserDetails)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetUserDetails(System.AsyncCallback callback, object asyncState) {
            // Starts GetUserDetails without blocking.
            return this.BeginInvoke("GetUserDetails", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public UserDetails EndGetUserDetails(System.IAsyncResult asyncResult) {
            // Completes GetUserDetails; element zero is the details object.
            object[] results = this.EndInvoke(asyncResult);
            return ((UserDetails)(results[0]));
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://norvora.com/WhatShouldSFDJDo", RequestNamespace="http://norvora.com/", ResponseNamespace="http://norvora.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SFDJDirectives WhatShouldSFDJDo(string strVersion, DateTime dateLastMessage) {
            // The version string and a DateTime are sent in this order, and a SFDJDirectives
            // object comes back from element zero.
            object[] results = this.Invoke("WhatShouldSFDJDo", new object[] {
                        strVersion,
                        dateLastMessage});
            return ((SFDJDirectives)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginWhatShouldSFDJDo(string strVersion, System.DateTime dateLastMessage, System.AsyncCallback callback, object asyncState) {
            // Starts WhatShouldSFDJDo with the same two arguments in the same order.
            return this.BeginInvoke("WhatShouldSFDJDo", new object[] {
                        strVersion,
                        dateLastMessage}, callback, asyncState);
        }
        
        /// <remarks/>
        public SFDJDirectives EndWhatShouldSFDJDo(System.IAsyncResult asyncResult) {
            // Completes WhatShouldSFDJDo; it must receive the IAsyncResult from
            // BeginWhatShouldSFDJDo.
            object[] results = this.EndInvoke(asyncResult);
            return ((SFDJDirectives)(results[0]));
        }
    }
}
