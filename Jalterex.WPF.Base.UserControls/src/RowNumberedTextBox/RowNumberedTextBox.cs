/*
 * Provides a templated WPF control that shows a one-column list of text values in a DataGrid with
 * 1-based row headers, plus CSV import and export buttons. OnApplyTemplate looks up the named
 * template parts, and assigning the grid wires its events and builds the single bound column from
 * the property values current at that moment. Cell edits are checked by the binding's validation
 * rules, and failing rows are tracked so the ItemsSource binding can be flagged invalid. A paste,
 * from Ctrl+V or from import, parses the clipboard, validates every line that will land between
 * the lowest selected row and the last item, then writes all of them or none. Export copies the
 * whole grid as CSV through the clipboard into a file the user picks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using Jalterex.WPF.Base.Localization;
using Jalterex.WPF.Base.Converters;
using Jalterex.WPF.Base.Extras;
using Jalterex.WPF.Base.Providers;
using Jalterex.WPF.Base.Utils;

namespace Jalterex.WPF.Base.UserControls.RowNumberedTextBox
{
    /// <summary>
    /// The three names must match the x:Name values in the control template; OnApplyTemplate looks
    /// them up, and a part that is not found leaves its property null.
    /// </summary>
    [TemplatePart(Name = "DataGrid", Type = typeof(DataGrid))]
    [TemplatePart(Name = "Import", Type = typeof(Button))]
    [TemplatePart(Name = "Export", Type = typeof(Button))]
    public class RowNumberedTextBox : Control
    {
        /// <summary>
        /// Defaults to Visible; VisibilityChanged runs its clearing only when the old value was
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty VisibilityStatusProperty
            = DependencyProperty.Register("VisibilityStatus", typeof(Visibility), typeof(RowNumberedTextBox),
                new PropertyMetadata(Visibility.Visible, VisibilityChanged));

        /// <summary>
        /// Maximum characters per row, applied both as the editing TextBox MaxLength and in the
        /// paste check; defaults to 1, and OnMaxRowLengthChanged throws for a negative value.
        /// </summary>
        public static readonly DependencyProperty MaxRowLengthProperty
            = DependencyProperty.Register("MaxRowLength", typeof(int), typeof(RowNumberedTextBox),
                new PropertyMetadata(1, OnMaxRowLengthChanged));

        public static readonly DependencyProperty IsReadOnlyProperty
            = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(RowNumberedTextBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to 1; OnMaxRowsNumberChanged throws for a negative value.
        /// </summary>
        public static readonly DependencyProperty MaxRowsCountProperty
            = DependencyProperty.Register("MaxRowsCount", typeof(int), typeof(RowNumberedTextBox),
                new PropertyMetadata(1, OnMaxRowsNumberChanged));

        /// <summary>
        /// Property of each item that the column edits. The column treats null or empty as the item
        /// itself (path "."), while paste and clearing use IsNullOrWhiteSpace for the same choice.
        /// </summary>
        public static readonly DependencyProperty ItemSourcePathProperty
            = DependencyProperty.Register("ItemSourcePath", typeof(string), typeof(RowNumberedTextBox),
            new PropertyMetadata());

        /// <summary>
        /// Two-way by default so the bound collection flows back to the source; the grid receives
        /// this value only when DataGridElement is assigned, because no change callback pushes
        /// later values.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register("ItemsSource",
                                          typeof(IEnumerable<object>),
                                          typeof(RowNumberedTextBox),
                                          new FrameworkPropertyMetadata
                                          {
                                              BindsTwoWayByDefault = true,
                                              DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                          });

        /// <summary>
        /// When non-empty, the column binding converts through the shared MaskConverter and pasted
        /// values go through its ConvertBack.
        /// </summary>
        public static readonly DependencyProperty MaskProperty
            = DependencyProperty.Register("Mask",
                typeof(string),
                typeof(RowNumberedTextBox),
                new PropertyMetadata { });

        /// <summary>
        /// The rules are copied into the column binding when the grid is assigned, and they are
        /// also run directly on each pasted line.
        /// </summary>
        public static readonly DependencyProperty ValidationRulesProperty
            = DependencyProperty.Register("ValidationRules",
            typeof(ObservableCollection<ValidationRule>),
            typeof(RowNumberedTextBox),
            new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        /// <summary>
        /// Default button texts; the button setters pass them to the language lookup along with the
        /// translation key.
        /// </summary>
        public static readonly DependencyProperty ImportButtonContentProperty
            = DependencyProperty.Register("ImportButtonContent", typeof(object), typeof(RowNumberedTextBox), new PropertyMetadata("Import CSV"));
        public static readonly DependencyProperty ExportButtonContentProperty
            = DependencyProperty.Register("ExportButtonContent", typeof(object), typeof(RowNumberedTextBox), new PropertyMetadata("Export CSV"));

        /// <summary>
        /// One converter instance shared by every control, used both by the column binding and by
        /// paste.
        /// </summary>
        private static readonly MaskConverter MaskConverter = new MaskConverter();

        /// <summary>
        /// Row indices whose last edit failed validation; while it holds any index, the ItemsSource
        /// binding stays marked invalid.
        /// </summary>
        private readonly List<int> _invalidRows = new List<int>();
        private TypeChecker _typeChecker;
        private Button _importElement;
        private Button _exportElement;
        private DataGrid _dataGridElement;

        static RowNumberedTextBox()
        {
            // Class-level registration, so every instance gets the default style and the paste
            // handlers without per-instance setup.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RowNumberedTextBox),
                new FrameworkPropertyMetadata(typeof(RowNumberedTextBox)));

            // CTRL + V is handled here.
            CommandManager.RegisterClassCommandBinding(
                typeof(RowNumberedTextBox),
                new CommandBinding(ApplicationCommands.Paste, OnExecutedPaste, OnCanExecutePaste)
            );
        }

        public RowNumberedTextBox()
        {
            // A fresh collection per instance, because a reference-type default in property
            // metadata would be one object shared by all controls.
            ValidationRules = new ObservableCollection<ValidationRule>();
            IsTabStop = true;
            _typeChecker = new TypeChecker();
        }

        public DataGrid DataGridElement
        {
            get => _dataGridElement;
            set
            {
                // Detach from a previous grid so that re-applying the template leaves no handlers
                // on the old grid.
                if (_dataGridElement != null)
                {
                    _dataGridElement.LoadingRow -= DataGrid_LoadingRow;
                    _dataGridElement.PreviewKeyDown -= DataGridElement_PreviewKeyDown;
                    _dataGridElement.CellEditEnding -= DataGridElement_CellEditEnding;
                }
                _dataGridElement = value;
                if (_dataGridElement != null)
                {
                    _dataGridElement.LoadingRow += DataGrid_LoadingRow;
                    _dataGridElement.PreviewKeyDown += DataGridElement_PreviewKeyDown;
                    _dataGridElement.CellEditEnding += DataGridElement_CellEditEnding;
                    // IsReadOnly, MaxRowLength, Mask, ValidationRules and ItemsSource are read
                    // once here; later changes to them do not reach this grid or column.
                    _dataGridElement.ItemsSource = ItemsSource;
                    DataGridTextColumn column = new DataGridTextColumn();
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    column.IsReadOnly = this.IsReadOnly;
                    column.EditingElementStyle = new Style(typeof(TextBox))
                    {
                        Setters = { new Setter(TextBox.MaxLengthProperty, MaxRowLength) }
                    };

                    // Path "." binds each cell to the item itself, which suits a list of plain
                    // strings; otherwise it binds to the named property of each item.
                    Binding binding = new Binding(string.IsNullOrEmpty(ItemSourcePath) ? "." : ItemSourcePath)
                    {
                        Mode = BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                        NotifyOnSourceUpdated = true,
                        NotifyOnTargetUpdated = true,
                        NotifyOnValidationError = true,
                        Converter = string.IsNullOrEmpty(Mask) ? null : MaskConverter
                    };

                    foreach (var validation in ValidationRules)
                    {
                        binding.ValidationRules.Add(validation);
                    }

                    column.Binding = binding;
                    _dataGridElement.Columns.Add(column);
                }
            }
        }

        public object ExportButtonContent
        {
            get => GetValue(ExportButtonContentProperty);
            set => SetValue(ExportButtonContentProperty, value);
        }

        public Button ExportElement
        {
            get => _exportElement;
            set
            {
                if (value != null)
                {
                    // Content is read once when the template is applied, so later changes to
                    // ExportButtonContent do not update the button.
                    value.Content = LanguageDictionary.Current.Translate("command.export_CSV", null, ExportButtonContent);
                    value.Command = new RelayCommand(OnExport);
                }
                _exportElement = value;
            }
        }

        public object ImportButtonContent
        {
            get => GetValue(ImportButtonContentProperty);
            set => SetValue(ImportButtonContentProperty, value);
        }

        public Button ImportElement
        {
            get => _importElement;
            set
            {
                // Skips the work when the same button is assigned again.
                if (_importElement != value)
                {
                    if (value != null)
                    {
                        value.Content = LanguageDictionary.Current.Translate("command.import_CSV", null, ImportButtonContent);
                        value.Command = new RelayCommand(OnImport);
                    }
                    _importElement = value;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public string ItemSourcePath
        {
            get { return (string)GetValue(ItemSourcePathProperty); }
            set { SetValue(ItemSourcePathProperty, value); }
        }

        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public Visibility VisibilityStatus
        {
            get => (Visibility)GetValue(VisibilityStatusProperty);
            set => SetValue(VisibilityStatusProperty, value);
        }

        public int MaxRowLength
        {
            get { return (int)GetValue(MaxRowLengthProperty); }
            set { SetValue(MaxRowLengthProperty, value); }
        }

        public int MaxRowsCount
        {
            get { return (int)GetValue(MaxRowsCountProperty); }
            set { SetValue(MaxRowsCountProperty, value); }
        }

        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        public ObservableCollection<ValidationRule> ValidationRules
        {
            get { return (ObservableCollection<ValidationRule>)GetValue(ValidationRulesProperty); }
            set { SetValue(ValidationRulesProperty, value); }
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is 0-based, so the first row shows "1".
            var index = e.Row.GetIndex() + 1;
            e.Row.Header = index.ToString();
        }

        private void DataGridElement_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Index of the edited row, used as the key in _invalidRows.
            var index = e.Row.GetIndex();

            // A failing edit cancels the commit, which keeps the cell in edit mode with the
            // rejected text, and flags this control's ItemsSource binding so Validation.HasError
            // is visible from outside.
            if (Validation.GetHasError(e.EditingElement))
            {
                var bindingExpression = BindingOperations.GetBindingExpression(this, ItemsSourceProperty);

                if (bindingExpression != null)
                {
                    // An error with an empty message is enough to set Validation.HasError on the
                    // ItemsSource binding.
                    Validation.MarkInvalid(bindingExpression,
                        new ValidationError(new DataErrorValidationRule(), string.Empty));
                }

                // Duplicates are avoided so that one successful edit of the row removes it
                // completely.
                if (_invalidRows.Contains(index) == false)
                    _invalidRows.Add(index);

                e.Cancel = true;
            }
            // If there is no error and an invalid value was stored, clear the invalid value.
            else if (_invalidRows.Contains(index))
            {
                _invalidRows.Remove(index);

                // The binding is cleared only after the last invalid row is fixed; for example,
                // with rows 2 and 5 invalid, fixing row 2 leaves the flag set until row 5 is fixed
                // too.
                if (_invalidRows.Count == 0)
                {
                    var bindingExpression = BindingOperations.GetBindingExpression(this, ItemsSourceProperty);
                    if (bindingExpression != null)
                    {
                        Validation.ClearInvalid(bindingExpression);
                    }
                }
            }
        }

        private void DataGridElement_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Up commits and moves to the previous row; at index 0 the key is left for the
                // DataGrid's default handling.
                var selectedIndex = DataGridElement.Items.IndexOf(DataGridElement.CurrentItem);
                if (selectedIndex > 0)
                {
                    CommitCellEdit(selectedIndex - 1);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Down)
            {
                var selectedIndex = DataGridElement.Items.IndexOf(DataGridElement.CurrentItem);
                // Down is handled only below Count - 2: with 5 items, indices 0 to 2 move here,
                // while 3 and 4 fall to the DataGrid. If CurrentItem is not found, IndexOf gives
                // -1 and, with at least 2 items, the move goes to row 0.
                if (selectedIndex < DataGridElement.Items.Count - 2)
                {
                    CommitCellEdit(selectedIndex + 1);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Commits first so the edited text is pushed through the binding and CellEditEnding runs,
        /// then makes the target row's only cell both current and the sole selection.
        /// </summary>
        private void CommitCellEdit(int selectedIndex)
        {
            DataGridElement.CommitEdit();
            DataGridElement.CurrentCell = new DataGridCellInfo(DataGridElement.Items[selectedIndex], DataGridElement.Columns[0]);
            DataGridElement.SelectedCells.Clear();
            DataGridElement.SelectedCells.Add(DataGridElement.CurrentCell);
        }

        public override void OnApplyTemplate()
        {
            DataGridElement = GetTemplateChild("DataGrid") as DataGrid;
            ImportElement = GetTemplateChild("Import") as Button;
            ExportElement = GetTemplateChild("Export") as Button;

            // Buttons are hidden when IsReadOnly is true at template time; later changes to
            // IsReadOnly do not update them.
            if (ImportElement != null)
                ImportElement.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;

            if (ExportElement != null)
                ExportElement.Visibility = IsReadOnly ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void OnCanExecutePaste(object target, CanExecuteRoutedEventArgs args)
        {
            ((RowNumberedTextBox)target).OnCanExecutePaste(args);
        }

        protected virtual void OnCanExecutePaste(CanExecuteRoutedEventArgs args)
        {
            // Paste is enabled only when the grid has a current item and the clipboard helper
            // reports pasteable content; marking it handled stops the query from routing further.
            args.CanExecute = this.DataGridElement?.CurrentCell.Item != null && ClipboardHelper.CanPaste();
            args.Handled = true;
        }

        private static void OnExecutedPaste(object target, ExecutedRoutedEventArgs args)
        {
            ((RowNumberedTextBox)target).OnExecutedPaste(args);
        }

        /// <summary>
        /// Pastes data from the clipboard.
        /// </summary>
        protected virtual void OnExecutedPaste(ExecutedRoutedEventArgs args)
        {
            // Times the whole paste for the trace output at the end.
            var sw = Stopwatch.StartNew();

            var data = ClipboardHelper.ParseClipboardData();

            if (data == null) return;
            // Each early return below leaves the items untouched: no parsed data, no rows, no
            // selection, or an empty or non-IList source.
            if ((DataGridElement?.Items?.Count ?? 0) == 0) return;

            var selectedCells = DataGridElement.SelectedCells;
            if (selectedCells == null || selectedCells.Count == 0) return;

            var itemsSource = DataGridElement.ItemsSource as IList;
            if ((itemsSource?.Count ?? 0) == 0) return;

            var minItemIndex = selectedCells.Select(x => itemsSource.IndexOf(x.Item)).Min();
            var maxItemIndex = itemsSource.Count - 1;

            if (maxItemIndex < minItemIndex) return;

            // Whitespace or missing ItemSourcePath means the list holds the values themselves;
            // otherwise a named property is set on each item.
            if (string.IsNullOrWhiteSpace(ItemSourcePath))
            {
                InsertPastedData(data, itemsSource, minItemIndex, maxItemIndex);
            }
            else
            {
                UpdatePasterData(data, itemsSource, minItemIndex, maxItemIndex);
            }
            sw.Stop();
            Trace.WriteLine($"Paste done in {sw.Elapsed}");
        }

        /// <summary>
        /// With no ItemSourcePath the rows are the values themselves, bound with path ".", so they
        /// are replaced through the list indexer, after the same checks as on the other path.
        /// Pasting starts at the lowest selected row, and lines past the last item are ignored.
        /// </summary>
        private void InsertPastedData(List<string> data, IList itemsSource, int minItemIndex, int maxItemIndex)
        {
            if (!PastedDataIsValid(data, minItemIndex, maxItemIndex, typeof(string)))
            {
                return;
            }

            // DisableProcessing holds queued dispatcher work until the block ends, so the grid is
            // not refreshed while each row is written.
            using (this.Dispatcher.DisableProcessing())
            {
                for (int gridStartIndex = minItemIndex, i = 0; gridStartIndex <= maxItemIndex && i < data.Count; gridStartIndex++, i++)
                {
                    itemsSource[gridStartIndex] = data[i];
                }
            }
        }

        private void UpdatePasterData(List<string> data, IList itemsSource, int minItemIndex, int maxItemIndex)
        {
            // The property descriptor is taken from the first target item and used for every item
            // in the window; its PropertyType drives the conversion check.
            var propertyDescriptor = TypeDescriptor.GetProperties(itemsSource[minItemIndex])[ItemSourcePath];

            if (!PastedDataIsValid(data, minItemIndex, maxItemIndex, propertyDescriptor.PropertyType))
            {
                return;
            }

            using (this.Dispatcher.DisableProcessing())
            {
                for (int gridStartIndex = minItemIndex, i = 0; gridStartIndex <= maxItemIndex && i < data.Count; gridStartIndex++, i++)
                {
                    var text = data[i];
                    // Text is converted in invariant form; with a mask, the converted value also
                    // goes through ConvertBack before it is stored.
                    var value = propertyDescriptor.Converter?.ConvertFromInvariantString(text);
                    propertyDescriptor.SetValue(itemsSource[gridStartIndex],
                        string.IsNullOrEmpty(Mask) ? value : MaskConverter.ConvertBack(value, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Walks exactly the same window as the write loops and stops at the first failing line, so
        /// a paste is all or nothing. Reported rows are 1-based: starting at item 2, a failure on
        /// the second line reports row 4, matching its header.
        /// </summary>
        private bool PastedDataIsValid(IList<string> pastedData, int gridStartIndex, int gridEndIndex, Type destinationType)
        {
            for (int i = 0; gridStartIndex <= gridEndIndex && i < pastedData.Count; gridStartIndex++, i++)
            {
                var data = pastedData[i];

                //Check ability to convert to the destination type.
                if (!_typeChecker.CanConvert(data, destinationType))
                {
                    PasteExceptionProvider.SendPasteException($"Unable to Paste. Invalid values on row {gridStartIndex + 1}.");
                    return false;
                }

                //Check ability to paste to specified row item. 0 means no limit, as in the editor.
                if (MaxRowLength > 0 && data.Length > MaxRowLength)
                {
                    PasteExceptionProvider.SendPasteException($"Unable to Paste. Invalid values on row {gridStartIndex + 1}.");
                    return false;
                }

                if (ValidationRules != null &&
                    ValidationRules.Any(x => !x.Validate(data, System.Globalization.CultureInfo.CurrentCulture).IsValid))
                {
                    PasteExceptionProvider.SendPasteException($"Unable to Paste. Invalid values on row {gridStartIndex + 1}.");
                    return false;
                }
            }
            return true;
        }

        private void OnExport()
        {
            DebugOutput.WriteLine("Export");
            // The dialog opens in the application's base directory and offers only .csv files.
            var saveFileDialog = new SaveFileDialog()
            {
                InitialDirectory = AppDomain.CurrentDomain.BaseDirectory,
                Filter = "CSV (*.csv)|*.csv"
            };
            var result = saveFileDialog.ShowDialog();

            // A cancelled or closed dialog returns null or false and exports nothing.
            if (result == null || !result.Value)
                return;

            // The grid's own copy command produces the CSV, so all cells are selected and the
            // header excluded just for the copy; this replaces the user's clipboard contents.
            DataGridElement.SelectAllCells();
            DataGridElement.ClipboardCopyMode = DataGridClipboardCopyMode.ExcludeHeader;
            ApplicationCommands.Copy.Execute(null, DataGridElement);
            DataGridElement.UnselectAllCells();
            // The comma-separated clipboard format holds the copied rows.
            string result1 = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
            try
            {
                // WriteLine adds a line break after the copied text; write errors are shown in a
                // message box instead of propagating.
                var swExcel = new System.IO.StreamWriter(saveFileDialog.FileName);
                swExcel.WriteLine(result1);
                swExcel.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void OnImport()
        {
            // A grid with no rows has nowhere to paste, so import stops before showing a dialog.
            if (DataGridElement.Items.Count == 0)
                return;
            var openFileDialog = OpenFileDialogAdapter.Create(AppDomain.CurrentDomain.BaseDirectory, "CSV (*.csv)|*.csv", "Open");

            var result = openFileDialog.ShowDialog();

            if (result == null || !result.Value)
                return;

            try
            {
                string readText;
                var sr = new System.IO.StreamReader(openFileDialog.FileName);
                readText = sr.ReadToEnd();
                sr.Close();
                // Making the first cell the only selection sets the paste start to item 0.
                DataGridElement.CurrentCell = new DataGridCellInfo(DataGridElement.Items[0], DataGridElement.Columns[0]);
                DataGridElement.SelectedCells.Clear();
                DataGridElement.SelectedCells.Add(DataGridElement.CurrentCell);
                // The file text replaces the clipboard as CSV, so the import goes through the same
                // parse, validation and write steps as a keyboard paste.
                Clipboard.SetData(DataFormats.CommaSeparatedValue, readText);
                // Executed on the grid, the routed command travels up to this control's
                // class-level paste binding.
                ApplicationCommands.Paste.Execute(null, DataGridElement);
            }
            catch (Exception ex)
            {
                // File reading errors and exceptions from the paste are shown in a message box.
                MessageBox.Show(ex.Message);
            }
        }

        private static void OnMaxRowLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The check runs after the value has changed, and the exception reaches the code that
            // set the property.
            if ((int)e.NewValue < 0)
                throw new ArgumentOutOfRangeException(nameof(MaxRowLength), e.NewValue, "Value can't be less then zero");
        }

        private static void OnMaxRowsNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Same check as for MaxRowLength, applied to MaxRowsCount.
            if ((int)e.NewValue < 0)
                throw new ArgumentOutOfRangeException(nameof(MaxRowsCount), e.NewValue, "Value can't be less then zero");
        }

        /// <summary>
        /// Any change away from Visible empties each row. ClearDataGrid writes "" into the
        /// ItemSourcePath property of every item or, with no ItemSourcePath, in place of each value.
        /// </summary>
        private static void VisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((Visibility)e.OldValue == Visibility.Visible)
            {
                if (d is RowNumberedTextBox text)
                {
                    text.ClearDataGrid();
                }
            }
        }

        private void ClearDataGrid()
        {
            // Returns when no template grid exists yet, since there are no rows to clear.
            if (DataGridElement == null)
            {
                return;
            }

            if (ItemsSource == null)
            {
                return;
            }
            var itemsSource = DataGridElement.ItemsSource as IList;
            // Writes "" into each row, so a property named by ItemSourcePath must accept a string
            // value.
            for (int index = 0; index < (itemsSource?.Count ?? 0); index++)
            {
                if (string.IsNullOrWhiteSpace(ItemSourcePath))
                    itemsSource[index] = "";
                else
                    TypeDescriptor.GetProperties(itemsSource[index])[ItemSourcePath].SetValue(itemsSource[index], "");
            }
        }
    }
}
