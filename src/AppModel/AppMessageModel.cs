using SQLite;

namespace Obtevan.AppModel;

/// <summary>
/// A message from dispatch; stored in Messages.
/// </summary>
[Table("Messages")]
public class AppMessageModel
{
    [PrimaryKey]
    public long id { get; set; }
    public string Message { get; set; } = "";
    public string DateTime { get; set; } = "";
    public bool Sync { get; set; }
}
