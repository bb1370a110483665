using Newtonsoft.Json;

namespace Obtevan.AppModel;

/// <summary>
/// What the driver sends after [LOGIN] to the dispatch server: its JSON.
/// </summary>
public class AppLoginModel
{
    public string Email { get; set; } = "";
    public string Pw { get; set; } = "";

    public override string ToString()
    {
        return JsonConvert.SerializeObject(this);
    }
}
