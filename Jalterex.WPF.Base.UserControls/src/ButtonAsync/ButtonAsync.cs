/*
 * Wraps an asynchronous command in a user control that starts it when a mouse button is released
 * over it, and places an animation cell and an idle cell in a grid indexed 0 to 2 on each axis.
 * AnimationLocation and AnimationIdleLocation are turned by change callbacks into internal column
 * and row numbers stored on the control itself, and ArrangeOverride reads those numbers back. When
 * Symmetrical is on, the idle cell is in the middle track and the animation is on an edge, the
 * arrange pass sizes the opposite edge track to the animating presenter's desired size. The
 * Command property keeps IsEnabled in step with the command's CanExecute through its
 * CanExecuteChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Jalterex.WPF.Base.UserControls.ButtonAsync
{
    [TemplatePart( Name = "PART_AnimatingIdleContent", Type = typeof( ContentPresenter ) )]
    [TemplatePart( Name = "PART_AnimatingContent", Type = typeof( ContentPresenter ) )]
    [TemplatePart( Name = "TemplateGrid", Type = typeof( Grid ) )]
    public partial class ButtonAsync : UserControl, IComponentConnector
    {
        #region DependencyProperty

        #region AnimationType
        /// <summary>
        /// Default is Rotation. No change callback is registered, so setting this value does not
        /// touch any of the internal grid positions below.
        /// </summary>
        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register( "AnimationType", typeof( AnimationType ), typeof( ButtonAsync ), new FrameworkPropertyMetadata( AnimationType.Rotation ) );
        public AnimationType AnimationType
        {
            get { return (AnimationType) GetValue( AnimationTypeProperty ); }
            set { SetValue( AnimationTypeProperty, value ); }
        }
        #endregion

        #region AnimationLocation

        /// <summary>
        /// Defaults to Center, which maps to column 1 and row 1 and matches the defaults of
        /// AnimationColumn and AnimationRow. WPF does not run the change callback for a default
        /// value, so those defaults must stay in step with this one.
        /// </summary>
        public static readonly DependencyProperty AnimationLocationProperty = DependencyProperty.Register( "AnimationLocation", typeof( AnimationLocation ), typeof( ButtonAsync ),
            new FrameworkPropertyMetadata( AnimationLocation.Center, OnAnimationLocationChanged ) );

        /// <summary>
        /// Translates a location into a column (0 left, 1 middle, 2 right) and a row (0 top, 1
        /// middle, 2 bottom). For example, TopRight gives column 2 and row 0. A value outside the
        /// enumeration falls into the default branch and leaves the previous column and row
        /// unchanged.
        /// </summary>
        private static void OnAnimationLocationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            if (e.NewValue == null)
                return;
            AnimationLocation temp = (AnimationLocation) e.NewValue;

            if ((d is ButtonAsync) == false)
                return;

            switch (temp)
            {
                case UserControls.ButtonAsync.AnimationLocation.Center:
                    SetAnimationColumn( d, 1 );
                    SetAnimationRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Top:
                    SetAnimationColumn( d, 1 );
                    SetAnimationRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Bottom:
                    SetAnimationColumn( d, 1 );
                    SetAnimationRow( d, 2 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Left:
                    SetAnimationColumn( d, 0 );
                    SetAnimationRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Right:
                    SetAnimationColumn( d, 2 );
                    SetAnimationRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.TopLeft:
                    SetAnimationColumn( d, 0 );
                    SetAnimationRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.TopRight:
                    SetAnimationColumn( d, 2 );
                    SetAnimationRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.BottomLeft:
                    SetAnimationColumn( d, 0 );
                    SetAnimationRow( d, 2 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.BottomRight:
                    SetAnimationColumn( d, 2 );
                    SetAnimationRow( d, 2 );
                    break;
                default:
                    break;
            }
        }

        public AnimationLocation AnimationLocation
        {
            get { return (AnimationLocation) GetValue( AnimationLocationProperty ); }
            set { SetValue( AnimationLocationProperty, value ); }
        }
        #endregion

        #region AnimationColumn
        /// <summary>
        /// Holds the animation cell's grid column as an internal attached property on the button
        /// instance. OnAnimationLocationChanged writes it and ArrangeOverride reads it. The default
        /// of 1 is the middle column.
        /// </summary>
        internal static readonly DependencyProperty AnimationColumnProperty = DependencyProperty.RegisterAttached( "AnimationColumn",
            typeof( int ), typeof( ButtonAsync ), new PropertyMetadata( 1 ) );

        internal static void SetAnimationColumn( DependencyObject element, int value )
        {
            element.SetValue( AnimationColumnProperty, value );
        }
        internal static int GetAnimationColumn( DependencyObject element )
        {
            return (int) element.GetValue( AnimationColumnProperty );
        }
        #endregion

        #region AnimationRow
        /// <summary>
        /// Row counterpart of AnimationColumn, with the same default of 1 for the middle row.
        /// </summary>
        internal static readonly DependencyProperty AnimationRowProperty = DependencyProperty.RegisterAttached( "AnimationRow",
            typeof( int ), typeof( ButtonAsync ), new PropertyMetadata( 1 ) );
        internal static void SetAnimationRow( DependencyObject element, int value )
        {
            element.SetValue( AnimationRowProperty, value );
        }
        internal static int GetAnimationRow( DependencyObject element )
        {
            return (int) element.GetValue( AnimationRowProperty );
        }
        #endregion
        #region AnimationIdleLocation

        /// <summary>
        /// Uses the same location enumeration as AnimationLocation, but for the idle cell. Its
        /// result lands in AnimationIdleColumn and AnimationIdleRow, which ArrangeOverride compares
        /// against the animation cell.
        /// </summary>
        public static readonly DependencyProperty AnimationIdleLocationProperty = DependencyProperty.Register( "AnimationIdleLocation", typeof( AnimationLocation ), typeof( ButtonAsync ),
            new FrameworkPropertyMetadata( AnimationLocation.Center, OnAnimationIdleLocationChanged ) );

        /// <summary>
        /// Follows OnAnimationLocationChanged case for case. Any change to the mapping in one
        /// callback has to be repeated in the other, or the two cells will disagree about where a
        /// location is.
        /// </summary>
        private static void OnAnimationIdleLocationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            if (e.NewValue == null)
                return;
            AnimationLocation temp = (AnimationLocation) e.NewValue;

            if ((d is ButtonAsync) == false)
                return;

            switch (temp)
            {
                case UserControls.ButtonAsync.AnimationLocation.Center:
                    SetAnimationIdleColumn( d, 1 );
                    SetAnimationIdleRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Top:
                    SetAnimationIdleColumn( d, 1 );
                    SetAnimationIdleRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Bottom:
                    SetAnimationIdleColumn( d, 1 );
                    SetAnimationIdleRow( d, 2 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Left:
                    SetAnimationIdleColumn( d, 0 );
                    SetAnimationIdleRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.Right:
                    SetAnimationIdleColumn( d, 2 );
                    SetAnimationIdleRow( d, 1 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.TopLeft:
                    SetAnimationIdleColumn( d, 0 );
                    SetAnimationIdleRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.TopRight:
                    SetAnimationIdleColumn( d, 2 );
                    SetAnimationIdleRow( d, 0 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.BottomLeft:
                    SetAnimationIdleColumn( d, 0 );
                    SetAnimationIdleRow( d, 2 );
                    break;
                case UserControls.ButtonAsync.AnimationLocation.BottomRight:
                    SetAnimationIdleColumn( d, 2 );
                    SetAnimationIdleRow( d, 2 );
                    break;
                default:
                    break;
            }
        }

        public AnimationLocation AnimationIdleLocation
        {
            get { return (AnimationLocation) GetValue( AnimationIdleLocationProperty ); }
            set { SetValue( AnimationIdleLocationProperty, value ); }
        }
        #endregion

        #region AnimationIdleColumn
        /// <summary>
        /// The default of 1 matches the Center default of AnimationIdleLocation. It is also the
        /// only idle column for which ArrangeOverride adjusts the grid.
        /// </summary>
        internal static readonly DependencyProperty AnimationIdleColumnProperty = DependencyProperty.RegisterAttached( "AnimationIdleColumn",
            typeof( int ), typeof( ButtonAsync ), new PropertyMetadata( 1 ) );

        internal static void SetAnimationIdleColumn( DependencyObject element, int value )
        {
            element.SetValue( AnimationIdleColumnProperty, value );
        }
        internal static int GetAnimationIdleColumn( DependencyObject element )
        {
            return (int) element.GetValue( AnimationIdleColumnProperty );
        }
        #endregion

        #region AnimationIdleRow
        /// <summary>
        /// Row counterpart of AnimationIdleColumn. An idle row of 1 is the only one that lets
        /// ArrangeOverride resize a row.
        /// </summary>
        internal static readonly DependencyProperty AnimationIdleRowProperty = DependencyProperty.RegisterAttached( "AnimationIdleRow",
                typeof( int ), typeof( ButtonAsync ), new PropertyMetadata( 1 ) );
        internal static void SetAnimationIdleRow( DependencyObject element, int value )
        {
            element.SetValue( AnimationIdleRowProperty, value );
        }
        internal static int GetAnimationIdleRow( DependencyObject element )
        {
            return (int) element.GetValue( AnimationIdleRowProperty );
        }
        #endregion

        #region ShowIdleDuringExecution
        /// <summary>
        /// Stored flag with no change callback, so setting it does not update ShowIdle or any other
        /// value in this class.
        /// </summary>
        public static readonly DependencyProperty ShowIdleDuringExecutionProperty =
            DependencyProperty.Register( "ShowIdleDuringExecution", typeof( bool ), typeof( ButtonAsync ), new FrameworkPropertyMetadata( false ) );
        public bool ShowIdleDuringExecution
        {
            get { return (bool) GetValue( ShowIdleDuringExecutionProperty ); }
            set { SetValue( ShowIdleDuringExecutionProperty, value ); }
        }
        #endregion

        #region ShowIdle
        /// <summary>
        /// Internal attached visibility for the idle cell. It is stored on the button and defaults
        /// to Visible.
        /// </summary>
        internal static readonly DependencyProperty ShowIdleProperty = DependencyProperty.RegisterAttached( "ShowIdle",
            typeof( Visibility ), typeof( ButtonAsync ), new PropertyMetadata( Visibility.Visible ) );

        internal static void SetShowIdle( DependencyObject element, Visibility value )
        {
            element.SetValue( ShowIdleProperty, value );
        }
        internal static Visibility GetShowIdle( DependencyObject element )
        {
            return (Visibility) element.GetValue( ShowIdleProperty );
        }
        #endregion

        #region ShowAnimationDuringIdle
        /// <summary>
        /// The default of false agrees with ShowAnimation's Collapsed default, so the two stay
        /// consistent before this callback has ever run.
        /// </summary>
        public static readonly DependencyProperty ShowAnimationDuringIdleProperty = DependencyProperty.Register( "ShowAnimationDuringIdle", typeof( bool ), typeof( ButtonAsync ),
            new FrameworkPropertyMetadata( false, OnShowAnimationDuringIdleChanged ) );

        private static void OnShowAnimationDuringIdleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            if (e.NewValue == null)
                return;
            bool temp = (bool) e.NewValue;

            if ((d is ButtonAsync) == false)
                return;

            // true maps to Visible and false to Collapsed rather than Hidden, so a hidden
            // animation also gives up its layout space.
            SetShowAnimation( d, temp ? Visibility.Visible : Visibility.Collapsed );
        }

        public bool ShowAnimationDuringIdle
        {
            get { return (bool) GetValue( ShowAnimationDuringIdleProperty ); }
            set { SetValue( ShowAnimationDuringIdleProperty, value ); }
        }

        #endregion

        #region ShowAnimation
        /// <summary>
        /// Internal attached visibility for the animation cell. It is written only through
        /// OnShowAnimationDuringIdleChanged in this class.
        /// </summary>
        internal static readonly DependencyProperty ShowAnimationProperty = DependencyProperty.RegisterAttached( "ShowAnimation", typeof( Visibility ), typeof( ButtonAsync ),
            new PropertyMetadata( Visibility.Collapsed ) );

        internal static void SetShowAnimation( DependencyObject element, Visibility value )
        {
            element.SetValue( ShowAnimationProperty, value );
        }
        internal static Visibility GetShowAnimation( DependencyObject element )
        {
            return (Visibility) element.GetValue( ShowAnimationProperty );
        }
        #endregion

        #region Symmetrical
        /// <summary>
        /// Turns on the balancing step in ArrangeOverride. The default is true.
        /// </summary>
        public static readonly DependencyProperty SymmetricalProperty =
                DependencyProperty.Register( "Symmetrical", typeof( bool ), typeof( ButtonAsync ), new UIPropertyMetadata( true ) );
        public bool Symmetrical
        {
            get { return (bool) GetValue( SymmetricalProperty ); }
            set { SetValue( SymmetricalProperty, value ); }
        }
        #endregion

        #region AnimatingIdleContent

        public static readonly DependencyProperty AnimatingIdleContentProperty =
            DependencyProperty.Register( "AnimatingIdleContent", typeof( object ), typeof( ButtonAsync ), new UIPropertyMetadata( null ) );

        public object AnimatingIdleContent
        {
            get { return GetValue( AnimatingIdleContentProperty ); }
            set { SetValue( AnimatingIdleContentProperty, value ); }
        }
        #endregion

        #region AnimatingContent
        /// <summary>
        /// Content for the animation cell. ArrangeOverride takes the symmetric size from the
        /// PART_AnimatingContent presenter's DesiredSize, not from this object directly.
        /// </summary>
        public static readonly DependencyProperty AnimatingContentProperty =
            DependencyProperty.Register( "AnimatingContent", typeof( object ), typeof( ButtonAsync ), new UIPropertyMetadata( null ) );

        public object AnimatingContent
        {
            get { return GetValue( AnimatingContentProperty ); }
            set { SetValue( AnimatingContentProperty, value ); }
        }
        #endregion

        #region Command
        /// <summary>
        /// Evaluates CanExecute with a null parameter and copies the result to IsEnabled. With no
        /// command assigned it does nothing, so IsEnabled keeps whatever value it last had.
        /// </summary>
        private void Command_CanExecuteChanged( object sender, EventArgs e )
        {
            if (Command != null)
                IsEnabled = Command.CanExecute( null );
        }
        /// <summary>
        /// Hooks whichever command Command currently returns, so it has to run after the property
        /// already holds the new value.
        /// </summary>
        private void SetCanExecuteChanged()
        {
            if (Command != null)
            {
                Command.CanExecuteChanged += Command_CanExecuteChanged;
            }
        }
        /// <summary>
        /// Takes the command as a parameter because Command already returns the new value by the
        /// time the change callback runs. The old value is only reachable through e.OldValue.
        /// </summary>
        private void RemoveCanExecuteChanged( IAsyncCommand command )
        {
            if (command != null)
            {
                command.CanExecuteChanged -= Command_CanExecuteChanged;
            }
        }

        /// <summary>
        /// The handler is removed from the old command before the new one is hooked. Otherwise the
        /// old command would keep toggling IsEnabled and keep this button reachable. IsEnabled is
        /// recomputed from the new command here, so a command that cannot execute disables the
        /// button before it ever raises CanExecuteChanged.
        /// </summary>
        private static void OnCommandChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            ButtonAsync button = d as ButtonAsync;
            if (button == null)
                return;
            button.RemoveCanExecuteChanged( e.OldValue as IAsyncCommand );
            button.SetCanExecuteChanged();
            // The handler ignores both of its arguments, so the sender and EventArgs passed here
            // carry no meaning.
            button.Command_CanExecuteChanged( button, EventArgs.Empty );
        }

        /// <summary>
        /// Typed as IAsyncCommand so the control can await ExecuteAsync. A plain ICommand that does
        /// not implement this interface cannot be assigned.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register( "Command", typeof( IAsyncCommand ), typeof( ButtonAsync ),
            new UIPropertyMetadata( null, OnCommandChanged ) );
        public IAsyncCommand Command
        {
            get { return (IAsyncCommand) GetValue( CommandProperty ); }
            set { SetValue( CommandProperty, value ); }
        }

        #endregion

        #region CommandParameter
        /// <summary>
        /// Passed to ExecuteAsync on mouse release. The CanExecute check in
        /// Command_CanExecuteChanged does not use it.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register( "CommandParameter", typeof( object ), typeof( ButtonAsync ), new UIPropertyMetadata( null ) );
        public object CommandParameter
        {
            get { return GetValue( CommandParameterProperty ); }
            set { SetValue( CommandParameterProperty, value ); }
        }
        #endregion

        #endregion

        public ButtonAsync()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the tunnelling preview of any mouse button release, after base handling. WPF
        /// does not route mouse input to a disabled element, so the IsEnabled value kept from
        /// CanExecute is what stops a non-executable command from starting here. Because the method
        /// is async void, control returns to WPF at the await, and an exception from the command's
        /// task is rethrown on the UI synchronization context rather than reaching a caller.
        /// </summary>
        protected override async void OnPreviewMouseUp( MouseButtonEventArgs e )
        {
            base.OnPreviewMouseUp( e );
            if (Command != null)
            {
                await Command.ExecuteAsync( CommandParameter );
            }
        }

        /// <summary>
        /// Runs after measurement, so contentPresenter.DesiredSize is already known. Example:
        /// AnimationLocation Left with AnimationIdleLocation Center gives animation column 0, row 1
        /// and idle column 1, row 1. handleColumn is then true, handleRow is false because the
        /// animation row is 1, and column 2 takes the presenter's desired width, matching the
        /// animation's side.
        /// </summary>
        protected override Size ArrangeOverride( Size arrangeBounds )
        {
            int animationColumn = GetAnimationColumn( this );
            int animationRow = GetAnimationRow( this );
            bool handleColumn = HandleValue( GetAnimationIdleColumn( this ), animationColumn );
            bool handleRow = HandleValue( GetAnimationIdleRow( this ), animationRow );
            // When Symmetrical is off or neither check holds, the grid definitions are left as
            // they are, including any track sized by an earlier pass.
            if (Symmetrical && (handleColumn || handleRow))
            {
                Grid grid = GetTemplateChild( "TemplateGrid" ) as Grid;

                ContentPresenter contentPresenter = GetTemplateChild( "PART_AnimatingContent" ) as ContentPresenter;
                // Either part may be absent from a replacement template. The resize step is then
                // skipped instead of failing.
                if (grid != null && contentPresenter != null)
                {
                    // ConvertValue picks the track opposite the animation. The grid needs at least
                    // three columns and three rows, or the indexer throws for index 2.
                    if (handleColumn)
                        grid.ColumnDefinitions[ConvertValue( animationColumn )].Width = new GridLength( contentPresenter.DesiredSize.Width );
                    if (handleRow)
                        grid.RowDefinitions[ConvertValue( animationRow )].Height = new GridLength( contentPresenter.DesiredSize.Height );
                }
            }

            return base.ArrangeOverride( arrangeBounds );
        }

        /// <summary>
        /// Mirrors an edge index across the middle: 0 becomes 2 and 2 becomes 0, while 1 or any
        /// other value is returned unchanged.
        /// </summary>
        private int ConvertValue( int value )
        {
            if (value == 0)
                return 2;
            if (value == 2)
                return 0;
            return value;
        }

        /// <summary>
        /// True only when the idle cell is in the middle track (1) and the animation is on an edge
        /// track (0 or 2) of the same axis. For example, (1, 2) gives true, while (0, 2) and (1, 1)
        /// give false.
        /// </summary>
        private bool HandleValue( int animationIdle, int animation )
        {
            return (animationIdle == 1) && ((animation == 0) || (animation == 2));
        }
    }
}
