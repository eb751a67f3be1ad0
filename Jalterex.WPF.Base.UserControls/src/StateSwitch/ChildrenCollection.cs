/*
 * Observable list of StateItem objects that raises change notifications.
 */
using System.Collections.ObjectModel;

namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    public class ChildrenCollection : ObservableCollection<StateItem>
    {
        
    }
}
