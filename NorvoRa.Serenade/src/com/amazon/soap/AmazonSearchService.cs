/*
 * Acts as a client proxy for a SOAP web service at one fixed default endpoint. Each public
 * operation wraps its single request object in an object array and hands it to the inherited
 * SoapHttpClientProtocol machinery. That machinery serializes the call as an RPC-encoded SOAP
 * message, posts it over HTTP to Url, and deserializes the reply into an object array whose first
 * slot is cast to the operation's declared return type. Every operation comes in three forms: a
 * blocking call built on Invoke, and a Begin/End pair built on BeginInvoke and EndInvoke for the
 * asynchronous pattern. The methods share no state of their own; they rely only on what the base
 * class holds, chiefly Url, which the constructor sets.
 */
namespace NorvoRa.Serenade.com.amazon.soap {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;

    
    // The first two attributes make the debugger step over this proxy's members and make design
    // tools open it as code rather than a designer surface. The SoapInclude list registers extra
    // types with the SOAP-encoded serializer, which must be told about types that can appear
    // polymorphically or only indirectly in messages, so they are recognized when read or written.
    // The binding attribute names the WSDL binding and namespace that the SOAP methods below
    // belong to.
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(OrderItem))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ItemQuantity))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Track))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(CustomerReview))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ThirdPartyProductDetails))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(BrowseNode))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Variation))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ProductLine))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Details))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SellerSearchDetails))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(AddItem))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Item))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(FeaturedProduct))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Package))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(ShortSummary))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(SellerProfileDetails))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(Feedback))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(MarketplaceSearchDetails))]
    [System.Xml.Serialization.SoapIncludeAttribute(typeof(KeyPhrase))]
    [System.Web.Services.WebServiceBindingAttribute(Name="AmazonSearchBinding", Namespace="http://soap.amazon.com")]
    public class AmazonSearchService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        // Creating an instance does no network work and only fixes the endpoint. Every call reads
        // Url when it is made, so assigning a different Url after construction and before a call
        // sends that call elsewhere.
        public AmazonSearchService() {
            // Default endpoint for every operation on this instance until Url is reassigned.
            this.Url = "http://soap.amazon.com/onca/soap3";
        }

        // The first argument is the SOAPAction header value, and the request and response wrappers
        // are qualified with the same namespace; the server receives exactly these values, so
        // editing any of them changes what it sees. The return attribute names the response part
        // that holds the ProductInfo, and the parameter attribute gives the request part its wire
        // name, KeywordSearchRequest, rather than the C# parameter name.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo KeywordSearchRequest([System.Xml.Serialization.SoapElementAttribute("KeywordSearchRequest")] KeywordRequest KeywordSearchRequest1) {
            // Invoke looks up this method's SOAP metadata by the string name, so the string must
            // equal the C# method name. It serializes the array's single element as the request
            // part and blocks until the HTTP response arrives. A server fault surfaces as a
            // SoapException and a transport failure as a WebException.
            object[] results = this.Invoke("KeywordSearchRequest", new object[] {
                        KeywordSearchRequest1});
            // results holds the deserialized return value first, followed by any out or ref
            // values; this operation has none, so only index 0 is read. A null result casts to
            // null, and a value of another type would raise InvalidCastException.
            return ((ProductInfo)(results[0]));
        }
        
        // Starts the same request without blocking. The callback, if given, runs when the response
        // is ready, and asyncState rides along unchanged on the returned IAsyncResult for the
        // caller's own use.
        public System.IAsyncResult BeginKeywordSearchRequest(KeywordRequest KeywordSearchRequest1, System.AsyncCallback callback, object asyncState) {
            // The method name string does the same metadata lookup as in the blocking call, so
            // both strings must stay in step with the KeywordSearchRequest method.
            return this.BeginInvoke("KeywordSearchRequest", new object[] {
                        KeywordSearchRequest1}, callback, asyncState);
        }
        
        // Takes the IAsyncResult that BeginKeywordSearchRequest returned; calling it before the
        // request completes blocks until the reply arrives.
        public ProductInfo EndKeywordSearchRequest(System.IAsyncResult asyncResult) {
            // Faults and transport errors from the background request are thrown here by
            // EndInvoke, not by the Begin call.
            object[] results = this.EndInvoke(asyncResult);
            // The unpacking matches the blocking form, so both paths give callers the same
            // ProductInfo shape.
            return ((ProductInfo)(results[0]));
        }
        
        // Shares its SOAPAction and namespaces with the other operations. The request wrapper
        // element takes its name from the method by default, and that element,
        // TextStreamSearchRequest, is what distinguishes this call on the wire.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo TextStreamSearchRequest([System.Xml.Serialization.SoapElementAttribute("TextStreamSearchRequest")] TextStreamRequest TextStreamSearchRequest1) {
            // The TextStreamRequest goes out as the caller built it; nothing in this class checks
            // or fills in its fields before sending.
            object[] results = this.Invoke("TextStreamSearchRequest", new object[] {
                        TextStreamSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginTextStreamSearchRequest(TextStreamRequest TextStreamSearchRequest1, System.AsyncCallback callback, object asyncState) {
            // Returns as soon as the request is started; inside the callback, the IAsyncResult's
            // AsyncState property gives back the object passed here.
            return this.BeginInvoke("TextStreamSearchRequest", new object[] {
                        TextStreamSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndTextStreamSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a PowerRequest and, like most searches here, answers with ProductInfo, so code
        // that consumes keyword results can consume these too.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo PowerSearchRequest([System.Xml.Serialization.SoapElementAttribute("PowerSearchRequest")] PowerRequest PowerSearchRequest1) {
            // The one-element array must match the single parameter declared above; the base class
            // serializes array entries positionally against the method's parameters.
            object[] results = this.Invoke("PowerSearchRequest", new object[] {
                        PowerSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginPowerSearchRequest(PowerRequest PowerSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PowerSearchRequest", new object[] {
                        PowerSearchRequest1}, callback, asyncState);
        }
        
        // As with every End method in this class, the result is only available after the matching
        // Begin call has been made.
        public ProductInfo EndPowerSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // The request part is sent under the name BrowseNodeSearchRequest and carries a
        // BrowseNodeRequest; the reply is read as ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo BrowseNodeSearchRequest([System.Xml.Serialization.SoapElementAttribute("BrowseNodeSearchRequest")] BrowseNodeRequest BrowseNodeSearchRequest1) {
            // Renaming this C# method without changing this string breaks the metadata lookup at
            // run time; the compiler cannot catch the mismatch.
            object[] results = this.Invoke("BrowseNodeSearchRequest", new object[] {
                        BrowseNodeSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginBrowseNodeSearchRequest(BrowseNodeRequest BrowseNodeSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BrowseNodeSearchRequest", new object[] {
                        BrowseNodeSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndBrowseNodeSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes an AsinRequest and returns ProductInfo through the same RPC-encoded path as the
        // searches above.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo AsinSearchRequest([System.Xml.Serialization.SoapElementAttribute("AsinSearchRequest")] AsinRequest AsinSearchRequest1) {
            // Blocks the calling thread for the full round trip, so on a UI thread the Begin/End
            // pair below keeps the interface responsive.
            object[] results = this.Invoke("AsinSearchRequest", new object[] {
                        AsinSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginAsinSearchRequest(AsinRequest AsinSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AsinSearchRequest", new object[] {
                        AsinSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndAsinSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Unlike the other searches, the result is an array of ProductLine rather than a single
        // ProductInfo. ProductLine appears in the include list at the top of the class, which lets
        // the serializer recognize the array's elements.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductLine[] BlendedSearchRequest([System.Xml.Serialization.SoapElementAttribute("BlendedSearchRequest")] BlendedRequest BlendedSearchRequest1) {
            object[] results = this.Invoke("BlendedSearchRequest", new object[] {
                        BlendedSearchRequest1});
            // The cast succeeds only if the deserializer produced a ProductLine array. A null
            // result casts to null, so a caller iterating the return value needs a null check
            // first.
            return ((ProductLine[])(results[0]));
        }
        
        public System.IAsyncResult BeginBlendedSearchRequest(BlendedRequest BlendedSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("BlendedSearchRequest", new object[] {
                        BlendedSearchRequest1}, callback, asyncState);
        }
        
        // Unpacks the asynchronous reply with the same array cast as the blocking form.
        public ProductLine[] EndBlendedSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductLine[])(results[0]));
        }
        
        // Takes a UpcRequest, sent under the part name UpcSearchRequest, and returns ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo UpcSearchRequest([System.Xml.Serialization.SoapElementAttribute("UpcSearchRequest")] UpcRequest UpcSearchRequest1) {
            // Besides the request object, the message carries only what the base class adds, such
            // as the SOAPAction header and the envelope.
            object[] results = this.Invoke("UpcSearchRequest", new object[] {
                        UpcSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginUpcSearchRequest(UpcRequest UpcSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpcSearchRequest", new object[] {
                        UpcSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndUpcSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a SkuRequest under the part name SkuSearchRequest and returns ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo SkuSearchRequest([System.Xml.Serialization.SoapElementAttribute("SkuSearchRequest")] SkuRequest SkuSearchRequest1) {
            object[] results = this.Invoke("SkuSearchRequest", new object[] {
                        SkuSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        // The asyncState argument is not sent to the server; it stays on the client and is only
        // handed back through the IAsyncResult.
        public System.IAsyncResult BeginSkuSearchRequest(SkuRequest SkuSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SkuSearchRequest", new object[] {
                        SkuSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndSkuSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes an AuthorRequest and returns ProductInfo; the RPC wrapper element is
        // AuthorSearchRequest.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo AuthorSearchRequest([System.Xml.Serialization.SoapElementAttribute("AuthorSearchRequest")] AuthorRequest AuthorSearchRequest1) {
            object[] results = this.Invoke("AuthorSearchRequest", new object[] {
                        AuthorSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginAuthorSearchRequest(AuthorRequest AuthorSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AuthorSearchRequest", new object[] {
                        AuthorSearchRequest1}, callback, asyncState);
        }
        
        // Calling End twice with the same IAsyncResult is not part of this pattern; each Begin
        // call pairs with exactly one End call.
        public ProductInfo EndAuthorSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes an ArtistRequest under the part name ArtistSearchRequest and returns ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo ArtistSearchRequest([System.Xml.Serialization.SoapElementAttribute("ArtistSearchRequest")] ArtistRequest ArtistSearchRequest1) {
            object[] results = this.Invoke("ArtistSearchRequest", new object[] {
                        ArtistSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginArtistSearchRequest(ArtistRequest ArtistSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ArtistSearchRequest", new object[] {
                        ArtistSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndArtistSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes an ActorRequest and returns ProductInfo, through the same blocking, Begin and End
        // trio as the other searches.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo ActorSearchRequest([System.Xml.Serialization.SoapElementAttribute("ActorSearchRequest")] ActorRequest ActorSearchRequest1) {
            object[] results = this.Invoke("ActorSearchRequest", new object[] {
                        ActorSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginActorSearchRequest(ActorRequest ActorSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActorSearchRequest", new object[] {
                        ActorSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndActorSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a ManufacturerRequest under the part name ManufacturerSearchRequest and returns
        // ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo ManufacturerSearchRequest([System.Xml.Serialization.SoapElementAttribute("ManufacturerSearchRequest")] ManufacturerRequest ManufacturerSearchRequest1) {
            object[] results = this.Invoke("ManufacturerSearchRequest", new object[] {
                        ManufacturerSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginManufacturerSearchRequest(ManufacturerRequest ManufacturerSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ManufacturerSearchRequest", new object[] {
                        ManufacturerSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndManufacturerSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a DirectorRequest and returns ProductInfo; the parameter attribute fixes its wire
        // name as DirectorSearchRequest.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo DirectorSearchRequest([System.Xml.Serialization.SoapElementAttribute("DirectorSearchRequest")] DirectorRequest DirectorSearchRequest1) {
            object[] results = this.Invoke("DirectorSearchRequest", new object[] {
                        DirectorSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginDirectorSearchRequest(DirectorRequest DirectorSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DirectorSearchRequest", new object[] {
                        DirectorSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndDirectorSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a ListManiaRequest under the part name ListManiaSearchRequest and returns
        // ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo ListManiaSearchRequest([System.Xml.Serialization.SoapElementAttribute("ListManiaSearchRequest")] ListManiaRequest ListManiaSearchRequest1) {
            object[] results = this.Invoke("ListManiaSearchRequest", new object[] {
                        ListManiaSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginListManiaSearchRequest(ListManiaRequest ListManiaSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListManiaSearchRequest", new object[] {
                        ListManiaSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndListManiaSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Takes a WishlistRequest and returns ProductInfo, which makes it the last search in the
        // class with that result type before the differently shaped replies below.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo WishlistSearchRequest([System.Xml.Serialization.SoapElementAttribute("WishlistSearchRequest")] WishlistRequest WishlistSearchRequest1) {
            object[] results = this.Invoke("WishlistSearchRequest", new object[] {
                        WishlistSearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginWishlistSearchRequest(WishlistRequest WishlistSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("WishlistSearchRequest", new object[] {
                        WishlistSearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndWishlistSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // Returns ListingProductDetails instead of ProductInfo, so a caller switching from one of
        // the product searches must read a different result shape.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ListingProductDetails ExchangeSearchRequest([System.Xml.Serialization.SoapElementAttribute("ExchangeSearchRequest")] ExchangeRequest ExchangeSearchRequest1) {
            object[] results = this.Invoke("ExchangeSearchRequest", new object[] {
                        ExchangeSearchRequest1});
            // This cast must name ListingProductDetails; reusing the ProductInfo cast from the
            // neighbouring methods would throw InvalidCastException on every reply.
            return ((ListingProductDetails)(results[0]));
        }
        
        public System.IAsyncResult BeginExchangeSearchRequest(ExchangeRequest ExchangeSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ExchangeSearchRequest", new object[] {
                        ExchangeSearchRequest1}, callback, asyncState);
        }
        
        // The asynchronous path produces the same ListingProductDetails type as the blocking call.
        public ListingProductDetails EndExchangeSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ListingProductDetails)(results[0]));
        }
        
        // Takes a MarketplaceRequest and returns a MarketplaceSearch object rather than
        // ProductInfo.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public MarketplaceSearch MarketplaceSearchRequest([System.Xml.Serialization.SoapElementAttribute("MarketplaceSearchRequest")] MarketplaceRequest MarketplaceSearchRequest1) {
            object[] results = this.Invoke("MarketplaceSearchRequest", new object[] {
                        MarketplaceSearchRequest1});
            return ((MarketplaceSearch)(results[0]));
        }
        
        public System.IAsyncResult BeginMarketplaceSearchRequest(MarketplaceRequest MarketplaceSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MarketplaceSearchRequest", new object[] {
                        MarketplaceSearchRequest1}, callback, asyncState);
        }
        
        // The End method's declared type must match the blocking method's, MarketplaceSearch, or
        // the cast on the EndInvoke result fails.
        public MarketplaceSearch EndMarketplaceSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((MarketplaceSearch)(results[0]));
        }
        
        // Takes a SellerProfileRequest and returns a SellerProfile object.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public SellerProfile SellerProfileSearchRequest([System.Xml.Serialization.SoapElementAttribute("SellerProfileSearchRequest")] SellerProfileRequest SellerProfileSearchRequest1) {
            object[] results = this.Invoke("SellerProfileSearchRequest", new object[] {
                        SellerProfileSearchRequest1});
            return ((SellerProfile)(results[0]));
        }
        
        public System.IAsyncResult BeginSellerProfileSearchRequest(SellerProfileRequest SellerProfileSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SellerProfileSearchRequest", new object[] {
                        SellerProfileSearchRequest1}, callback, asyncState);
        }
        
        // Unpacks the reply to BeginSellerProfileSearchRequest as SellerProfile.
        public SellerProfile EndSellerProfileSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SellerProfile)(results[0]));
        }
        
        // Takes a SellerRequest and returns a SellerSearch object, a different type from the
        // SellerProfile returned just above.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public SellerSearch SellerSearchRequest([System.Xml.Serialization.SoapElementAttribute("SellerSearchRequest")] SellerRequest SellerSearchRequest1) {
            object[] results = this.Invoke("SellerSearchRequest", new object[] {
                        SellerSearchRequest1});
            return ((SellerSearch)(results[0]));
        }
        
        public System.IAsyncResult BeginSellerSearchRequest(SellerRequest SellerSearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SellerSearchRequest", new object[] {
                        SellerSearchRequest1}, callback, asyncState);
        }
        
        public SellerSearch EndSellerSearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SellerSearch)(results[0]));
        }
        
        // Takes a SimilarityRequest and returns ProductInfo, so its result can be handled like the
        // keyword and power searches.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public ProductInfo SimilaritySearchRequest([System.Xml.Serialization.SoapElementAttribute("SimilaritySearchRequest")] SimilarityRequest SimilaritySearchRequest1) {
            object[] results = this.Invoke("SimilaritySearchRequest", new object[] {
                        SimilaritySearchRequest1});
            return ((ProductInfo)(results[0]));
        }
        
        public System.IAsyncResult BeginSimilaritySearchRequest(SimilarityRequest SimilaritySearchRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SimilaritySearchRequest", new object[] {
                        SimilaritySearchRequest1}, callback, asyncState);
        }
        
        public ProductInfo EndSimilaritySearchRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ProductInfo)(results[0]));
        }
        
        // From here on, the response part is named ShoppingCart instead of return, so the reader
        // looks for an element with that name. The attribute must match what the server sends, or
        // the result comes back null or deserialization fails.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("ShoppingCart")]
        public ShoppingCart GetShoppingCartRequest([System.Xml.Serialization.SoapElementAttribute("GetShoppingCartRequest")] GetShoppingCartRequest GetShoppingCartRequest1) {
            // The request object travels under the part name GetShoppingCartRequest, the same name
            // as its type.
            object[] results = this.Invoke("GetShoppingCartRequest", new object[] {
                        GetShoppingCartRequest1});
            return ((ShoppingCart)(results[0]));
        }
        
        public System.IAsyncResult BeginGetShoppingCartRequest(GetShoppingCartRequest GetShoppingCartRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetShoppingCartRequest", new object[] {
                        GetShoppingCartRequest1}, callback, asyncState);
        }
        
        // Casts the reply to ShoppingCart, the type every cart operation in this class returns.
        public ShoppingCart EndGetShoppingCartRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ShoppingCart)(results[0]));
        }
        
        // Sends a ClearShoppingCartRequest and reads back a ShoppingCart from the part named
        // ShoppingCart.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("ShoppingCart")]
        public ShoppingCart ClearShoppingCartRequest([System.Xml.Serialization.SoapElementAttribute("ClearShoppingCartRequest")] ClearShoppingCartRequest ClearShoppingCartRequest1) {
            object[] results = this.Invoke("ClearShoppingCartRequest", new object[] {
                        ClearShoppingCartRequest1});
            // The returned cart is whatever the server put in the response; this method does not
            // empty or change any local object.
            return ((ShoppingCart)(results[0]));
        }
        
        public System.IAsyncResult BeginClearShoppingCartRequest(ClearShoppingCartRequest ClearShoppingCartRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ClearShoppingCartRequest", new object[] {
                        ClearShoppingCartRequest1}, callback, asyncState);
        }
        
        public ShoppingCart EndClearShoppingCartRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ShoppingCart)(results[0]));
        }
        
        // Sends an AddShoppingCartItemsRequest and returns the ShoppingCart from the response.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("ShoppingCart")]
        public ShoppingCart AddShoppingCartItemsRequest([System.Xml.Serialization.SoapElementAttribute("AddShoppingCartItemsRequest")] AddShoppingCartItemsRequest AddShoppingCartItemsRequest1) {
            object[] results = this.Invoke("AddShoppingCartItemsRequest", new object[] {
                        AddShoppingCartItemsRequest1});
            return ((ShoppingCart)(results[0]));
        }
        
        // The Begin form lets a cart update run without blocking; its outcome, including faults,
        // is only known after EndAddShoppingCartItemsRequest.
        public System.IAsyncResult BeginAddShoppingCartItemsRequest(AddShoppingCartItemsRequest AddShoppingCartItemsRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AddShoppingCartItemsRequest", new object[] {
                        AddShoppingCartItemsRequest1}, callback, asyncState);
        }
        
        public ShoppingCart EndAddShoppingCartItemsRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ShoppingCart)(results[0]));
        }
        
        // Sends a RemoveShoppingCartItemsRequest and returns the ShoppingCart from the response.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("ShoppingCart")]
        public ShoppingCart RemoveShoppingCartItemsRequest([System.Xml.Serialization.SoapElementAttribute("RemoveShoppingCartItemsRequest")] RemoveShoppingCartItemsRequest RemoveShoppingCartItemsRequest1) {
            object[] results = this.Invoke("RemoveShoppingCartItemsRequest", new object[] {
                        RemoveShoppingCartItemsRequest1});
            return ((ShoppingCart)(results[0]));
        }
        
        public System.IAsyncResult BeginRemoveShoppingCartItemsRequest(RemoveShoppingCartItemsRequest RemoveShoppingCartItemsRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RemoveShoppingCartItemsRequest", new object[] {
                        RemoveShoppingCartItemsRequest1}, callback, asyncState);
        }
        
        public ShoppingCart EndRemoveShoppingCartItemsRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ShoppingCart)(results[0]));
        }
        
        // Sends a ModifyShoppingCartItemsRequest and returns the ShoppingCart from the response,
        // like the other cart operations.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("ShoppingCart")]
        public ShoppingCart ModifyShoppingCartItemsRequest([System.Xml.Serialization.SoapElementAttribute("ModifyShoppingCartItemsRequest")] ModifyShoppingCartItemsRequest ModifyShoppingCartItemsRequest1) {
            object[] results = this.Invoke("ModifyShoppingCartItemsRequest", new object[] {
                        ModifyShoppingCartItemsRequest1});
            return ((ShoppingCart)(results[0]));
        }
        
        public System.IAsyncResult BeginModifyShoppingCartItemsRequest(ModifyShoppingCartItemsRequest ModifyShoppingCartItemsRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ModifyShoppingCartItemsRequest", new object[] {
                        ModifyShoppingCartItemsRequest1}, callback, asyncState);
        }
        
        public ShoppingCart EndModifyShoppingCartItemsRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ShoppingCart)(results[0]));
        }
        
        // Returns a GetTransactionDetailsResponse read from a response part of the same name, the
        // only operation whose return part is named neither return nor ShoppingCart.
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://soap.amazon.com", RequestNamespace="http://soap.amazon.com", ResponseNamespace="http://soap.amazon.com")]
        [return: System.Xml.Serialization.SoapElementAttribute("GetTransactionDetailsResponse")]
        public GetTransactionDetailsResponse GetTransactionDetailsRequest([System.Xml.Serialization.SoapElementAttribute("GetTransactionDetailsRequest")] GetTransactionDetailsRequest GetTransactionDetailsRequest1) {
            // Like every operation here, it passes exactly one argument, so the results array's
            // first slot is the only one in use.
            object[] results = this.Invoke("GetTransactionDetailsRequest", new object[] {
                        GetTransactionDetailsRequest1});
            return ((GetTransactionDetailsResponse)(results[0]));
        }
        
        public System.IAsyncResult BeginGetTransactionDetailsRequest(GetTransactionDetailsRequest GetTransactionDetailsRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetTransactionDetailsRequest", new object[] {
                        GetTransactionDetailsRequest1}, callback, asyncState);
        }
        
        // Completes the asynchronous transaction-details call; an exception from the request
        // appears here, not at BeginGetTransactionDetailsRequest.
        public GetTransactionDetailsResponse EndGetTransactionDetailsRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            // Casts to GetTransactionDetailsResponse, matching the type declared on the blocking
            // form.
            return ((GetTransactionDetailsResponse)(results[0]));
        }
    }
}
