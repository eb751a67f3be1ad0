/*
 * Provides a templated, focusable control for one selectable state, identified by an integer State
 * and toggled through IsChecked. OnApplyTemplate looks up the BorderElement and
 * ContentPresenterElement parts and assigns them through property setters. The border setter wires
 * the mouse handler, and the presenter setter copies Content and ContentTemplate into the
 * presenter. A mouse release on the border either goes to the OnItemMouseUpPredicate delegate, if
 * one is set, or toggles IsChecked and raises the matching bubbling Checked or Unchecked routed
 * event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    [TemplatePart( Name = "BorderElement", Type = typeof( Border ) )]
    [TemplatePart( Name = "ContentPresenterElement", Type = typeof( ContentPresenter ) )]
    public abstract class StateItemBase : Control
    {
        protected StateItemBase()
        {
            // Lets keyboard focus traversal stop on each item.
            IsTabStop = true;
        }

        /// <summary>
        /// Backing field for the BorderElement property, whose setter moves the MouseUp
        /// subscription whenever the part is replaced.
        /// </summary>
        private Border _borderElement;
        private ContentPresenter _contentPresenterElement;

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register( "Content", typeof( object ), typeof( StateItemBase ), new PropertyMetadata( null ) );

        public object Content
        {
            get { return GetValue( ContentProperty ); }
            set { SetValue( ContentProperty, value ); }
        }

        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register( "ContentTemplate", typeof( DataTemplate ), typeof( StateItemBase ), new PropertyMetadata( null ) );

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate) GetValue( ContentTemplateProperty ); }
            set { SetValue( ContentTemplateProperty, value ); }
        }

        #region EVENTS

        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent( "Checked", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( StateItemBase ) );
        public event RoutedEventHandler Checked
        {
            add { AddHandler( CheckedEvent, value ); }
            remove { RemoveHandler( CheckedEvent, value ); }
        }
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent( "Unchecked", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( StateItemBase ) );
        public event RoutedEventHandler Unchecked
        {
            add { AddHandler( UncheckedEvent, value ); }
            remove { RemoveHandler( UncheckedEvent, value ); }
        }
        #endregion

        #region DEPENDENCY PROPERTY STATE
        /// <summary>
        /// Registered without an explicit default, so an unset State reads as 0.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register( "State", typeof( int ), typeof( StateItemBase ), new FrameworkPropertyMetadata() );

        public int State
        {
            get { return (int) GetValue( StateProperty ); }
            set { SetValue( StateProperty, value ); }
        }
        #endregion

        #region DEPENDENCY PROPERTY ISCHECKED
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register( "IsChecked", typeof( bool ), typeof( StateItemBase ), new FrameworkPropertyMetadata( false ) { } );

        public bool IsChecked
        {
            get { return (bool) GetValue( IsCheckedProperty ); }
            set { SetValue( IsCheckedProperty, value ); }
        }
        #endregion

        public override void OnApplyTemplate()
        {
            // Goes through the property setters rather than the fields, so handlers are moved and
            // content is copied each time the template is applied. A missing part becomes null and
            // is skipped by the setters.
            BorderElement = GetTemplateChild( "BorderElement" ) as Border;
            ContentPresenterElement = GetTemplateChild( "ContentPresenterElement" ) as ContentPresenter;
        }


        /// <summary>
        /// Optional delegate that takes over the border's mouse-up handling. When it is set, the
        /// item does not toggle itself.
        /// </summary>
        public static readonly DependencyProperty OnItemMouseUpPredicateProperty =
            DependencyProperty.Register( "OnItemMouseUpPredicate", typeof( Action<StateItemBase> ), typeof( StateItemBase ) );

        public Action<StateItemBase> OnItemMouseUpPredicate
        {
            get { return (Action<StateItemBase>) GetValue( OnItemMouseUpPredicateProperty ); }
            set { SetValue( OnItemMouseUpPredicateProperty, value ); }
        }
        public Border BorderElement
        {
            get { return _borderElement; }
            set
            {
                // Unhooks the previous border first, so reapplying a template does not leave the
                // old element calling this item or subscribe the handler twice.
                if (_borderElement != null)
                    _borderElement.MouseUp -= BorderElement_MouseUp;
                _borderElement = value;
                if (_borderElement != null)
                    _borderElement.MouseUp += BorderElement_MouseUp;

            }
        }

        private void BorderElement_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // The delegate takes precedence, and the return skips SetIsChecked. Whoever supplies
            // the delegate must change IsChecked itself if a toggle is wanted, for example by
            // calling SetIsChecked.
            if (OnItemMouseUpPredicate != null)
            {
                OnItemMouseUpPredicate( this );
                return;
            }
            SetIsChecked();
        }

        /// <summary>
        /// Flips IsChecked before raising the event, so handlers of Checked and Unchecked already
        /// see the new value. Exactly one of the two events is raised per call.
        /// </summary>
        public void SetIsChecked()
        {
            if (IsChecked)
            {
                IsChecked = false;
                RaiseEvent( new RoutedEventArgs( UncheckedEvent ) );
            }
            else
            {
                IsChecked = true;
                RaiseEvent( new RoutedEventArgs( CheckedEvent ) );
            }
        }

        public ContentPresenter ContentPresenterElement
        {
            get { return _contentPresenterElement; }
            set
            {
                // Copies the Content and ContentTemplate values current at the moment the part is
                // assigned. This setter does not forward later changes to those properties.
                _contentPresenterElement = value;
                if (_contentPresenterElement != null)
                {
                    _contentPresenterElement.Content = Content;
                    _contentPresenterElement.ContentTemplate = ContentTemplate;
                }
            }
        }

        /// <summary>
        /// A collapsed item reports zero width but keeps its Height value instead of measuring its
        /// template.
        /// </summary>
        protected override Size MeasureOverride( Size constraint )
        {
            if (Visibility == Visibility.Collapsed)
                return new Size( 0, Height );
            return base.MeasureOverride( constraint );
        }
    }
}
