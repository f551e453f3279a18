/*
 * Posts a prepared bulk body to an Elasticsearch node over HTTP or HTTPS. The constructor only
 * stores connection settings. Each BulkUpdateAsync call builds its own HttpClient from them, adds
 * an ApiKey authorization header and a JSON accept header, and posts the serialized ECSBulkMessage
 * to the index's _bulk endpoint. Every exception is written to the console and swallowed, so the
 * returned task completes normally even when the send fails.
 */
using Evnerex.ElasticSearch.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Evnerex.ElasticSearch.Elastic
{
    public class ElasticRestClient
    {
        private readonly string _server;
        private readonly int _port;
        private readonly int _messageTimeOut;
        private readonly string _apiKey;
        private readonly bool _useSsl;
        public string ServerUrl
        {
            get
            {
                string protocol = "http";
                if (_useSsl)
                {
                    protocol = "https";
                }

                return $"{protocol}://{_server}:{_port}/";
            }
        }

        public ElasticRestClient(string server, int port, string apiKey, int messageTimeOut, bool useSsl)
        {
            _server = server;
            _port = port;
            _messageTimeOut = messageTimeOut;
            _apiKey = apiKey;
            _useSsl = useSsl;
        }        

        public async Task BulkUpdateAsync(string indexName, string indexType, ECSBulkMessage ecsBulkMessage)
        {
            try
            {

                using (HttpClient httpReqClient = new HttpClient())
                {
                    try
                    {
                        // ServerTimeOut is in milliseconds; a value of zero or less leaves the
                        // HttpClient default timeout in place.
                        if (_messageTimeOut > 0)
                        {
                            httpReqClient.Timeout = TimeSpan.FromMilliseconds(_messageTimeOut);
                        }
                        httpReqClient.BaseAddress = new Uri(ServerUrl ?? "");
                        // The configured key is base64-encoded here, so it must be supplied in the
                        // raw id:key form used by the ApiKey scheme, not as an already encoded
                        // credential.
                        httpReqClient.DefaultRequestHeaders.Add("Authorization", "ApiKey " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_apiKey)));
                        httpReqClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        var requestMessage = new StringContent(ecsBulkMessage.ToString(), Encoding.UTF8, "application/json");
                        // For index "app-x" this posts to ServerUrl + "app-x/_bulk". Only the HTTP
                        // status is checked below; the response body is not read.
                        var result = await httpReqClient.PostAsync(new Uri(ServerUrl + indexName + "/" + "_bulk"),
                            requestMessage);

                        if (!result.IsSuccessStatusCode)
                        {
                            Console.WriteLine("Hi");
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
