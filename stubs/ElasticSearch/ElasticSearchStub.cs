// Stand-in for an Elasticsearch server (none is packaged for this machine). It serves the three calls
// the project makes or needs to read back: POST /{index}/_bulk (ApiKey header checked, NDJSON
// create/document pairs stored in memory), GET /{index}/_count and GET /{index}/_search.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json.Nodes;

namespace Stubs.ElasticSearch
{
    public class ElasticSearchStub
    {
        private readonly ConcurrentDictionary<string, List<JsonNode>> _indices = new ConcurrentDictionary<string, List<JsonNode>>();
        private readonly string _expectedAuthorization;

        public WebApplication App { get; private set; }
        public string Url => App.Urls.First();

        public ElasticSearchStub(string apiKey)
        {
            _expectedAuthorization = "ApiKey " + Convert.ToBase64String(Encoding.UTF8.GetBytes(apiKey));
        }

        public static async Task Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var stub = new ElasticSearchStub(builder.Configuration["ApiKey"] ?? "local-api-key");
            stub.Build(builder);
            await stub.App.RunAsync();
        }

        /// <summary>Starts the stand-in in this process on a free loopback port.</summary>
        public static async Task<ElasticSearchStub> StartAsync(string apiKey)
        {
            var stub = new ElasticSearchStub(apiKey);
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            builder.Logging.ClearProviders();
            stub.Build(builder);
            await stub.App.StartAsync();
            return stub;
        }

        public IReadOnlyList<JsonNode> Documents(string index)
        {
            lock (_indices)
            {
                return _indices.TryGetValue(index, out var docs) ? docs.ToList() : new List<JsonNode>();
            }
        }

        private void Build(WebApplicationBuilder builder)
        {
            App = builder.Build();
            App.MapPost("/{index}/_bulk", BulkAsync);
            // A missing index gives a count of 0 here; Elasticsearch answers 404 with
            // index_not_found_exception.
            App.MapGet("/{index}/_count", (string index) => Results.Json(new { count = Documents(index).Count }));
            App.MapGet("/{index}/_search", (string index) =>
            {
                // Every stored document is returned, with its list position as _id; Elasticsearch
                // returns 10 hits unless a size is given.
                var hits = Documents(index).Select((doc, i) => new { _index = index, _id = i.ToString(), _source = doc });
                return Results.Json(new { hits = new { total = new { value = hits.Count(), relation = "eq" }, hits } });
            });
        }

        private async Task<IResult> BulkAsync(string index, HttpRequest request)
        {
            if (request.Headers.Authorization.ToString() != _expectedAuthorization)
            {
                return Results.Json(new { error = new { type = "security_exception", reason = "unable to authenticate with provided credentials" }, status = 401 }, statusCode: 401);
            }

            string body = await new StreamReader(request.Body).ReadToEndAsync();
            var lines = body.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var items = new List<object>();
            bool errors = false;
            for (int i = 0; i < lines.Length; i += 2)
            {
                JsonNode action = JsonNode.Parse(lines[i]);
                if (action?["create"] == null || i + 1 >= lines.Length)
                {
                    errors = true;
                    items.Add(new { create = new { _index = index, status = 400, error = new { type = "illegal_argument_exception", reason = "expected a create action followed by a document" } } });
                    continue;
                }

                JsonNode document = JsonNode.Parse(lines[i + 1]);
                int id;
                lock (_indices)
                {
                    var docs = _indices.GetOrAdd(index, _ => new List<JsonNode>());
                    docs.Add(document);
                    id = docs.Count - 1;
                }

                items.Add(new { create = new { _index = index, _id = id.ToString(), status = 201, result = "created" } });
            }

            return Results.Json(new { took = 0, errors, items });
        }
    }
}
