using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

public class HttpFactory
{
    /// <summary>
    /// A new client for each call, asking for JSON.
    /// </summary>
    public Task<HttpClient> CreateHttpClientAsync()
    {
        HttpClient client = new HttpClient();

        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        return Task.FromResult(client);
    }
}
