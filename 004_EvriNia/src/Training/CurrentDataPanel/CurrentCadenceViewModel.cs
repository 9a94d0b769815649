/*
 * Cadence value of the panel; all its behaviour comes from the shared base.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    public class CurrentCadenceViewModel : CurrentValueViewModelBase
    {
    }
}
