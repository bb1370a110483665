using Obtevan.AppModel;

namespace Obtevan.AppServices;

/// <summary>
/// Requests to the office's API and to other web services; the reply's body comes back as text.
/// </summary>
public static class HttpHelper
{
    private static readonly HttpClient Client = new HttpClient();

    public static async Task<string> HttpPostRequest(string path, HttpContent content)
    {
        var response = await Client.PostAsync(AppConfigModel.UrlApi + path, content);
        return await response.Content.ReadAsStringAsync();
    }

    public static async Task<string> HttpGetRequest(string url, string path, string parameters)
    {
        return await Client.GetStringAsync(url + path + parameters);
    }
}
