/*
 * Holds one feedback choice's display text and whether the user has ticked it.
 */
namespace ObleZo.UninstallerUI.Model;

public class FeedbackOption
{
    public string Text { get; set; }
    public bool IsChecked { get; set; }
}
