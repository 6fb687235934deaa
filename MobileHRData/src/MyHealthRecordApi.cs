/*
 * Client for a FHIR-style health record web service and its configuration feeds, selected by one
 * of three environments. The chosen environment sets a static constants object that supplies base
 * URIs, app headers and OAuth values, and an instance flag that switches every record request
 * between a live query and a fixed JSON file path under the patient id. Callers pick an
 * environment, call ConfigureClient, obtain an access token through the login URL and token
 * exchange, then pass that token to the request methods. Record requests go through GetAsync and
 * ReadResponse, which turn HTTP, cancellation and parse failures into a ServiceResponse carrying
 * an Issue instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using MobileHR.Data.Converter;
using MobileHR.Data.Model;
using Newtonsoft.Json;

namespace MobileHR.Data
{
    public class MyHealthRecordApi
    {
        public const string TEST_PIN = "42424242";
        public const string DEMO_PIN = "84848484";

        /// <summary>
        /// Demo-mode file names. Each is appended after the patient id and a slash, except
        /// RECORD_LIST_URL, which is used on its own.
        /// </summary>
        const string RECORD_LIST_URL = "RecordList.json";
        const string PATIENT_DETAILS_URL = "PatientDetails.json";
        const string PHS_ALLERGIES_URL = "PHSAllergies.json";
        const string SHS_ALLERGIES_URL = "SHSAllergies.json";
        const string PHS_MEDICATIONS_URL = "PHSMeds.json";
        const string MBS_URL = "MBSItems.json";
        const string PBS_URL = "PBSItems.json";
        const string PRESCRIPTIONS_URL = "MedOrders.json";
        const string DISPENSES_URL = "MedDispenses.json";

        /// <summary>
        /// Static, so one environment choice is shared by every instance and by the static URI
        /// properties below, while isDemoEnvironment is held per instance.
        /// </summary>
        static IConstants constants = new ProductionConstants();
        bool isDemoEnvironment = false;
        /// <summary>
        /// Only the static constants and this instance's flag change; a client already built by
        /// ConfigureClient keeps its old base address and headers until ConfigureClient is called
        /// again.
        /// </summary>
        public void UseTestEnvironment()
        {
            constants = new TestConstants();
            isDemoEnvironment = false;
        }

        public void UseProductionEnvironment()
        {
            constants = new ProductionConstants();
            isDemoEnvironment = false;
        }

        public void UseDemoEnvironment()
        {
            constants = new DemoConstants();
            isDemoEnvironment = true;
        }

        public bool IsDemoEnvironment => isDemoEnvironment;

        /// <summary>
        /// These static properties read whichever constants object was set last, so their values
        /// change after any Use*Environment call.
        /// </summary>
        public static string API_BASE_URI { get { return constants.API_BASE_URI; } }

        public static string CALLBACK_URL { get { return constants.CALLBACK_URL; } }

        public static string RESOURCE_PREFIX { get { return constants.RESOURCE_PREFIX; } }

        public static string API_RESPONSE_BASE { get { return constants.API_RESPONSE_BASE; } }

        /// <summary>
        /// Static cache filled by LoadDocumentTypes and shared by all instances; it stays null
        /// until a load succeeds.
        /// </summary>
        public static List<DocumentType> DocumentTypes { get; set; }

        /// <summary>
        /// Created only by ConfigureClient; GetAsync and CancelRequests use it, so ConfigureClient
        /// must run before either.
        /// </summary>
        HttpClient httpClient;

        /// <summary>
        /// Builds the shared client for record requests. Request URIs are relative, and a base
        /// address ending in a slash keeps its last segment when they are resolved; without the
        /// slash that segment would be replaced by the relative path.
        /// </summary>
        public void ConfigureClient()
        {
            this.httpClient = new HttpClient();
            // Demo requests read static files directly under the base URI, so no resource prefix
            // and no app or FHIR headers are added.
            if (isDemoEnvironment)
            {
                this.httpClient.BaseAddress = new Uri(constants.API_BASE_URI + "/");
            }
            else
            {
                this.httpClient.BaseAddress = new Uri(constants.API_BASE_URI + "/" + constants.RESOURCE_PREFIX + "/");
                this.httpClient.DefaultRequestHeaders.Add("Accept", "application/json+fhir");
                this.httpClient.DefaultRequestHeaders.Add("App-Id", constants.APP_ID);
                this.httpClient.DefaultRequestHeaders.Add("App-Version", constants.APP_VERSION);
                this.httpClient.DefaultRequestHeaders.Add("User-Agent", constants.USER_AGENT_NAME);
            }
        }

        /// <summary>
        /// Uses its own client because the document types URI is absolute and needs none of the
        /// record headers. A non-success status throws with the response body as the message.
        /// </summary>
        async Task LoadDocumentTypes()
        {
            HttpClient client = new HttpClient();
            var response = await client.GetAsync(constants.DOCUMENT_TYPES_URI).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            DocumentTypes = await response.Content.ReadAsAsync<List<DocumentType>>().ConfigureAwait(false);
        }

        /// <summary>
        /// Fetches only while the cache is null or empty, so a successful load that returned an
        /// empty list is fetched again on each call. Returns null when the cache is already filled
        /// or the load succeeded, and an Issue when the load threw.
        /// </summary>
        public async Task<Issue> UpdateDocumentTypes()
        {
            if(DocumentTypes == null || DocumentTypes.Count == 0){
                try{
                    await this.LoadDocumentTypes();
                }catch(Exception){
                    return new Issue(IssueSeverity.Error, "Unable to update the list of document types, this may prevent some document types from being viewed.");
                }
            }
            return null;
        }

        /// <summary>
        /// The cached list of document types, loaded first while it is still empty. A failed load
        /// gives an empty list.
        /// </summary>
        public async Task<List<DocumentType>> GetCachedDocumentTypes()
        {
            await UpdateDocumentTypes().ConfigureAwait(false);
            return DocumentTypes ?? new List<DocumentType>();
        }

        /// <summary>
        /// Each of the three configuration fetches uses a fresh client with no-cache so the feed is
        /// read anew. EnsureSuccessStatusCode throws on any non-2xx status, and the catch-all maps
        /// that, network errors and deserialization errors alike to the same connection message.
        /// </summary>
        public async Task<ServiceResponse<ImmunisationConfiguration>> GetImmunisationConfiguration()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
                var response = await client.GetAsync(constants.IMMUNISATION_CONFIGURATION_URI)
                                     .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return new ServiceResponse<ImmunisationConfiguration>(await response.Content.ReadAsAsync<ImmunisationConfiguration>().ConfigureAwait(false));
            }catch{
                return new ServiceResponse<ImmunisationConfiguration>(new Issue(IssueSeverity.Error, "Unable to connect to the internet. (Please check your internet connection and try again.)"));
            }
        }

        public async Task<ServiceResponse<List<VersionBlacklistEntry>>> GetVersionBlacklist()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
                var response = await client.GetAsync(constants.VERSION_BLACKLIST_URI)
                                   .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return new ServiceResponse<List<VersionBlacklistEntry>>(await response.Content.ReadAsAsync<List<VersionBlacklistEntry>>().ConfigureAwait(false));
            }catch{
                return new ServiceResponse<List<VersionBlacklistEntry>>(new Issue(IssueSeverity.Error, "Unable to connect to the internet. (Please check your internet connection and try again.)"));
            }
        }

        public async Task<ServiceResponse<List<StaticMessageEntry>>> GetStaticMessages()
        {
            try
            {
                HttpClient client = new HttpClient();
                client.DefaultRequestHeaders.Add("Cache-Control", "no-cache");
                var response = await client.GetAsync(constants.STATIC_MESSAGES_URI)
                                   .ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return new ServiceResponse<List<StaticMessageEntry>>(await response.Content.ReadAsAsync<List<StaticMessageEntry>>().ConfigureAwait(false));
            }catch{
                return new ServiceResponse<List<StaticMessageEntry>>(new Issue(IssueSeverity.Error, "Unable to connect to the internet. (Please check your internet connection and try again.)"));
            }
        }

        /// <summary>
        /// Reads the RSS feed synchronously with XDocument.Load. Any failure is written to the
        /// console and yields an empty list, so callers cannot tell a failed load from an empty
        /// feed.
        /// </summary>
        public List<Article> GetArticles()
        {
            try
            {
                XNamespace xmlns = "http://purl.org/rss/1.0/modules/content/";
                var doc = XDocument.Load(constants.BLOG_ARTICLES_URI);
                var list = new List<Article>();
                if (doc != null)
                {
                    // ID keeps the text after the last '=' in the guid, so a guid ending in
                    // "?p=123" gives "123", and a missing guid gives "". Description is
                    // HTML-decoded and cut before the first "<a", dropping a trailing link.
                    // ImageSource reads the url child of post-thumbnail.
                    foreach (var item in doc.Descendants("item"))
                    {
                        list.Add(new Article()
                        {
                            ID = item.Descendants("guid")?.FirstOrDefault()?.Value.Split('=')?.LastOrDefault() ?? "",
                            Title = item.Descendants("title")?.FirstOrDefault()?.Value,
                            Description = WebUtility.HtmlDecode(item.Descendants("description")?.FirstOrDefault()?.Value)
                                          ?.Split(new string[] { "<a" }, StringSplitOptions.None).First(),
                            Link = item.Descendants("link")?.FirstOrDefault()?.Value,
                            ImageSource = item.Descendants("post-thumbnail")?.FirstOrDefault()?.Element("url")?.Value,
                            PublishedDateString = item.Descendants("pubDate")?.FirstOrDefault()?.Value
                        });
                    }
                
                }
                return list;
            }
            catch (Exception e)
            {
                System.Console.Write(e.ToString());
                return new List<Article>();
            }
        }

        /// <summary>
        /// The relative requestUri is resolved against the base address set by ConfigureClient.
        /// Only cancellation and HTTP or web exceptions are caught here; anything else propagates
        /// to the caller.
        /// </summary>
        async Task<ServiceResponse<T>> GetAsync<T>(string requestUri, string accessToken)
        {
            try
            {
                var request = new HttpRequestMessage()
                {
                    RequestUri = new Uri(requestUri, UriKind.Relative),
                    Method = HttpMethod.Get,
                };
                // Demo mode sends no Authorization header and waits 800 ms first so the static
                // files arrive with a delay.
                if (isDemoEnvironment)
                {
                    await Task.Delay(800);
                }
                else
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(constants.AUTHORISATION_SCHEME, accessToken);
                }
                using (var response = await this.httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    return await this.ReadResponse<T>(response).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "Loading was cancelled."));
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is WebException)
            {
                // The exception text is shown to the user only when it contains "offline"
                // (case-sensitive), placed after two line breaks; other failures get the bare
                // message.
                if(ex.Message.Contains("offline")){
                    return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "Error connecting to the My Health Record System\n\n"+ex.Message));
                }else{
                    return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "Error connecting to the My Health Record System"));
                }
            }
        }

        /// <summary>
        /// Cancels every request in flight on the shared client, so all pending GetAsync calls
        /// return the cancelled Issue, not just one.
        /// </summary>
        public void CancelRequests()
        {
            this.httpClient.CancelPendingRequests();
        }

        /// <summary>
        /// Shared by GetAsync and the token methods. Error bodies are tried as a generic issue
        /// first, then as a FHIR resource; success bodies are deserialized straight into T.
        /// </summary>
        async Task<ServiceResponse<T>> ReadResponse<T>(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var genericIssue = Issue.ParseGenericIssue(content);
                    if (genericIssue != null)
                    {
                        return new ServiceResponse<T>(genericIssue);
                    }
                    // A Bundle yields its issues as a list and an OperationOutcome is wrapped
                    // whole. Any other resource type, a null result or a parse error falls to the
                    // catch below.
                    var resource = JsonConvert.DeserializeObject<Resource>(content, new ResourceConverter());
                    if (resource.GetType() == typeof(Bundle))
                    {
                        return new ServiceResponse<T>(BundleConverter.Issues(resource as Bundle).ToList());
                    }

                    if (resource.GetType() == typeof(OperationOutcome))
                    {
                        return new ServiceResponse<T>(resource as OperationOutcome);
                    }

                    throw new Exception("Unknown resource type");
                }
                catch
                {

                    // Fallback when the error body could not be read as an issue. For example, a
                    // 404 gives "...: Not Found (NotFound)", since StatusCode prints as its enum
                    // name.
                    var message = $"The My Health Record System returned an error for this request: {response.ReasonPhrase} ({response.StatusCode})";
                    return new ServiceResponse<T>(new Issue(IssueSeverity.Error, message));

                }
            }
            try
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    // Repairs UTF-8 text that was decoded as ISO-8859-1. For example, "é" is bytes
                    // C3 A9 in UTF-8; read as Latin-1 it becomes "Ã©", and re-encoding gives C3 A9
                    // again, which decodes as "é". A failed conversion leaves the content as read.
                    byte[] bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(content);
                    content = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                    // Encoding broke, but we did our best.
                }

                // A body that does not match T, or invalid JSON, throws and becomes the
                // invalid-response Issue below.
                return new ServiceResponse<T>(JsonConvert.DeserializeObject<T>(content));
            }
            catch (Exception)
            {
                return new ServiceResponse<T>(new Issue(IssueSeverity.Error, "The My Health Record System returned an invalid response."));
            }
        }

        #region Authentication

        /// <summary>
        /// Builds the authorization URL for the OAuth authorization-code flow. After login the
        /// service redirects to CALLBACK_URL with a code, which GetIndividualAccessToken exchanges
        /// for a token.
        /// </summary>
        public string MyGovLogin()
        {
            var parameters = new KeyValuePair<string, string>[]
            {
				new KeyValuePair<string, string>("client_id", constants.APP_ID),
				new KeyValuePair<string, string>("response_type", "code"),
				new KeyValuePair<string, string>("redirect_uri", constants.CALLBACK_URL),
				new KeyValuePair<string, string>("scope", constants.SCOPE)
            };

            return UriHelper.JoinParameters($"{API_BASE_URI}/api/oauth/v1/authorize/login", parameters);
        }

        #endregion Authentication

        #region Tokens

        /// <summary>
        /// Exchanges the authorization code for a token. redirect_uri must be the same value sent
        /// in the login URL, which holds while both read CALLBACK_URL from the same environment.
        /// Network exceptions from PostAsync are not caught here and reach the caller.
        /// </summary>
        public async Task<ServiceResponse<OAuthToken>> GetIndividualAccessToken(string authorizationCode)
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", constants.USER_AGENT_NAME);
            var urlEncodedContent = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("client_id", constants.APP_ID),
				new KeyValuePair<string, string>("client_secret", constants.SECRET_KEY),
				new KeyValuePair<string, string>("grant_type", "authorization_code"),
				new KeyValuePair<string, string>("redirect_uri", constants.CALLBACK_URL),
				new KeyValuePair<string, string>("format", "JSON"),
                new KeyValuePair<string, string>("code", authorizationCode)
            });
            var uri = API_BASE_URI + "/api/oauth/v1/token";
            return await ReadResponse<OAuthToken>(await client.PostAsync(uri, urlEncodedContent))
                         .ConfigureAwait(false);
        }

        /// <summary>
        /// Same token endpoint with the refresh_token grant. oldToken must be non-null; its
        /// RefreshToken is read before any request is sent.
        /// </summary>
        public async Task<ServiceResponse<OAuthToken>> RefreshIndividualAccessToken(OAuthToken oldToken)
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", constants.USER_AGENT_NAME);
            var urlEncodedContent = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("client_id", constants.APP_ID),
                new KeyValuePair<string, string>("client_secret", constants.SECRET_KEY),
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("redirect_uri", constants.CALLBACK_URL),
                new KeyValuePair<string, string>("format", "JSON"),
				new KeyValuePair<string, string>("refresh_token", oldToken.RefreshToken)
            });
            var uri = API_BASE_URI + "/api/oauth/v1/token";
            var response = await client.PostAsync(uri, urlEncodedContent).ConfigureAwait(false);
            return await ReadResponse<OAuthToken>(response).ConfigureAwait(false);
		}

		#endregion Tokens

		#region Requests
		/// <summary>
		/// Unlike the other requests, this one has no demo path, so in demo mode "Patient" is
		/// resolved directly under the demo base URI.
		/// </summary>
		public async Task<ServiceResponse<Bundle>> GetPatientDetails(string accessToken){
            return await this.GetAsync<Bundle>("Patient", accessToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponse<Patient>> GetPatientDetails(string accessToken, string patientId)
        {
            // Demo reads the patient's details file; live mode asks for the Patient resource by
            // id.
            var uri = (isDemoEnvironment) ? $"{patientId}/{PATIENT_DETAILS_URL}" : $"Patient/{patientId}";
            return await this.GetAsync<Patient>(uri, accessToken).ConfigureAwait(false);
		}

		public async Task<ServiceResponse<Bundle>> GetRecordList(string accessToken)
        {
            // Live mode asks for RelatedPerson resources, which form the list of records the token
            // holder can open.
            var uri = (isDemoEnvironment) ? RECORD_LIST_URL : $"RelatedPerson";
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// PBS and MBS items share one live query, differing only in the coverage.plan filter. The
        /// "created" key appears twice so a start date gives a lower bound ("ge" plus the date as
        /// yyyy-MM-dd) and an end date gives an upper bound ("le" plus the date); a missing date
        /// leaves that value empty.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> GetPbsItems(string accessToken, string patientId, DateTime? startDate = null, DateTime? toDate = null)
        {
            string uri;
            if (isDemoEnvironment){
                uri = $"{patientId}/{PBS_URL}";
            } else {
                var parameters = new KeyValuePair<string, string>[] {
                    new KeyValuePair<string, string>("patientreference", patientId),
                    new KeyValuePair<string, string>("coverage.plan", "PBS"),
                    new KeyValuePair<string, string>("created", startDate.HasValue ? "ge" + startDate?.ToString("yyyy-MM-dd") : string.Empty),
                    new KeyValuePair<string, string>("created", toDate.HasValue ? "le" + toDate?.ToString("yyyy-MM-dd") : string.Empty),

                };
                uri = UriHelper.JoinParameters("ExplanationOfBenefit", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponse<Bundle>> GetMbsItems(string accessToken, string patientId, DateTime? startDate = null, DateTime? toDate = null)
        {
            string uri;
            if (isDemoEnvironment){
                uri = $"{patientId}/{MBS_URL}";
            } else {
                var parameters = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("patientreference", patientId),
                    new KeyValuePair<string, string>("coverage.plan", "MBS"),
                    new KeyValuePair<string, string>("created", startDate.HasValue ? "ge" + startDate?.ToString("yyyy-MM-dd") : string.Empty),
                    new KeyValuePair<string, string>("created", toDate.HasValue ? "le" + toDate?.ToString("yyyy-MM-dd") : string.Empty),

                };

                uri = UriHelper.JoinParameters("ExplanationOfBenefit", parameters.ToArray());
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Live mode asks for the Binary resource by document id, with the patient id as a query
        /// parameter.
        /// </summary>
        public async Task<ServiceResponse<Binary>> GetDocument(string accessToken, string documentId, string patientId)
        {
            string uri;
            if (isDemoEnvironment)
            {
                uri = $"{patientId}/Documents/{documentId}.json";
            }
            else
            {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                };
                uri = UriHelper.JoinParameters($"Binary/{documentId}", parameters);
            }
            return await this.GetAsync<Binary>(uri, accessToken).ConfigureAwait(false);
        }
        

        /// <summary>
        /// Fetches raw bytes from a fixed external location with no auth, outside the shared client
        /// and the ServiceResponse wrapping; a non-success status throws with the response body as
        /// the message.
        /// </summary>
        public async Task<byte[]> GetDocumentTest(string documentId){
            HttpClient client = new HttpClient();
            var response = await client.GetAsync($"https://s3-ap-southeast-2.amazonaws.com/health.example/td/{documentId}");
            if(!response.IsSuccessStatusCode){
                throw new Exception(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Always filters by patient first, then appends any caller parameters in order; null
        /// searchParameters adds nothing. There is no demo path here either.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> SearchDocumentList(string accessToken, string patientId, KeyValuePair<string, string>[] searchParameters)
        {
            var parameters = new List<KeyValuePair<string, string>>() {
                new KeyValuePair<string, string>("patient", patientId),
            };
            if (searchParameters != null)
            {
                parameters.AddRange(searchParameters);
            }
            var uri = UriHelper.JoinParameters("DocumentReference", parameters.ToArray());
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponse<Bundle>> SearchDocumentList(string accessToken, string patientId, KeyValuePair<string, string>[] searchParameters, DocumentType documentType)
        {
            string uri;
            // The class filter joins code and code system with "^^", so Code "A" with CodeSystem
            // "B" gives "A^^B". documentType must be non-null; the exception this line would throw
            // occurs before GetAsync, so it is not turned into an Issue.
            var documentClassCode = documentType.Code + "^^" + documentType.CodeSystem;
            if (isDemoEnvironment)
            {
                // Demo mode names the list file after the class code, one file per document type
                // under the patient.
                uri = $"{patientId}/DocumentLists/{documentClassCode}.json";
            }
            else
            {
                var parameters = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("class", documentClassCode),
                };
                if (searchParameters != null)
                {
                    parameters.AddRange(searchParameters);
                }
                uri = UriHelper.JoinParameters("DocumentReference", parameters.ToArray());
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Same two-sided date bound as the PBS query, applied to datewritten.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> GetPrescriptionList(string accessToken, string patientId, DateTime? startDate = null, DateTime? toDate = null)
        {
            string uri;
            if (isDemoEnvironment){
                uri = $"{patientId}/{PRESCRIPTIONS_URL}";
            } else {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("datewritten", startDate.HasValue ? "ge" + startDate?.ToString("yyyy-MM-dd") : string.Empty),
                    new KeyValuePair<string, string>("datewritten", toDate.HasValue ? "le" + toDate?.ToString("yyyy-MM-dd") : string.Empty),
                };
                uri = UriHelper.JoinParameters("MedicationOrder", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The whenhandedover pair bounds the dispense date. _include asks the server to add each
        /// dispense's authorizing prescription to the returned bundle alongside the dispenses.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> GetDispenseList(string accessToken, string patientId, DateTime? startDate = null, DateTime? toDate = null)
        {
            string uri;
            if (isDemoEnvironment){
                uri = $"{patientId}/{DISPENSES_URL}";
            } else {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("whenhandedover", startDate.HasValue ? "ge" + startDate?.ToString("yyyy-MM-dd") : string.Empty),
                    new KeyValuePair<string, string>("whenhandedover", toDate.HasValue ? "le" + toDate?.ToString("yyyy-MM-dd") : string.Empty),
                    new KeyValuePair<string, string>("_include", "MedicationDispense:authorizingPrescription"),
                };
                uri = UriHelper.JoinParameters("MedicationDispense", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The source._type filter keeps only statements whose source is a Patient.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> GetMedicationStatement(string accessToken, string patientId)
        {
            string uri;
            if (isDemoEnvironment)
            {
                uri = $"{patientId}/{PHS_MEDICATIONS_URL}";
            }
            else
            {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("source._type", "Patient"),
                };
                uri = UriHelper.JoinParameters("MedicationStatement", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The two allergy queries differ only in reporter._type: Patient here, Practitioner in
        /// GetAllergies, which splits the same AllergyIntolerance search into two lists.
        /// </summary>
        public async Task<ServiceResponse<Bundle>> GetPersonalHealthAllergies(string accessToken, string patientId)
        {
            string uri;
            if (isDemoEnvironment)
            {
                uri = $"{patientId}/{PHS_ALLERGIES_URL}";
            }
            else
            {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("reporter._type", "Patient")
                };
                uri = UriHelper.JoinParameters("AllergyIntolerance", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }

        public async Task<ServiceResponse<Bundle>> GetAllergies(string accessToken, string patientId)
        {
            string uri;
            if (isDemoEnvironment)
            {
                uri = $"{patientId}/{SHS_ALLERGIES_URL}";
            }
            else
            {
                var parameters = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("patient", patientId),
                    new KeyValuePair<string, string>("reporter._type", "Practitioner")
                };
                uri = UriHelper.JoinParameters("AllergyIntolerance", parameters);
            }
            return await this.GetAsync<Bundle>(uri, accessToken).ConfigureAwait(false);
        }
        #endregion
    }
}
