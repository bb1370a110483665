/*
 * Pairs an id with text; ServicePage offers cancel reasons in this form.
 */
namespace Obtevan.AppModel;

public class AppItemIdTextModel
{
    public long Id { get; set; }
    public string Text { get; set; } = "";
}
