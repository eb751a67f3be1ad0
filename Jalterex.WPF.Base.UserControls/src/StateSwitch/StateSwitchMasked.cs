/*
 * Lays out StateItemMasked buttons in a grid of ButtonsInRow equal cells and keeps an integer
 * State whose bits say which buttons are checked. Buttons come from XAML content through IAddChild
 * or are generated from ItemsSource. Checking or unchecking a button runs CheckMask, which adds up
 * the buttons' MaskValue values and tests the sum against allowed sums parsed from the hex Mask. A
 * sum that passes is written to State; one that fails marks the buttons and the State binding
 * invalid. Setting State checks each button whose bit is set, then runs the same test once
 * OnInitialized has run.
 */
using System;
using System.Collections;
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

namespace Jalterex.WPF.Base.UserControls.StateSwitch
{
    /// <summary>
    /// XAML content placed inside the control goes to Children, and IAddChild lets the parser add
    /// each element through AddChild.
    /// </summary>
    [ContentProperty("Children")]
    [DefaultProperty("Children")]
    public class StateSwitchMasked : Control, IAddChild
    {
        /// <summary>
        /// No default value is given, so each instance creates its own collection in the
        /// constructor rather than sharing one.
        /// </summary>
        public static readonly DependencyProperty ChildrenProperty =
            DependencyProperty.Register("Children", typeof(ChildrenMaskedCollection), typeof(StateSwitchMasked), new FrameworkPropertyMetadata());
        
        /// <summary>
        /// Columns per row, default 2; MeasureOverride and ArrangeOverride divide by it with
        /// integer arithmetic, so zero throws DivideByZeroException.
        /// </summary>
        public static readonly DependencyProperty ButtonsInRowProperty =
            DependencyProperty.Register("ButtonsInRow", typeof(int), typeof(StateSwitchMasked), new FrameworkPropertyMetadata(2)
                                                                                                 {
                                                                                                     BindsTwoWayByDefault = true,
                                                                                                     DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                                 });

        /// <summary>
        /// Dot-separated property path giving each ItemsSource item's state index; it is read only
        /// while buttons are generated, so it must be set before ItemsSource.
        /// </summary>
        public static readonly DependencyProperty ItemStatePathProperty =
            DependencyProperty.Register("ItemStatePath", typeof(string), typeof(StateSwitchMasked), new FrameworkPropertyMetadata
                                                                                                    {
                                                                                                        BindsTwoWayByDefault = true,
                                                                                                        DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                                    });
        
        /// <summary>
        /// Dot-separated property path whose value, as text, becomes each generated button's
        /// content; read only during generation.
        /// </summary>
        public static readonly DependencyProperty ItemContentPathProperty =
            DependencyProperty.Register("ItemContentPath", typeof(string), typeof(StateSwitchMasked), new FrameworkPropertyMetadata
                                                                                                       {
                                                                                                           BindsTwoWayByDefault = true,
                                                                                                           DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                                       });
        
        /// <summary>
        /// Pushed onto every existing button when set to a non-null value and given to buttons
        /// generated from ItemsSource; null leaves current styles in place.
        /// </summary>
        public static readonly DependencyProperty ItemStyleProperty =
            DependencyProperty.Register("ItemStyle", typeof(Style), typeof(StateSwitchMasked), new FrameworkPropertyMetadata(OnItemStylePropertyChanged)
                                                                                             {
                                                                                                 BindsTwoWayByDefault = true,
                                                                                                 DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                             });
        
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(StateSwitchMasked), new UIPropertyMetadata(null, OnItemTemplateChanged));
        
        /// <summary>
        /// Setting a non-empty sequence replaces all buttons with one per item. Sequences of
        /// reference types fit this type through covariance; sequences of value types such as
        /// List&lt;int&gt; do not.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<object>), typeof(StateSwitchMasked), new FrameworkPropertyMetadata(OnItemsSourceSet)
                                                                                                                {
                                                                                                                    BindsTwoWayByDefault = true,
                                                                                                                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                                                });

        /// <summary>
        /// Bit field of the checked buttons: bit n set means the button whose State is n is
        /// checked. CheckMask writes the accepted MaskValue sum back here.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(int), typeof(StateSwitchMasked), new FrameworkPropertyMetadata(OnStatePropertyChanged)
                                                                                         {
                                                                                             BindsTwoWayByDefault = true,
                                                                                             DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                         });
        
        /// <summary>
        /// Hex text naming the allowed sums: bit n of the hex number set means sum n is allowed.
        /// "00" clears every restriction; null or empty text returns before the clear and keeps the
        /// previous list.
        /// </summary>
        public static readonly DependencyProperty MaskProperty =
            DependencyProperty.Register("Mask", typeof(string), typeof(StateSwitchMasked), new FrameworkPropertyMetadata(OnMaskSet)
                                                                                           {
                                                                                               BindsTwoWayByDefault = true,
                                                                                               DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                           });

        /// <summary>
        /// Stays false until OnInitialized finishes; until then State changes update the check
        /// marks but skip CheckMask, so values set while XAML loads are not validated or written
        /// back.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Allowed sums parsed from Mask; while empty, CheckMask accepts any sum.
        /// </summary>
        private readonly List<long> _maskIndexes = new List<long>();

        public StateSwitchMasked()
        {
            _initialized = false;

            Children = new ChildrenMaskedCollection();
            Children.CollectionChanged += OnChildrenCollectionChanged;
            // Picks up an implicit style keyed by the StateItemMasked type if one is in reach;
            // when none is found the null result is ignored by OnItemStylePropertyChanged.
            ItemStyle = TryFindResource(typeof(StateItemMasked)) as Style;
        }

        /// <summary>
        /// Added buttons become logical and visual children, so they render and take part in
        /// layout, and get Checked and Unchecked handlers that run CheckMask; removed buttons leave
        /// both trees and are unsubscribed.
        /// </summary>
        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Visual newChild in e.NewItems)
                    {
                        AddLogicalChild(newChild);
                        AddVisualChild(newChild);

                        if (newChild is StateItemMasked child)
                        {
                            child.Checked += StateItem_Checked;
                            child.Unchecked += StateItem_Unchecked;
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Visual newChild in e.OldItems)
                    {
                        RemoveLogicalChild(newChild);
                        RemoveVisualChild(newChild);

                        if (newChild is StateItemMasked child)
                        {
                            child.Checked -= StateItem_Checked;
                            child.Unchecked -= StateItem_Unchecked;
                        }
                    }
                    
                    break;
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Validates the current check marks against Mask and, when they pass, writes their
        /// MaskValue sum to State. Example: a sum of 5 with Mask "0B" (allowed 0, 1 and 3) sets
        /// every button's IsValidState to false and puts an error on the State binding; a sum of 3
        /// clears the error and sets State to 3.
        /// </summary>
        private void CheckMask()
        {
            // Null when State is not bound, in which case only the buttons' IsValidState flags
            // change.
            var bindingExpression = BindingOperations.GetBindingExpression(this, StateProperty);
            // A collapsed switch neither validates nor changes State.
            if (Visibility == Visibility.Collapsed)
            {
                return;
            }

            int sum = (int) Children.Sum(child => child.MaskValue);
            if (_maskIndexes.Count > 0 && !_maskIndexes.Contains(sum))
            {
                foreach (StateItemMasked child in Children)
                {
                    child.IsValidState = false;
                }

                if (bindingExpression != null)
                {
                    // The error is attached to the State binding, so Validation.HasError and any
                    // error template on this control react to it.
                    Validation.MarkInvalid(bindingExpression, new ValidationError(new DataErrorValidationRule(), bindingExpression));
                }

                // Returns without writing State, so State keeps the last accepted sum while the
                // buttons show the rejected combination.
                return;
            }
            
            foreach (StateItemMasked child in Children)
            {
                child.IsValidState = true;
            }

            if (bindingExpression != null)
            {
                Validation.ClearInvalid(bindingExpression);
            }

            // When the sum differs from State, OnStatePropertyChanged runs and resets the check
            // marks from the new bits.
            State = sum;
        }

        private void StateItem_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckMask();
        }

        private void StateItem_Checked(object sender, RoutedEventArgs e)
        {
            CheckMask();
        }

        /// <summary>
        /// Anything other than a StateItemMasked throws InvalidCastException.
        /// </summary>
        public void AddChild(object value)
        {
            Children.Add((StateItemMasked) value);
        }
        
        /// <summary>
        /// Text content is rejected, so only button elements may be placed inside the control.
        /// </summary>
        public void AddText(string text)
        {
            throw new NotSupportedException();
        }

        public ChildrenMaskedCollection Children
        {
            get => (ChildrenMaskedCollection) GetValue(ChildrenProperty);
            set => SetValue(ChildrenProperty, value);
        }

        public int ButtonsInRow
        {
            get => (int) GetValue(ButtonsInRowProperty);
            set => SetValue(ButtonsInRowProperty, value);
        }

        public string ItemStatePath
        {
            get => (string) GetValue(ItemStatePathProperty);
            set => SetValue(ItemStatePathProperty, value);
        }

        public string ItemContentPath
        {
            get => (string) GetValue(ItemContentPathProperty);
            set => SetValue(ItemContentPathProperty, value);
        }

        private static void OnItemStylePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitchMasked control))
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.Style = (Style) e.NewValue;
            }
        }

        public Style ItemStyle
        {
            get => (Style) GetValue(ItemStyleProperty);
            set => SetValue(ItemStyleProperty, value);
        }
        
        private static void OnItemTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitchMasked control))
            {
                return;
            }

            foreach (var child in control.Children)
            {
                child.ContentTemplate = (DataTemplate) e.NewValue;
            }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate) GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }
        
        /// <summary>
        /// Rebuilds the buttons from the sequence. Each item's state defaults to its position and
        /// its content to the item itself, unless ItemStatePath or ItemContentPath give others.
        /// Each new button takes the current ItemTemplate and ItemStyle, is checked from the
        /// matching bit of State, and goes through AddChild so the collection handler wires it up.
        /// </summary>
        private static void OnItemsSourceSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (!(d is StateSwitchMasked control))
            {
                return;
            }

            var itemsSource = (IEnumerable<object>) e.NewValue;
            
            // An empty sequence returns before Clear, as null does above, so the current buttons
            // stay.
            if (!itemsSource.Any())
            {
                return;
            }

            control.Children.Clear();
            
            int index = 0;
            foreach (var item in itemsSource)
            {
                // Without ItemStatePath the third item gets state 2. States outside 0 to 31 make
                // bits[child.State] in OnStatePropertyChanged and OnInitialized throw
                // IndexOutOfRangeException.
                int state = index;
                if (!string.IsNullOrEmpty(control.ItemStatePath))
                {
                    state = ProcessItemStates(control, state, item);
                }

                // Without ItemContentPath the item object itself becomes the content, for
                // ItemTemplate to display.
                object content = item;
                if (!string.IsNullOrEmpty(control.ItemContentPath))
                {
                    content = ProcessItemContent(control, item, content);
                }

                var child = new StateItemMasked
                            {
                                State = state,
                                Content = content,
                                ContentTemplate = control.ItemTemplate,
                                Style = control.ItemStyle,
                                // Checked when State has this button's bit set.
                                IsChecked = (control.State & (1 << state)) != 0
                            };
                control.AddChild(child);

                index++;
            }
            
            control.InvalidateMeasure();
        }

        /// <summary>
        /// Walks ItemStatePath one public property per segment. Example: path "Info.Id" on an item
        /// whose Info.Id is 3, or the text "3", gives state 3. A missing property, a null on the
        /// way or a value whose text is not an integer keeps the state passed in.
        /// </summary>
        private static int ProcessItemStates(StateSwitchMasked control, int state, object item)
        {
            var stateItems = control.ItemStatePath.Split(new[] {"."}, StringSplitOptions.RemoveEmptyEntries);
            var stateItem = item;
            foreach (var pathItem in stateItems)
            {
                var propertyInfo = stateItem?.GetType().GetProperty(pathItem);
                if (propertyInfo != null)
                {
                    stateItem = propertyInfo.GetValue(stateItem, null);
                }
                else
                {
                    stateItem = null;
                    break;
                }
            }
            if (stateItem != null && int.TryParse(stateItem.ToString(), out var stateFromItem))
            {
                state = stateFromItem;
            }

            return state;
        }

        /// <summary>
        /// Walks ItemContentPath the same way as ProcessItemStates; the value found becomes its
        /// ToString text, and any failure on the path keeps the item as content.
        /// </summary>
        private static object ProcessItemContent(StateSwitchMasked control, object item, object content)
        {
            var contentItems = control.ItemContentPath.Split(new[] {"."}, StringSplitOptions.RemoveEmptyEntries);
            var contentItem = item;
            foreach (var pathItem in contentItems)
            {
                var propertyInfo = contentItem?.GetType().GetProperty(pathItem);
                if (propertyInfo != null)
                {
                    contentItem = propertyInfo.GetValue(contentItem, null);
                }
                else
                {
                    contentItem = null;
                    break;
                }
            }

            if (contentItem != null)
            {
                content = contentItem.ToString();
            }

            return content;
        }

        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        
        /// <summary>
        /// BitConverter.GetBytes gives four bytes and BitArray reads each byte from its lowest bit,
        /// so on a little-endian machine bits[n] is bit n of the value. Example: State 5 checks the
        /// buttons whose State is 0 or 2 and unchecks the rest.
        /// </summary>
        private static void OnStatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is StateSwitchMasked control))
            {
                return;
            }

            int[] bits = new BitArray(BitConverter.GetBytes((int) e.NewValue))
                         .Cast<bool>()
                         .Select(bit => bit ? 1 : 0)
                         .ToArray();

            foreach (var child in control.Children)
            {
                child.IsChecked = bits[child.State] == 1;
            }

            // Before initialization only the check marks follow State; validation waits for
            // OnInitialized.
            if (control._initialized)
            {
                control.CheckMask();
            }
        }

        public int State
        {
            get => (int) GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        /// <summary>
        /// Each set bit of the hex number adds its position to _maskIndexes as an allowed sum.
        /// Example: "0B" is 00001011, so sums 0, 1 and 3 are allowed.
        /// </summary>
        private static void OnMaskSet(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                return;
            }
            
            if (!(d is StateSwitchMasked control))
            {
                return;
            }

            // Cleared before the "00" test, so "00" leaves no restriction, while null or empty
            // text returned above with the old list intact.
            control._maskIndexes.Clear();
            var hex = e.NewValue.ToString();
            // Every byte needs two digits. A '0' goes in front, so "B" becomes "0B" and "B01"
            // becomes "0B01".
            if ((hex.Length % 2) > 0)
            {
                hex = hex.Insert(0, "0");
            }

            if (hex == "00")
            {
                return;
            }
            
            byte[] values = StringToByteArray(hex);
            // StringToByteArray yields the most significant byte first; reversing puts the last
            // hex pair at byte 0 so BitArray positions match numeric bit positions. Example:
            // "0B01" gives bytes 01, 0B, allowing sums 0, 8, 9 and 11.
            if (BitConverter.IsLittleEndian)
            {
                values = values.Reverse().ToArray();
            }
            
            int[] bits = new BitArray(values)
                         .Cast<bool>()
                         .Select(bit => bit ? 1 : 0)
                         .ToArray();

            int index = 0;
            foreach (var state in bits)
            {
                if (state == 1)
                {
                    control._maskIndexes.Add(index);
                }
                
                index++;
            }
        }

        public string Mask
        {
            get => (string) GetValue(MaskProperty);
            set => SetValue(MaskProperty, value);
        }

        /// <summary>
        /// Syncs the buttons with the State set in XAML, validates once, then lets later State
        /// changes validate. A negative State, which has bit 31 set, skips all of this and leaves
        /// _initialized false.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (State < 0)
            {
                return;
            }

            int[] presetStates = new BitArray(BitConverter.GetBytes(State))
                                 .Cast<bool>()
                                 .Select(bit => bit ? 1 : 0)
                                 .ToArray();

            foreach (var child in Children)
            {
                child.IsChecked = presetStates[child.State] == 1;
            }

            // Runs before _initialized is set, so a State write from CheckMask here does not
            // trigger a second CheckMask through OnStatePropertyChanged.
            CheckMask();

            _initialized = true;
        }

        /// <summary>
        /// Together with VisualChildrenCount, exposes the buttons as this control's visual children
        /// in collection order; an index past the end throws.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index >= Children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return Children[index];
        }

        /// <summary>
        /// Sizes a uniform grid: each cell gets the constraint divided by columns and rows, and the
        /// result is the largest button size times the grid dimensions. Example: 5 visible buttons
        /// with ButtonsInRow 2 make 5/2 = 2 rows plus 1 for the remainder; 0 or 1 visible make 1
        /// row.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (!Children.Any())
            {
                return base.MeasureOverride(constraint);
            }

            var hiddenChildrenCount = Children.Count(child => child.Visibility == Visibility.Collapsed);
            
            var rows = (Children.Count - hiddenChildrenCount) / ButtonsInRow;
            if (rows == 0)
            {
                rows++;
            }
            else if ((Children.Count - hiddenChildrenCount) % ButtonsInRow > 0)
            {
                rows++;
            }
            
            var itemWidth = constraint.Width / ButtonsInRow;
            var itemHeight = constraint.Height / rows;
            var sizeAvailableForItem = new Size(itemWidth, itemHeight);
            
            double width = 0;
            double height = 0;

            foreach (StateItemMasked child in Children)
            {
                child.Measure(sizeAvailableForItem);

                width = Math.Max(width, child.DesiredSize.Width);
                height = Math.Max(height, child.DesiredSize.Height);
            }

            var maxWidth = width * ButtonsInRow;
            var maxHeight = height * rows;

            return new Size(maxWidth, maxHeight);
        }

        protected override int VisualChildrenCount => Children.Count;

        /// <summary>
        /// Places visible buttons left to right, ButtonsInRow per row, in equal cells and reports
        /// the full bounds as used. Example: 3 buttons, ButtonsInRow 2 and 200 by 100 give 100 by
        /// 50 cells at (0,0), (100,0) and (0,50).
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (!Children.Any())
            {
                return arrangeBounds;
            }

            var hiddenChildrenCount = Children.Count(x => x.Visibility == Visibility.Collapsed);
            
            var rows = (Children.Count - hiddenChildrenCount) / ButtonsInRow;
            if (rows == 0)
            {
                rows++;
            }
            else if ((Children.Count - hiddenChildrenCount) % ButtonsInRow > 0)
            {
                rows++;
            }
            
            var itemWidth = arrangeBounds.Width / ButtonsInRow;
            var maskItemHeight = arrangeBounds.Height / rows;
            
            var finalItemRect = new Size(itemWidth, maskItemHeight);

            double xPos = 0;
            double yPos = 0;

            int i = 0;
            foreach (StateItemMasked child in Children)
            {
                // The column counter counts visible buttons only, so a collapsed button uses up
                // no slot in its row.
                if (i >= ButtonsInRow)
                {
                    yPos += maskItemHeight;
                    xPos = 0;
                    i = 0;
                }

                if (child.Visibility != Visibility.Collapsed)
                {
                    i++;
                    // Width and Height are set as local values so each button matches its cell
                    // exactly.
                    child.Width = itemWidth;
                    child.Height = maskItemHeight;
                    var itemLocation = new Point(xPos, yPos);
                    var rect = new Rect(itemLocation, finalItemRect);
                    child.Arrange(rect);

                    xPos += itemWidth;
                }
                else
                {
                    // A collapsed button is arranged with zero width at the current spot and does
                    // not advance xPos.
                    child.Width = itemWidth;
                    child.Arrange(new Rect(new Point(xPos, yPos), new Size(0, maskItemHeight)));
                }
            }

            return arrangeBounds;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, most significant pair first: "0B01" gives
        /// 0B, 01. Needs an even length, which OnMaskSet ensures by padding; non-hex characters
        /// make Convert.ToByte throw FormatException.
        /// </summary>
        private static byte[] StringToByteArray(string hex) =>
            Enumerable.Range(0, hex.Length)
                      .Where(x => x % 2 == 0)
                      .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                      .ToArray();
    }
}
