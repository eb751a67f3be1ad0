/*
 * Concrete state item styled by its own type and bound to itself.
 */
namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    public class StateItem : StateItemBase
    {
        public StateItem()
            : base()
        {
            DefaultStyleKey = typeof( StateItem );
            DataContext = this;
        }
    }
}
