/*
 * Lists three positions a wizard page can take: start, middle or end.
 */
namespace BelveVo.View.AccountWizard
{
    public enum WizardPageLocation
    {
        Start,
        Middle,
        End
    }
}
