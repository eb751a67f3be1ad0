/*
 * Adds a validity flag and a bit-mask value to a state item. MaskValue turns a checked item's
 * State into a single power-of-two bit, and an unchecked item contributes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    [TemplatePart( Name = "BorderElement", Type = typeof( Border ) )]
    [TemplatePart( Name = "ContentPresenterElement", Type = typeof( ContentPresenter ) )]
    public class StateItemMasked : StateItemBase
    {
        /// <summary>
        /// Binds two-way by default and pushes every change straight to the source. The default is
        /// true.
        /// </summary>
        public static readonly DependencyProperty IsValidStateProperty =
            DependencyProperty.Register( "IsValidState", typeof( bool ), typeof( StateItemMasked ), new FrameworkPropertyMetadata( true )
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            } );

        public bool IsValidState
        {
            get { return (bool) GetValue( IsValidStateProperty ); }
            set { SetValue( IsValidStateProperty, value ); }
        }

        public StateItemMasked()
            : base()
        {
            DefaultStyleKey = typeof( StateItemMasked );
            DataContext = this;
        }

        /// <summary>
        /// Returns 0 when unchecked, otherwise 2 raised to State, cast from double to long. For
        /// example, State 0 gives 1 and State 3 gives 8, so checked items with distinct State
        /// values set distinct bits.
        /// </summary>
        internal long MaskValue
        {
            get
            {
                if (IsChecked == false)
                    return 0;
                return (long) Math.Pow( 2, State );
            }
        }
    }
}
