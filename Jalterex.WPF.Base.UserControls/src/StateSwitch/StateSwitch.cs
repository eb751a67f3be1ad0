/*
 * Lays out a set of StateItem toggles as an equal-cell grid with ButtonsInRow columns and keeps
 * one of them checked. Its integer State property follows the checked item. Items come either from
 * XAML content through IAddChild or are built from ItemsSource, where dotted property paths can
 * pick each item's state and content. The Children collection's change handler puts each item into
 * the logical and visual trees and subscribes to its Checked and Unchecked events. Those handlers
 * and the State change callback drive each other: checking an item writes State, and writing State
 * re-checks items.
 */
namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;

    /// <summary>
    /// Because Children is the content property, child elements written in XAML go through AddChild
    /// and are cast to StateItem, so any other element type throws InvalidCastException.
    /// </summary>
    [ContentProperty(nameof(Children))]
    [DefaultProperty(nameof(Children))]
    public class StateSwitch : Control, IAddChild
    {
        /// <summary>
        /// The metadata has no default value, so the constructor gives each instance its own
        /// collection and instances never share one.
        /// </summary>
        public static readonly DependencyProperty ChildrenProperty =
            DependencyProperty.Register(name: nameof(Children),
                propertyType: typeof(ChildrenCollection),
                ownerType: typeof(StateSwitch),
                typeMetadata: new FrameworkPropertyMetadata());

        /// <summary>
        /// Dotted path read by reflection from each ItemsSource item to get its state. It is read
        /// only while ItemsSource builds children, so changing it later has no effect until
        /// ItemsSource is set again.
        /// </summary>
        public static readonly DependencyProperty ItemStatePathProperty = DependencyProperty.Register(
            nameof(ItemStatePath),
            typeof(string),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Dotted path read from each ItemsSource item for its displayed content. Like
        /// ItemStatePath, it is read only when the children are built.
        /// </summary>
        public static readonly DependencyProperty ItemContentPathProperty = DependencyProperty.Register(
            nameof(ItemContentPath),
            typeof(string),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// On change, this style is pushed to every existing child, and built children receive it
        /// at creation. A null value is ignored, so existing children keep their previous style.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register(
            nameof(ItemStyle),
            typeof(Style),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata(OnItemStylePropertyChanged)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Pushed to existing children on change and given to built children. Setting it to null
        /// leaves the children's current template in place.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(StateSwitch),
            new UIPropertyMetadata(null, OnItemTemplateChanged));

        /// <summary>
        /// Setting a non-null, non-empty sequence replaces all children. Null or an empty sequence
        /// keeps the existing children, and later changes inside the sequence are not observed.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource),
            typeof(IEnumerable<object>),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata(OnItemsSourceSet)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Selected state value, 0 by default; it binds two-way by default, so a bound source
        /// follows the item the user checks.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
            nameof(State),
            typeof(int),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata(OnStatePropertyChanged)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Must be at least 1, because layout divides the visible child count and the available
        /// size by it.
        /// </summary>
        public static readonly DependencyProperty ButtonsInRowProperty = DependencyProperty.Register(
            nameof(ButtonsInRow),
            typeof(int),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata(2)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Action handed to every child; a change is pushed to existing children, while null is
        /// ignored and children keep the old action.
        /// </summary>
        public static readonly DependencyProperty OnItemMouseUpPredicateProperty = DependencyProperty.Register(
            nameof(OnItemMouseUpPredicate),
            typeof(Action<StateItemBase>),
            typeof(StateSwitch),
            new FrameworkPropertyMetadata(OnItemMouseUpPredicateChanged));

        public StateSwitch()
        {
            Children = new ChildrenCollection();
            Children.CollectionChanged += OnChildrenCollectionChanged;
            // At construction the control has no parent yet, so only application or theme
            // resources can supply the implicit StateItem style. If nothing is found, the null is
            // ignored by the style callback. This is a local value, so it outranks an ItemStyle
            // setter in a style.
            ItemStyle = TryFindResource(typeof(StateItem)) as Style;
        }

        /// <summary>
        /// Only Add and Remove are handled; every other action just invalidates the visual and
        /// leaves tree membership and event subscriptions unchanged.
        /// </summary>
        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Each new item is cast to Visual, and only StateItem instances get the
                    // Checked/Unchecked handlers that enforce the single selection.
                    foreach (Visual item in e.NewItems)
                    {
                        AddLogicalChild(item);
                        AddVisualChild(item);
                        if (item is StateItem stateItem)
                        {
                            stateItem.Checked += StateItem_Checked;
                            stateItem.Unchecked += StateItem_Unchecked;
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (Visual child in e.OldItems)
                    {
                        RemoveLogicalChild(child);
                        RemoveVisualChild(child);
                        if (child is StateItem stateItem)
                        {
                            stateItem.Checked -= StateItem_Checked;
                            stateItem.Unchecked -= StateItem_Unchecked;
                        }
                    }
                    break;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// If this uncheck leaves no child checked, the sender is checked again, so clicking the
        /// selected item cannot clear the selection.
        /// </summary>
        private void StateItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is StateItem stateItem))
            {
                return;
            }

            if (Children.Count > 0)
            {
                if (Children.All(child => child.IsChecked == false))
                {
                    stateItem.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Unchecks every other child, which runs their Unchecked handlers harmlessly because the
        /// sender is now checked, then writes the sender's state to State.
        /// </summary>
        private void StateItem_Checked(object sender, RoutedEventArgs e)
        {
            if (!(sender is StateItem stateItem))
            {
                return;
            }

            if ((Children.Count > 0) && Children.All(child => child.IsChecked == false))
            {
                stateItem.IsChecked = true;
                return;
            }

            // ToList materializes the others before any IsChecked changes, so the handlers that
            // fire during the loop do not disturb the enumeration.
            Children.Where(child => !child.Equals(stateItem)).ToList().ForEach(button => button.IsChecked = false);
            // If State actually changes, OnStatePropertyChanged runs and checks every child with
            // this state, so children that share a state value end up checked together.
            State = stateItem.State;
        }

        /// <summary>
        /// Used both by the XAML parser and by OnItemsSourceSet, and it works through the
        /// collection's Add branch.
        /// </summary>
        public void AddChild(object value)
        {
            Children.Add((StateItem)value);
        }

        public void AddText(string text)
        {
        }

        public ChildrenCollection Children
        {
            get => (ChildrenCollection)GetValue(ChildrenProperty);
            set => SetValue(ChildrenProperty, value);
        }

        public string ItemStatePath
        {
            get => (string)GetValue(ItemStatePathProperty);
            set => SetValue(ItemStatePathProperty, value);
        }

        public string ItemContentPath
        {
            get => (string)GetValue(ItemContentPathProperty);
            set => SetValue(ItemContentPathProperty, value);
        }

        /// <summary>
        /// Only reached when the value really changes; it assigns the new style to each current
        /// child.
        /// </summary>
        private static void OnItemStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitch control))
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.Style = (Style)e.NewValue;
            }
        }

        public Style ItemStyle
        {
            get => (Style)GetValue(ItemStyleProperty);
            set => SetValue(ItemStyleProperty, value);
        }

        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitch control))
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.ContentTemplate = (DataTemplate)e.NewValue;
            }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Rebuilds the children from the items. Example: items A, B and C with no paths get states
        /// 0, 1 and 2 and their own objects as content. With State 1, B is created checked.
        /// IsChecked is set before AddChild subscribes the handlers, so nothing writes State back,
        /// and if no item matches State, none is checked.
        /// </summary>
        private static void OnItemsSourceSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitch control))
            {
                return;
            }

            var items = (IEnumerable<object>)e.NewValue;
            if (!items.Any())
            {
                return;
            }

            control.Children.Clear();
            var index = 0;
            foreach (var item in items)
            {
                // The position is the fallback state whenever no path is set or the path cannot be
                // resolved.
                var state = index;
                if (!string.IsNullOrEmpty(control.ItemStatePath))
                {
                    state = ProcessItemStates(control, item, state);
                }

                // Without a content path, the item object itself becomes the content, so
                // ItemTemplate can render it.
                var content = item as object;
                if (!string.IsNullOrEmpty(control.ItemContentPath))
                {
                    content = ProcessItemContent(control, item, content);
                }

                var child = new StateItem
                {
                    State = state,
                    Content = content,
                    ContentTemplate = control.ItemTemplate,
                    Style = control.ItemStyle,
                    OnItemMouseUpPredicate = control.OnItemMouseUpPredicate,
                    IsChecked = state == control.State
                };

                // Adding the child raises CollectionChanged, which puts it into the trees and
                // subscribes its handlers.
                control.AddChild(child);
                index++;
            }

            control.InvalidateMeasure();
        }

        /// <summary>
        /// Walks a dotted path such as "A.B" one public property at a time by reflection. If a
        /// segment is not found or is reached through a null, or the result does not parse as an
        /// int, the position-based state is kept. A string value "3" parses to 3.
        /// </summary>
        private static int ProcessItemStates(StateSwitch control, object item, int state)
        {
            var paths = control.ItemStatePath.Split(
                new[] { "." },
                StringSplitOptions.RemoveEmptyEntries);

            object value = item;
            foreach (var path in paths)
            {
                var property = value?.GetType().GetProperty(path);
                if (property != null)
                {
                    value = property.GetValue(value, null);
                }
                else
                {
                    value = null;
                    break;
                }
            }

            // Parsing goes through ToString, so an enum value becomes its name, which does not
            // parse, and the position is kept.
            if (value != null && int.TryParse(value.ToString(), out var statePropertyValue))
            {
                state = statePropertyValue;
            }

            return state;
        }

        /// <summary>
        /// Walks ItemContentPath the same way as ProcessItemStates. A resolved value is turned into
        /// a string, so a path "Name" giving "On" yields the content "On". If resolution fails, the
        /// item itself is kept as content.
        /// </summary>
        private static object ProcessItemContent(StateSwitch control, object item, object content)
        {
            var paths = control.ItemContentPath.Split(
                new[] { "." },
                StringSplitOptions.RemoveEmptyEntries);

            object value = item;
            foreach (var path in paths)
            {
                var property = value?.GetType().GetProperty(path);
                if (property == null)
                {
                    value = null;
                    break;
                }

                value = property.GetValue(value, null);
            }

            if (value != null)
            {
                content = value.ToString();
            }

            return content;
        }

        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int State
        {
            get => (int)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public int ButtonsInRow
        {
            get => (int)GetValue(ButtonsInRowProperty);
            set => SetValue(ButtonsInRowProperty, value);
        }

        public Action<StateItemBase> OnItemMouseUpPredicate
        {
            get => (Action<StateItemBase>)GetValue(OnItemMouseUpPredicateProperty);
            set => SetValue(OnItemMouseUpPredicateProperty, value);
        }

        private static void OnItemMouseUpPredicateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is null)
            {
                return;
            }

            if (!(d is StateSwitch control))
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.OnItemMouseUpPredicate = (Action<StateItemBase>)e.NewValue;
            }
        }

        /// <summary>
        /// Checks each child whose state equals the new value. Setting IsChecked runs the
        /// Checked/Unchecked handlers, which can write State again, so this callback can run
        /// re-entrantly.
        /// </summary>
        private static void OnStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StateSwitch control))
            {
                return;
            }

            if (control.Children.Count <= 0)
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.IsChecked = child.State == (int)e.NewValue;
            }

            // When no child has the new value, the first child is checked, even if collapsed; its
            // Checked handler then writes that child's state back into State.
            if (control.Children.All(x => x.IsChecked is false))
            {
                control.Children.FirstOrDefault().IsChecked = true;
            }
        }

        /// <summary>
        /// Runs after XAML children are in place. A visible child matching State is checked.
        /// Otherwise State moves to the first non-collapsed child: with states 0, 1 and 2, the
        /// first one collapsed and State 0, State becomes 1. Hidden children still count as visible
        /// here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            var defaultStateItem = Children.FirstOrDefault(child => child.State == State && !(child.Visibility == Visibility.Collapsed));
            if (defaultStateItem != null)
            {
                defaultStateItem.IsChecked = true;
                return;
            }

            defaultStateItem = Children.FirstOrDefault(child => !(child.Visibility == Visibility.Collapsed));
            if (defaultStateItem != null)
            {
                State = defaultStateItem.State;
            }
        }

        /// <summary>
        /// The visual children are exactly the Children items, in collection order, matching
        /// VisualChildrenCount.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index >= Children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return Children[index];
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (!Children.Any())
            {
                return base.MeasureOverride(constraint);
            }

            var hiddenChildrenCount = Children.Count(child => child.Visibility == Visibility.Collapsed);
            // With 5 visible children and ButtonsInRow 2, this gives 5 / 2 = 2 rows. The
            // remainder 1 adds a third row. A single child gives 0 rows, which is raised to 1.
            var rowCount = (Children.Count - hiddenChildrenCount) / ButtonsInRow;
            if (rowCount == 0)
            {
                rowCount++;
            }
            else if ((Children.Count - hiddenChildrenCount) % ButtonsInRow > 0)
            {
                rowCount++;
            }

            // Every cell gets an equal share: the width is split over ButtonsInRow columns and the
            // height over the rows, and an infinite dimension stays infinite.
            var childWidth = constraint.Width / ButtonsInRow;
            var childHeight = constraint.Height / rowCount;
            var childConstraint = new Size(childWidth, childHeight);
            var maxWidth = 0.0;
            var maxHeight = 0.0;
            var desireWidth = 0.0;
            var desireHeight = 0.0;
            // Collapsed children are measured too and report no size, so only visible ones affect
            // the maxima.
            foreach (StateItem child in Children)
            {
                child.Measure(childConstraint);
                maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
            }

            // The result is the largest child times the grid size. With 3 visible children, 2 per
            // row and a largest child of 40 by 20, the result is 80 by 40. The width always counts
            // ButtonsInRow columns, even when fewer children are visible.
            desireWidth = maxWidth * ButtonsInRow;
            desireHeight = maxHeight * rowCount;

            return new Size(desireWidth, desireHeight);
        }

        protected override int VisualChildrenCount => Children.Count;

        /// <summary>
        /// Places visible children left to right in equal cells and starts a new row after
        /// ButtonsInRow of them. Then it returns the full bounds.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (!Children.Any())
            {
                return arrangeBounds;
            }

            var hiddenChildrenCount = Children.Count(x => x.Visibility == Visibility.Collapsed);
            var rowCount = (Children.Count - hiddenChildrenCount) / ButtonsInRow;
            if (rowCount == 0)
            {
                rowCount++;
            }
            else if ((Children.Count - hiddenChildrenCount) % ButtonsInRow > 0)
            {
                rowCount++;
            }

            var itemWidth = arrangeBounds.Width / ButtonsInRow;
            var itemHeight = arrangeBounds.Height / rowCount;
            var childConstraint = new Size(itemWidth, itemHeight);
            var top = 0.0;
            var left = 0.0;
            var columnCount = 0;

            foreach (StateItem child in Children)
            {
                // The wrap check runs before a child is placed, so a new row starts only when
                // another child follows a full row.
                if (columnCount >= ButtonsInRow)
                {
                    top += itemHeight;
                    left = 0;
                    columnCount = 0;
                }

                // A collapsed child uses up no column slot, and left does not advance past it.
                if (child.Visibility != Visibility.Collapsed)
                {
                    columnCount++;
                    // These are local values, so they override any Width or Height that ItemStyle
                    // sets on the item.
                    child.Width = itemWidth;
                    child.Height = itemHeight;
                    var childLocation = new Point(left, top);
                    var childFinalRectangle = new Rect(childLocation, childConstraint);
                    child.Arrange(childFinalRectangle);
                    left += itemWidth;
                }
                else
                {
                    // Arranged with zero width at the current position, so it takes no space in
                    // the grid.
                    child.Width = itemWidth;
                    child.Arrange(new Rect(new Point(left, top), new Size(0, itemHeight)));
                }
            }

            return arrangeBounds;
        }
    }
}
