/*
 * Shows a list of strings as editable text boxes in a list box, with multi-item selection,
 * clipboard copy and paste. Assigning ItemsSource rebuilds an inner collection of TextWrapper
 * objects, each holding one string and its position. The list box displays those wrappers, and a
 * change raised by a wrapper is written back into ItemsSource at that position. Mouse commands and
 * the preview key handler drive selection, and OnCopy and OnPaste read and write the selected
 * wrappers in selection order. Validation rules set on the control are added to each input box's
 * binding as the box loads.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Jalterex.WPF.Base.Localization;
using Jalterex.WPF.Base.Utils;

namespace Jalterex.WPF.Base.UserControls.MultiRowTextBox
{
    /// <summary>
    /// Interaction logic for MultiRowTextBox.xaml
    /// </summary>
    public partial class MultiRowTextBox
    {
        /// <summary>
        /// Rules in this collection are added to each input box's binding only when that box loads,
        /// so rules added later reach a box the next time it loads.
        /// </summary>
        public static readonly DependencyProperty ValidationRulesProperty =
            DependencyProperty.Register("ValidationRules", typeof(Collection<ValidationRule>), typeof(MultiRowTextBox), new PropertyMetadata(new Collection<ValidationRule>()));

        /// <summary>
        /// Holds the caller's strings. A new list replaces all wrappers, while edits made in the
        /// boxes are written back into this same list by index instead of assigning a new list.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<string>), typeof(MultiRowTextBox),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(MultiRowTextBox),
                new FrameworkPropertyMetadata(Orientation.Vertical)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(int), typeof(MultiRowTextBox), new UIPropertyMetadata(0));

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(int), typeof(MultiRowTextBox), new UIPropertyMetadata(0));

        /// <summary>
        /// Zero means no limit when pasting; negative values are rejected by OnMaxLengthChanged.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(MultiRowTextBox),
                new PropertyMetadata(0, OnMaxLengthChanged));

        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register("LabelStyle", typeof(Style), typeof(MultiRowTextBox), new PropertyMetadata(null));

        public static readonly DependencyProperty TextBoxStyleProperty =
            DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(MultiRowTextBox), new PropertyMetadata(null));

        public MultiRowTextBox()
        {
            InitializeComponent();
            // Each control gets its own rules, since the metadata default is shared by every
            // instance.
            ValidationRules = new Collection<ValidationRule>();
            // The wrappers the list box works with; subscribing here makes each wrapper added
            // later forward its edits to ItemsSource.
            ObservableCollection = new ObservableCollection<TextWrapper>();
            ObservableCollection.CollectionChanged += (OnCollectionChanged);
            Copy = new RelayCommand(OnCopy);
            Paste = new RelayCommand(OnPaste);
            // Takes the clicked item as its parameter, which OnMouseDown treats as a TextWrapper.
            MouseDown = new RelayCommand<object>(OnMouseDown);
        }
        #region RelayCommands

        private void OnMouseDown(object sender)
        {
            // Ctrl-click adds the item to the current selection and keeps the others selected.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ListBox.SelectedItems.Add(sender);
                return;
            }

            TextWrapper currentWrapper = sender as TextWrapper;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                // The anchor of a Shift range is the last item in SelectedItems; with nothing
                // selected the click just selects the item.
                object previousItem = ListBox.SelectedItems.Count > 0 ? ListBox.SelectedItems[ListBox.SelectedItems.Count - 1] : null;
                if (previousItem == null)
                {
                    ListBox.SelectedItems.Add(sender);
                    return;
                }
                ListBox.UnselectAll();
                TextWrapper previousWrapper = previousItem as TextWrapper;

                // The range is inclusive in both directions: anchor Index 2 and clicked Index 5,
                // or the reverse, select items 2, 3, 4 and 5. Because they are added in ascending
                // order, the item with the highest index becomes the anchor of the next
                // Shift-click.
                var min = Math.Min(previousWrapper.Index, currentWrapper.Index);
                var max = Math.Max(previousWrapper.Index, currentWrapper.Index);

                for (int i = min; i < max + 1; i++)
                {
                    ListBox.SelectedItems.Add(ObservableCollection[i]);
                }

                return;
            }

            // A plain click replaces the selection; this relies on each wrapper's Index matching
            // its position in the wrapper list, which OnItemsSourceChanged sets up.
            ListBox.SelectedIndex = currentWrapper.Index;
        }

        private void OnCopy()
        {
            StringBuilder builder = new StringBuilder();
            // Texts are written in selection order, each followed by a line break, so items "a"
            // and "b" give "a", a line break, "b" and a final line break.
            foreach (TextWrapper item in ListBox.SelectedItems)
            {
                builder.AppendLine(item.Text);
            }

            Clipboard.SetDataObject(builder.ToString());
        }

        private void OnPaste()
        {
            string text;
            var dataObject = Clipboard.GetDataObject();

            if (dataObject == null)
            {
                return;
            }

            // Only text content is pasted; any other clipboard format leaves the items unchanged.
            if (dataObject.GetDataPresent(DataFormats.Text))
            {
                text = (string)dataObject.GetData(DataFormats.Text);
            }
            else
            {
                return;
            }

            // Splitting on either character with empty entries removed treats CRLF, CR and LF
            // alike, but also drops blank lines, so a blank line between "a" and "b" is skipped
            // and only two rows are pasted.
            var rows = text.Split(new[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            
            IList selecedItems = ListBox.SelectedItems;
            var nRow = 0;
            var lastRow = 0;
            // Rows go to selected items in selection order. The row counter advances for every
            // selected item, surplus rows are ignored and surplus items keep their text.
            foreach (var item in selecedItems)
            {
                var cell = (TextWrapper)item;
                var givenCell = ObservableCollection.FirstOrDefault(x => x == cell);
                if (givenCell != null && nRow < rows.Length)
                {
                    // With a MaxLength of 5, "abcdefg" becomes "abcde"; a row of exactly 5
                    // characters takes the Substring branch and stays whole.
                    givenCell.Text = MaxLength == 0 || rows[nRow].Length < MaxLength
                                        ? rows[nRow]
                                        : rows[nRow].Substring(0, MaxLength);
                    var index = ObservableCollection.IndexOf(givenCell);
                    if (index > lastRow)
                    {
                        lastRow = index;
                    }
                    // The item's InputTextBox is found through the named TemplateGrid in its
                    // template, and its binding is pushed to its source so the binding's
                    // validation rules run after the paste.
                    var presenter = Helpers.FindVisualChild<ContentPresenter>(ListBox.ItemContainerGenerator.ContainerFromItem(givenCell) as ListBoxItem);
                    var grid = presenter.ContentTemplate.FindName("TemplateGrid", presenter) as Grid;
                    var textBox = grid.FindName("InputTextBox") as TextBox;
                    var bindingExpression = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                    bindingExpression.UpdateSource();
                }
                nRow++;
            }
        }

        public RelayCommand<object> MouseDown { get; private set; }

        public RelayCommand Copy { get; private set; }

        public RelayCommand Paste { get; private set; }
        #endregion

        #region Collection Methods

        // Triggers while adding and removing new observable collection item
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change the edit subscriptions; other actions leave them as they
            // are.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object newItem in e.NewItems)
                    {
                        ((TextWrapper)newItem).PropertyChanged += (newItem_PropertyChanged);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        ((TextWrapper)oldItem).PropertyChanged -= (newItem_PropertyChanged);
                    }
                    break;
            }

            // This renders and refreshes collection while adding and removing items
            this.InvalidateVisual();
        }
        
        public Collection<ValidationRule> ValidationRules
        {
            get { return (Collection<ValidationRule>)GetValue(ValidationRulesProperty); }
            set { SetValue(ValidationRulesProperty, value); }
        }

        #endregion
        #region Dependency Properties

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null list leaves the current wrappers in place.
            if (e.NewValue == null)
            {
                return;
            }
            
            var currentItem = d as MultiRowTextBox;
            if (currentItem == null)
            {
                return;
            }

            // The wrappers of a previous list are removed first, one by one so that their edit
            // subscriptions are dropped, and cannot write into the new list.
            while (currentItem.ObservableCollection.Count > 0)
            {
                currentItem.ObservableCollection.RemoveAt(0);
            }

            // Each wrapper records its position, so ["x", "y"] becomes wrappers ("x", 0) and ("y",
            // 1); that number is the index newItem_PropertyChanged writes back to.
            var index = 0;
            var observableObject = e.NewValue as ObservableCollection<string>;
            foreach (var item in observableObject)
            {
                currentItem.ObservableCollection.Add(new TextWrapper(item.ToString(), index));
                index++;
            }
            // The inner list box's ItemsSource binding is refreshed in both directions so it picks
            // up the rebuilt wrappers.
            BindingExpression bindingExpression = BindingOperations.GetBindingExpression(currentItem.ListBox, ItemsControl.ItemsSourceProperty);
            bindingExpression.UpdateTarget();
            bindingExpression.UpdateSource();
        }

        /// <summary>
        /// Runs for any property change a wrapper raises and copies its Text into ItemsSource at
        /// its Index. Replacing an element of the same list does not change the dependency
        /// property, so OnItemsSourceChanged is not called and wrappers are not rebuilt on each
        /// edit.
        /// </summary>
        private void newItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var textBoxItem = sender as TextWrapper;
            if (textBoxItem == null)
            {
                return;
            }

            ItemsSource[textBoxItem.Index] = textBoxItem.Text;
        }

        public ObservableCollection<string> ItemsSource
        {
            get { return (ObservableCollection<string>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        private static void OnMaxLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A negative value throws ArgumentOutOfRangeException from the assignment that set it.
            if ((int)e.NewValue < 0)
            {
                throw new ArgumentOutOfRangeException("MaxLength", e.NewValue, "Value can't be less then zero");
            }
        }
        
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public Style LabelStyle
        {
            get
            {
                return (Style)this.GetValue(LabelStyleProperty);
            }
            set { SetValue(LabelStyleProperty, value); }
        }

        public Style TextBoxStyle
        {
            get
            {
                return (Style)this.GetValue(TextBoxStyleProperty);
            }
            set { SetValue(TextBoxStyleProperty, value); }
        }

        /// <summary>
        /// Created and subscribed in the constructor; OnItemsSourceChanged fills it with one
        /// wrapper per ItemsSource string.
        /// </summary>
        public ObservableCollection<TextWrapper> ObservableCollection { get; set; }

        #endregion

        #region EventHandlers

        // Shortcut keys work
        private void UIElement_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With more than one item selected, every key is marked handled, so typing into the
            // boxes is blocked and only Ctrl+C and Ctrl+V act. With one or no item selected, keys
            // reach the text box as usual.
            if (ListBox.SelectedItems.Count > 1)
            {
                e.Handled = true;
                if ((e.Key == Key.C))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        OnCopy();
                        return;
                    }
                }
                if ((e.Key == Key.V))
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        OnPaste();
                    }
                }
            }
        }

        // Adds the validation rules to the TextBox binding and revalidates it
        private void InputTextBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            var inputTextBox = sender as TextBox;
            Binding binding = BindingOperations.GetBinding(inputTextBox, TextBox.TextProperty);

            // Rules are added to each box's binding when it loads, once each, since Loaded fires
            // again when the box re-enters the visual tree. Updating the source right away shows
            // validation errors before the user types.
            foreach (ValidationRule rule in ValidationRules)
            {
                if (!binding.ValidationRules.Contains(rule))
                {
                    binding.ValidationRules.Add(rule);
                }

                // The source update sits inside the loop, so it runs once per rule and not at all
                // when the collection is empty.
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(inputTextBox, TextBox.TextProperty);
                bindingExpression.UpdateSource();
            }
        }

        // Selects all when focused with Tab
        private void InputTextBox_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Key state is read when focus arrives, so Shift+Tab also selects all, while focus
            // gained without Tab held down leaves the selection unchanged.
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                ((TextBox)sender).SelectAll();
            }
        }

        #endregion
    }
}
