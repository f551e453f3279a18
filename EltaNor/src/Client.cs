using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace EltaNor {

    /// <summary>
    /// Client of the Speedtest API host
    /// </summary>
    public class Client {
        string _baseUrl;
        HttpClient _httpClient;

        public Client(string baseUrl, HttpClient httpClient) {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// GET /apiv1/GetServerList: the servers known to the API host, as a JSON array of ServerListItem
        /// </summary>
        /// <returns>Server list</returns>
        public async Task<ICollection<ServerListItem>> GetServerListAsync() {
            using (var response = await _httpClient.GetAsync(_baseUrl.TrimEnd('/') + "/apiv1/GetServerList").ConfigureAwait(false)) {
                response.EnsureSuccessStatusCode();
                using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false)) {
                    return await JsonSerializer.DeserializeAsync<List<ServerListItem>>(stream, new JsonSerializerOptions(JsonSerializerDefaults.Web)).ConfigureAwait(false);
                }
            }
        }
    }
}
