/*
 * Wraps the Video Indexer web API at api.videoindexer.ai in three classes. MsVideoIndexer holds
 * the API key, base URL, location, account ID and account token. Its Init runs before GetVideo and
 * StartUpload and returns early once location and account token are both set. StartUpload reads a
 * whole file, starts a multipart POST without awaiting it, and hands the pending task to an
 * IndexJob, whose WaitForUpload awaits it and pulls the video id out of the JSON reply.
 * IndexerVideo pairs a video id with the indexer, fetches a per-video access token on first need,
 * and builds its index, widget and search requests from the indexer's fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace ZalnoNia
{
    /// <summary>
    /// One video addressed by its indexer id; the shared MsVideoIndexer supplies the URL, location,
    /// account ID and key for every request.
    /// </summary>
    public class IndexerVideo
    {
        MsVideoIndexer m_Indexer;
        public string VideoID { get; set; }
        /// <summary>
        /// Filled lazily by GetVideoAccessToken when a request finds it null; if that call fails it
        /// stays null and string.Format puts an empty value into the URL.
        /// </summary>
        public string VideoAccessToken { get; set; }

        public IndexerVideo(MsVideoIndexer indexer, string in_indexer_video_id)
        {
            m_Indexer = indexer;
            VideoID = in_indexer_video_id;
        }

        /// <summary>
        /// Polls IsIndexed with a 10000 ms (10 second) pause between calls and has no retry limit
        /// or timeout, so the task ends only when IsIndexed returns true or VideoID is null.
        /// </summary>
        public async Task<bool> WaitForIndex()
        {
            bool is_indexed = false;
            while (!is_indexed)
            {
                if (VideoID == null)
                    return false;

                is_indexed = await IsIndexed();
                if (!is_indexed)
                    await Task.Delay(10000);
            }
            return true;
        }

        /// <summary>
        /// Requests the video's English index and maps the processing state to a bool: null,
        /// Uploaded or Processing give false, and any other state gives true; an exception is
        /// written to the console and also gives false.
        /// </summary>
        public async Task<bool> IsIndexed()
        {
            if (VideoID == null) return false;
            // The token has to be fetched first because the index URL embeds it.
            if (VideoAccessToken == null)
                await GetVideoAccessToken();

            HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);

            try
            {
                string processingState = null;
                var response = await client.GetAsync(string.Format("{0}/{1}/Accounts/{2}/Videos/{3}/Index?accessToken={4}&language=English", m_Indexer.ApiUrl, m_Indexer.Location, m_Indexer.AccountID, VideoID, VideoAccessToken));
                string result = response.Content.ReadAsStringAsync().Result;

                Console.WriteLine("State:");
                Console.WriteLine(processingState);
                if (processingState == null )
                    return false;
                else if (processingState == "Uploaded" || processingState == "Processing")
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Asks the auth endpoint for an editable token for this video, sending the subscription
        /// key as a header, and strips every double quote from the body, e.g. "abc" becomes abc; on
        /// failure the message is logged and the old value is kept.
        /// </summary>
        private async Task GetVideoAccessToken()
        {
            HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);

            try
            {
                client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", m_Indexer.ApiKey);
                var response = await client.GetAsync(string.Format("{0}/auth/{1}/Accounts/{2}/Videos/{3}/AccessToken?allowEdit=true", m_Indexer.ApiUrl, m_Indexer.Location, m_Indexer.AccountID, VideoID));
                VideoAccessToken = response.Content.ReadAsStringAsync().Result.Replace("\"", "");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the keywords insights widget link read from the response's Location header, or
        /// null when the call throws or the response has no Location header.
        /// </summary>
        public async Task<Uri> GetInsightLink()
        {
            // Auto-redirect is off so the widget endpoint's redirect comes back as is; following
            // it would lose the Location header that holds the link.
            HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);
            Uri insightsWidgetLink = null;
            try
            {
                if (VideoAccessToken == null)
                    await GetVideoAccessToken();

                var response = await client.GetAsync(string.Format("{0}/{1}/Accounts/{2}/Videos/{3}/InsightsWidget?accessToken={4}&widgetType=Keywords&allowEdit=true", m_Indexer.ApiUrl, m_Indexer.Location, m_Indexer.AccountID, VideoID, VideoAccessToken));
                insightsWidgetLink = response.Headers.Location;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return insightsWidgetLink;
        }

        /// <summary>
        /// Same pattern as GetInsightLink for the player widget: the link is the Location header of
        /// the unfollowed redirect, or null on error.
        /// </summary>
        public async Task<Uri> GetPlayerWidgetLink()
        {
            HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);
            Uri playerWidgetLink = null;
            try
            {
                if (VideoAccessToken == null)
                    await GetVideoAccessToken();

                var response = await client.GetAsync(string.Format("{0}/{1}/Accounts/{2}/Videos/{3}/PlayerWidget?accessToken={4}", m_Indexer.ApiUrl, m_Indexer.Location, m_Indexer.AccountID, VideoID, VideoAccessToken));
                playerWidgetLink = response.Headers.Location;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return playerWidgetLink;
        }


        /// <summary>
        /// Searches the account's videos filtered by this id and returns the raw response body, or
        /// an empty string after logging an error; the query sends the indexer's account token as
        /// accessToken.
        /// </summary>
        public async Task<string> Search()
        {
            HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);
            string searchResult = "";

            try
            {
                if (VideoAccessToken == null)
                    await GetVideoAccessToken();

                var response = await client.GetAsync(string.Format("{0}/{1}/Accounts/{2}/Videos/Search?accessToken={3}&id={4}", m_Indexer.ApiUrl, m_Indexer.Location, m_Indexer.AccountID, m_Indexer.AccountAccessToken, VideoID));
                searchResult = await response.Content.ReadAsStringAsync(); 
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return searchResult;
        }


    }

    /// <summary>
    /// Carries a pending upload request plus the account fields copied from MsVideoIndexer when
    /// StartUpload created it.
    /// </summary>
    public class IndexJob
    {
        /// <summary>
        /// StartUpload sets this to the unawaited POST, and WaitForUpload awaits it, so it must be
        /// assigned before that call.
        /// </summary>
        public Task<HttpResponseMessage> UploadRequest;

        public IndexJob( string key)
        {
            ApiKey = key;
            apiUrl = "https://api.videoindexer.ai";
        }

        private string apiUrl { get; set; }
        private string ApiKey { get; set; }
        public string Location { get; set; }
        public Guid AccountID { get; set; }
        public string AccountAccessToken { get; set; }

        /// <summary>
        /// Awaits the upload and reads the JSON reply through the JSON-to-XML reader, so the
        /// top-level id member becomes the root's id child element and its text becomes VideoID. A
        /// reply without id, or a parse failure, leaves VideoID null because it is reset first. An
        /// exception from the request itself, including a null UploadRequest, leaves the prior
        /// value, which is null on a fresh job.
        /// </summary>
        public async Task WaitForUpload()
        {
            try
            {
                HttpResponseMessage result = await UploadRequest;
                string resultContent = await result.Content.ReadAsStringAsync();
                VideoID = null;
                // XmlDictionaryReaderQuotas.Max lifts the reader's size limits so a large reply is
                // not rejected.
                using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(resultContent), XmlDictionaryReaderQuotas.Max))
                {
                    var doc = new XmlDocument();
                    doc.Load(reader);
                    var idNode = doc.DocumentElement["id"];
                    VideoID = idNode != null ? idNode.InnerText : null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Declared dynamic but only ever holds a string or null, which GetVideoID converts back to
        /// string.
        /// </summary>
        dynamic VideoID;
        public string GetVideoID()
        {
            return VideoID;
        }
    }



    public class MsVideoIndexer
    {
        /// <summary>
        /// Message of the last exception caught by Init or StartUpload; a later success does not
        /// clear it.
        /// </summary>
        public string LastError;

        public class AccountContractSlim
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            public string Location { get; set; }

            public string AccountType { get; set; }

            public string Url { get; set; }

            public string AccessToken { get; set; }
        }

        public MsVideoIndexer( string key )
        {
            ApiUrl = "https://api.videoindexer.ai";
            ApiKey = key;
        }

        /// <summary>
        /// Runs Init, then wraps the id; nothing about the video itself is requested until a method
        /// of the returned handle runs.
        /// </summary>
        public async Task<IndexerVideo> GetVideo(string id)
        {
            await Init();
            return new IndexerVideo(this, id);
        }

        public string ApiUrl { get; set; }
        public string Location { get; set; }
        public Guid AccountID { get; set; }
        public string AccountAccessToken { get; set; }

        /// <summary>
        /// Builds a URL-encoded query from the pairs through HttpUtility's collection, e.g. name "a
        /// b" and privacy "private" give name=a+b&amp;privacy=private; a null dictionary throws
        /// ArgumentNullException.
        /// </summary>
        string CreateQueryString(IDictionary<string, string> parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            var querystring = HttpUtility.ParseQueryString(string.Empty);

            foreach (var key in parameters.Keys)
            {
                querystring[key] = parameters[key];
            }

            return querystring.ToString();
        }

        public string ApiKey { get; set; }

        /// <summary>
        /// Skips the work once Location and AccountAccessToken are both non-null. Otherwise it
        /// calls the trial accounts endpoint with the subscription key, asking for generated,
        /// editable access tokens. A failed call stores its message in LastError instead of
        /// throwing.
        /// </summary>
        async Task Init()
        {
            if (Location != null && AccountAccessToken != null)
                return;

            // The |= adds TLS 1.0 and 1.1 to the process-wide setting rather than replacing it, so
            // protocols already enabled stay on for every connection in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11;

            var handler = new HttpClientHandler() { AllowAutoRedirect = false };
            var client = new HttpClient(handler);
            client.DefaultRequestHeaders.Add("Ocp-Apim-Subscription-Key", ApiKey);

            var queryParams = CreateQueryString(
                new Dictionary<string, string>()
                       {
                           {"generateAccessTokens", "true"},
                           {"allowEdit", "true"}
                       });

            try
            {
                var result = await client.GetAsync(ApiUrl + "/auth/trial/Accounts?" + queryParams);
                var json = await result.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Console.WriteLine(LastError);
            }
        }
        /// <summary>
        /// Posts the file as the single multipart part to the account's Videos endpoint, with
        /// video_id sent as externalID and privacy set to private, and returns an IndexJob holding
        /// the still-running POST. It returns null, with LastError set, when opening, reading or
        /// building the request throws; errors from the POST itself surface only when WaitForUpload
        /// awaits it.
        /// </summary>
        public async Task<IndexJob> StartUpload(long video_id, string video_path, string name, string desc)
        {
            IndexJob job = null;
            await Init();

            try
            {
                HttpClientHandler handler = new HttpClientHandler() { AllowAutoRedirect = false };
                var client = new HttpClient(handler);

                var content = new MultipartFormDataContent();

                var fileStream = File.OpenRead(video_path);
                // The buffer length equals the file length, so the whole video is held in memory
                // for the upload.
                var buffer = new byte[fileStream.Length];
                await fileStream.ReadAsync(buffer, 0, buffer.Length);
                content.Add(new ByteArrayContent(buffer));

                var queryParams = CreateQueryString(
                    new Dictionary<string, string>()
                        {
                           {"accessToken", AccountAccessToken},
                           {"name", name},
                           {"description", desc},
                           {"externalID", video_id.ToString()    },
                           {"privacy", "private"},
                           {"partition", "partition"}
                        });

                // The job gets the account values as they are now, so later changes to this
                // indexer's properties do not reach it.
                job = new IndexJob(ApiKey);
                job.Location = Location;
                job.AccountID = AccountID;
                job.AccountAccessToken = AccountAccessToken;
                job.UploadRequest = client.PostAsync(string.Format("{0}/{1}/Accounts/{2}/Videos?{3}", ApiUrl, Location, AccountID, queryParams), content);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                Console.WriteLine(LastError);
            }
            return job;
        }


    }



}
