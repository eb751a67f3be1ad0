/*
 * Observable list of StateItemMasked buttons that raises change notifications.
 */
using System.Collections.ObjectModel;

namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    public class ChildrenMaskedCollection : ObservableCollection<StateItemMasked>
    {
        
    }
}
