/*
 * Two consecutive steps of a report import wizard. The depth step parses the file text with
 * CsvParser once and offers every column except the borehole column as a depth option and as a
 * candidate data column. It guesses the depth layout from header names and reruns validation
 * whenever one of its own properties changes, copying the choice and an error flag onto the shared
 * ImportReportContext. The data step then takes the context's column list, picks a depth writer
 * from the single or from/to choice, and lets the user include data columns. The data step can
 * only be activated when the depth step left a complete selection and no errors.
 */
using IXTADOR.Shared.Services.Files.DataStructures;
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Mitatix.App.Common.Components.ReportManagement.Imports
{
    /// <summary>
    /// Depth step: Input calls HandleInput and then subscribes to its own PropertyChanged, which
    /// OnNavigateAway removes again. While subscribed, any property change other than ShowErrors,
    /// ShowWarnings and ShowInformation reruns UpdateDisabledColumns and so ValidateData.
    /// </summary>
    public class DepthColumnSelectionViewModel : Step<AppState, ImportReportContext>
    {
        private string _projectId;
        private string _boreholeId;
        /// <summary>
        /// Columns are (index, header) pairs from CsvParser.ColumnHeaders. Item1 is the column
        /// index passed back to the parser, and Item2 is the header text that is matched by name.
        /// </summary>
        private Tuple<int, string> _selectedDepthColumn;
        private Tuple<int, string> _selectedFromDepthColumn;
        private Tuple<int, string> _selectedEndDepthColumn;
        /// <summary>
        /// Holds one entry per depth option and is built once in HandleInput. The same list is
        /// stored in Context.DataColumns, so later steps see the Include and Enabled flags set
        /// here.
        /// </summary>
        private List<PotentialDataColumn> _dataColumns = new List<PotentialDataColumn>();
        /// <summary>
        /// The two mode flags are not kept exclusive by their setters, and HandleInput can leave
        /// both false. In that case UpdateDisabledColumns changes no column and ValidateData checks
        /// nothing.
        /// </summary>
        private bool _usingSingleDepthColumn = true;
        private bool _usingTwoDepthColumns;
        private IXTADOR.Shared.Services.Files.CsvParser _csvParser;
        /// <summary>
        /// False for core log and boundary reports; for those, Input switches a single-column
        /// choice to the from/to layout.
        /// </summary>
        private bool _canSelectSingle = true;

        public Tuple<int, string> SelectedDepthColumn
        {
            get => _selectedDepthColumn;
            set
            {
                // Tuple.Equals compares both items, so assigning an equal pair from another
                // instance raises no change.
                if (Equals(_selectedDepthColumn, value))
                    return;
                _selectedDepthColumn = value;
                RaisePropertyChanged(() => SelectedDepthColumn);
            }
        }

        public Tuple<int, string> SelectedFromDepthColumn
        {
            get => _selectedFromDepthColumn;
            set
            {
                if (Equals(_selectedFromDepthColumn, value))
                    return;
                _selectedFromDepthColumn = value;
                RaisePropertyChanged(() => SelectedFromDepthColumn);
            }
        }

        public Tuple<int, string> SelectedEndDepthColumn
        {
            get => _selectedEndDepthColumn;
            set
            {
                if (Equals(_selectedEndDepthColumn, value))
                    return;
                _selectedEndDepthColumn = value;
                RaisePropertyChanged(() => SelectedEndDepthColumn);
            }
        }

        public bool UseSingleDepthColumn
        {
            get => _usingSingleDepthColumn;
            set
            {
                if (_usingSingleDepthColumn == value)
                    return;
                _usingSingleDepthColumn = value;
                RaisePropertyChanged(() => UseSingleDepthColumn);
            }
        }

        public bool UseTwoDepthColumn
        {
            get => _usingTwoDepthColumns;
            set
            {
                if (_usingTwoDepthColumns == value)
                    return;
                _usingTwoDepthColumns = value;
                RaisePropertyChanged(() => UseTwoDepthColumn);
            }
        }

        public IXTADOR.Shared.Services.Files.CsvParser CsvParser
        {
            get => _csvParser;
            private set
            {
                if (Equals(_csvParser, value))
                    return;
                _csvParser = value;
                RaisePropertyChanged(() => CsvParser);
            }
        }

        public List<PotentialDataColumn> DataColumns
        {
            get => _dataColumns;
            set
            {
                if (Equals(_dataColumns, value))
                    return;
                _dataColumns = value;
                RaisePropertyChanged(() => DataColumns);
            }
        }

        public bool CanSelectSingle
        {
            get => _canSelectSingle;
            set
            {
                if (_canSelectSingle == value)
                    return;
                _canSelectSingle = value;
                RaisePropertyChanged(() => CanSelectSingle);
            }
        }

        public ObservableCollection<Tuple<int, string>> DepthColumnOptions
        {
            get => _depthColumnOptions;
            set
            {
                if (Equals(_depthColumnOptions, value))
                    return;
                _depthColumnOptions = value;
                RaisePropertyChanged(() => DepthColumnOptions);
            }
        }

        /// <summary>
        /// Index is 3 here and 4 in the data step below.
        /// </summary>
        public override string Label => "Depth";
        public override int Index => 3;

        #region Fields
        private ObservableCollection<Tuple<int, string>> _depthColumnOptions = new ObservableCollection<Tuple<int, string>>();
        #endregion

        public DepthColumnSelectionViewModel(IStore<AppState> store) : base(store)
        {
        }

        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        /// <summary>
        /// The base call runs first, and HandleInput parses FileData only the first time. The
        /// report type is applied afterwards so it can override the layout that was guessed from
        /// the headers.
        /// </summary>
        public override void Input(ImportReportContext input)
        {
            base.Input(input);

            HandleInput(input.FileData);

            CanSelectSingle = input.ReportType != ReportType.CoreLog && input.ReportType != ReportType.Boundary;
            // A single depth picked from a "Depth" column gives way to the from/to layout there.
            if (!CanSelectSingle && UseSingleDepthColumn)
            {
                UseSingleDepthColumn = false;
                UseTwoDepthColumn = true;
            }
        

            // Validation runs once explicitly because the setters above fired before the handler
            // was attached. The subscription is added on each Input and removed in OnNavigateAway,
            // so the two calls have to stay paired or the handler would run more than once per
            // change.
            UpdateDisabledColumns();
            PropertyChanged += DepthColumnSelectionViewModel_PropertyChanged;
        }

        public override void OnNavigateAway()
        {
            base.OnNavigateAway();
            PropertyChanged -= DepthColumnSelectionViewModel_PropertyChanged;
        }

        private bool _didInit = false;

        /// <summary>
        /// Builds the parser, the depth options, the data columns and the initial depth guess, then
        /// stores them on Context. After a successful parse, later calls return at once, so a
        /// different FileData is ignored. After a parse failure _didInit stays false, and the next
        /// call tries again.
        /// </summary>
        public void HandleInput(string fileData)
        {
            if (_didInit)
                return;
            try
            {
                CsvParser = new IXTADOR.Shared.Services.Files.CsvParser(fileData);
            } catch(Exception ex)
            {
                // The exception is kept on the context, which makes CanActivateStep false.
                // ValidateData reports it again from there after clearing Errors.
                if (Context != null)
                    Context.Exception = ex;

                Errors.Add("Error parsing CSV file: " + ex.Message);
                return;
            }
            // Becomes true when any numeric column's header ends with " perc"; the guard keeps a
            // later non-percentage column from resetting it.
            var containsPercColumn = false;

            // The borehole column is skipped by index. With no borehole column the compared value
            // is null, which no int equals, so every column is kept.
            foreach (var x in CsvParser.ColumnHeaders().Where(x => x.Item1 != Context?.BoreholeColumn?.Item1))
            {
                DepthColumnOptions.Add(x);
                if (CsvParser.IsDoubleColumn(x.Item1) && !containsPercColumn)
                {
                    containsPercColumn = x.Item2.EndsWith(" perc");
                }
            }

            foreach(var option in DepthColumnOptions)
            {
                var isPercentage = option.Item2.EndsWith(" perc");
                // A column starts included only if it is numeric and its header does not end with
                // "Depth". Once any numeric percentage column exists, it must also be a percentage
                // column. Example: numeric headers "Depth", "Fe perc" and "Cu" give Depth excluded
                // by its suffix, Fe perc included, and Cu excluded because a percentage column
                // exists.
                DataColumns.Add(new PotentialDataColumn()
                {
                    Column = option,
                    Include = CsvParser.IsDoubleColumn(option.Item1) && 
                    !option.Item2.EndsWith("Depth") && 
                    ((!containsPercColumn || isPercentage)),
                    IsPercentage = isPercentage
                });  
            }

            // The single depth column is guessed only from a header that is exactly "Depth"
            // (case-sensitive) with numeric values; otherwise it stays null.
            SelectedDepthColumn = DepthColumnOptions.FirstOrDefault(x => x.Item2 == "Depth" && CsvParser.IsDoubleColumn(x.Item1));
            // From and to headers match case-insensitively after spaces are removed, so "From
            // Depth" and "START" both qualify. Unlike the single depth guess, no numeric check is
            // made.
            SelectedFromDepthColumn = DepthColumnOptions.FirstOrDefault(x => {
                var stripedString = x.Item2.ToLowerInvariant().Replace(" ", "");
                var rslt = stripedString == "fromdepth" || stripedString == "startdepth" ||
                   stripedString == "from" || stripedString == "start";
                if (!rslt)
                    return rslt;
                return rslt;
            });

            SelectedEndDepthColumn = DepthColumnOptions.FirstOrDefault(x => {
                var stripedString = x.Item2.ToLowerInvariant().Replace(" ", "");
                var rslt = stripedString == "todepth" || stripedString == "enddepth" ||
                   stripedString == "to" || stripedString == "end";
                if (!rslt)
                    return rslt;
                return rslt;
            });

            // Picks the starting layout. If all three guesses are found, both modes stay off and
            // the user has to choose. From and to without Depth selects the two-column layout, and
            // no Depth leaves both off. Otherwise Depth alone, or Depth with only one of from/to,
            // selects the single-column layout.
            if (SelectedFromDepthColumn != null && SelectedEndDepthColumn != null && SelectedDepthColumn != null)
            {
                UseSingleDepthColumn = false;
                UseTwoDepthColumn = false;
            }
            else if (SelectedFromDepthColumn != null && SelectedEndDepthColumn != null)
            {
                UseSingleDepthColumn = false;
                UseTwoDepthColumn = true;
            }
            else if (SelectedDepthColumn == null)
            {
                UseSingleDepthColumn = false;
                UseTwoDepthColumn = false;
            } else
            {
                UseSingleDepthColumn = true;
                UseTwoDepthColumn = false;
            }

            // Stores the results on the context without validating; validation happens in
            // UpdateDisabledColumns, which Input calls next.
            if (Context != null)
            {
                Context.CsvParser = CsvParser;
                Context.UseSingleDepthColumn = UseSingleDepthColumn;
                Context.SelectedDepthColumn = SelectedDepthColumn;
                Context.UseTwoDepthColumn = UseTwoDepthColumn;
                Context.SelectedFromDepthColumn = SelectedFromDepthColumn;
                Context.SelectedEndDepthColumn = SelectedEndDepthColumn;
                Context.DataColumns = DataColumns;
            }

            _didInit = true;
        }

        /// <summary>
        /// ValidateData raises ShowErrors, ShowWarnings and ShowInformation itself, and ignoring
        /// those names here keeps validation from calling back into UpdateDisabledColumns without
        /// end. Every other property, including the column selections and mode flags, triggers a
        /// refresh.
        /// </summary>
        private void DepthColumnSelectionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == this)
            {
                if (e.PropertyName == nameof(ShowErrors) || e.PropertyName == nameof(ShowWarnings) || e.PropertyName == nameof(ShowInformation))
                    return;
            }
            UpdateDisabledColumns();
        }

        /// <summary>
        /// Marks the chosen depth columns in DataColumns as excluded and disabled and re-enables
        /// every other column. It then validates and copies the selection and the error state to
        /// the context. Re-enabling does not set Include back, so a column once forced off stays
        /// off until the user includes it again. With neither mode on, the columns are left
        /// unchanged.
        /// </summary>
        private void UpdateDisabledColumns()
        {
            if (UseSingleDepthColumn && SelectedDepthColumn != null)
            {
                foreach (var item in DataColumns)
                {
                    // The == operator compares references. The guessed selections come from
                    // DepthColumnOptions, which holds the same instances that DataColumns holds.
                    if (item.Column == SelectedDepthColumn)
                    {
                        item.Include = false;
                        item.Enabled = false;
                        item.Tooltip = "The column has been selected as a depth column and cannot be used as a value within the report.";
                    }
                    else
                    {
                        item.Enabled = true;
                        item.Tooltip = null;
                    }
                }
            } else if (UseTwoDepthColumn)
            {
                foreach (var item in DataColumns)
                {
                    if (item.Column == SelectedFromDepthColumn || item.Column == SelectedEndDepthColumn)
                    {
                        item.Include = false;
                        item.Enabled = false;
                        item.Tooltip = "The column has been selected as a depth column and cannot be used as a value within the report.";
                    }
                    else
                    {
                        item.Enabled = true;
                        item.Tooltip = null;
                    }
                }
            }

            // Validation runs after the columns are updated. Its HasErrors result becomes
            // Context.HasDataErrors, which must be false for the data step's CanActivateStep.
            ValidateData();

            if (Context != null)
            {
                Context.UseSingleDepthColumn = UseSingleDepthColumn;
                Context.SelectedDepthColumn = SelectedDepthColumn;
                Context.UseTwoDepthColumn = UseTwoDepthColumn;
                Context.SelectedFromDepthColumn = SelectedFromDepthColumn;
                Context.SelectedEndDepthColumn = SelectedEndDepthColumn;
                Context.HasDataErrors = HasErrors;
            }
        }

        /// <summary>
        /// Static so the data step can reuse it. The import needs a name, a report type, file text,
        /// at least one borehole and no parse exception.
        /// </summary>
        public static bool CanActivateStep(ImportReportContext result)
        {
            return !string.IsNullOrWhiteSpace(result.ReportName) && result.ReportType != ReportType.None && !string.IsNullOrWhiteSpace(result.FileData) &&
                result.Boreholes.Count > 0 && result.Exception == null;

        }

        public override bool CanActivate(ImportReportContext result)
        {
            return base.CanActivate(result) && CanActivateStep(result);
        }

        protected override void Update(AppState state)
        {
        }


        #region Validation
        public bool ShowErrors => HasErrors && !HasInformation;
        public bool ShowWarnings => HasWarnings && !HasInformation;
        public bool ShowInformation => HasInformation;
        public bool HasErrors => Errors.Count > 0;
        public bool HasWarnings => Warnings.Count > 0;
        public bool HasInformation => Information.Count > 0;
        private ObservableCollection<string> _errors = new ObservableCollection<string>();
        public ObservableCollection<string> Errors
        {
            get => _errors;
            set
            {
                if (Equals(_errors, value))
                    return;
                _errors = value;
                RaisePropertyChanged(() => HasErrors);
                RaisePropertyChanged(() => ShowErrors);
                RaisePropertyChanged(() => Errors);
            }
        }

        private ObservableCollection<string> _warnings = new ObservableCollection<string>();
        public ObservableCollection<string> Warnings
        {
            get => _warnings;
            set
            {
                if (Equals(_warnings, value))
                    return;
                _warnings = value;
                RaisePropertyChanged(() => HasWarnings);
                RaisePropertyChanged(() => ShowWarnings);
                RaisePropertyChanged(() => Warnings);
            }
        }

        private ObservableCollection<string> _information = new ObservableCollection<string>();
        public ObservableCollection<string> Information
        {
            get => _information;
            set
            {
                if (Equals(_information, value))
                    return;
                _information = value;
                RaisePropertyChanged(() => HasInformation);
                RaisePropertyChanged(() => ShowErrors);
                RaisePropertyChanged(() => ShowWarnings);
                RaisePropertyChanged(() => ShowInformation);
                RaisePropertyChanged(() => Information);
            }
        }

        public void ValidateData()
        {
            // -1 is passed to the parser when the context names no borehole column.
            var boreholeColumn = Context?.BoreholeColumn?.Item1 ?? -1;
            Errors.Clear();
            Warnings.Clear();
            Information.Clear();
            // Any exception from the two validators becomes a single error message, and errors and
            // warnings added before the throw are kept. With neither mode on and no parse
            // exception, all three lists stay empty.
            try
            {
                // A file that failed to parse keeps its parse error; there is nothing to validate.
                if (Context?.Exception != null)
                    Errors.Add("Error parsing CSV file: " + Context.Exception.Message);
                else if (UseSingleDepthColumn)
                    ValidateSingleDepthColumn(boreholeColumn);
                else if (UseTwoDepthColumn)
                    ValidateTwoDepthColumns(boreholeColumn);
            } catch(Exception ex)
            {
                Errors.Add(ex.Message);
            }


            // The collections are cleared and filled in place, so their setters never run. These
            // raises update the Show* flags, and the PropertyChanged handler ignores exactly these
            // names.
            RaisePropertyChanged(nameof(ShowErrors));
            RaisePropertyChanged(nameof(ShowWarnings));
            RaisePropertyChanged(nameof(ShowInformation));
        }

        private void ValidateSingleDepthColumn(int boreholeColumn)
        {
            if (SelectedDepthColumn == null)
            {
                Errors.Add("No selected depth value selected");
                Information.Add("Please select a depth column to proceed.");
                return;
            }

            var depthDictionary = CsvParser.DoubleDictionaryForColumns(boreholeColumn, SelectedDepthColumn.Item1);
            if (depthDictionary == null || depthDictionary.Count == 0 || depthDictionary.First().Value.Length == 0)
                throw new Exception("The selected depth column does not contain any values.");

            var duplicateEntiresByKey = depthDictionary.GetDuplicates();
            foreach(var duplicateEntries in duplicateEntiresByKey.Values)
            {
                if (duplicateEntries.Length > 1)
                {
                    foreach(var entry in duplicateEntries)
                        Errors.Add($"The selected depth column contains duplicate values for '{entry.Value} at line {entry.LineNumber}'.");
                }
            }

        }

        /// <summary>
        /// Reports each missing selection before returning, so with both unset the user sees two
        /// errors and one hint. With both set, it reads the from and to columns per key and makes
        /// two passes over each key's rows: one for overlaps and one for ranges nested in a
        /// neighbour. Both passes only add warnings, so they never block the data step. Keys
        /// missing from the to column, or keys with different row counts, throw and end up as one
        /// error.
        /// </summary>
        private void ValidateTwoDepthColumns(int boreholeColumn)
        {
            var hasNulls = false;
            if (SelectedFromDepthColumn == null)
            {
                Errors.Add("No selected 'from depth' value");
                hasNulls = true;
            }
            if (SelectedEndDepthColumn == null)
            {
                Errors.Add("No selected 'to depth' value");
                hasNulls = true;
            }

            if (hasNulls)
            {
                Information.Add("Please select both 'from depth' and 'to depth' values.");
                return;
            }


            var depthDictionary = CsvParser.DoubleDictionaryForColumns(boreholeColumn, SelectedFromDepthColumn.Item1);
            var depthToDictionary = CsvParser.DoubleDictionaryForColumns(boreholeColumn, SelectedEndDepthColumn.Item1);
            // Empty columns add an error and return instead of throwing, unlike the single-column
            // check. Only the first key's array is checked for being empty.
            if (depthDictionary == null || depthDictionary.Count == 0 || depthDictionary.First().Value.Length == 0)
            {
                Errors.Add("The selected FromDepth column does not contain any values.");
                return;
            }

            if (depthToDictionary == null || depthToDictionary.Count == 0 || depthToDictionary.First().Value.Length == 0)
            {
                Errors.Add("The selected ToDepth column does not contain any values.");
                return;
            }
            var warningAdded = false;
            foreach (var key in depthDictionary.Keys)
            {
                if (!depthToDictionary.ContainsKey(key))
                {
                    throw new KeyNotFoundException($"Key '{key}' is not present in both fromDictionary and toDictionary.");
                }

                var fromValues = depthDictionary[key];
                var toValues = depthToDictionary[key];

                if (fromValues.Length != toValues.Length)
                {
                    throw new InvalidOperationException($"Key '{key}' has mismatched row counts in fromDictionary and toDictionary.");
                }

                // Compares each row's to depth with the next row's from depth, in the order the
                // parser returned them. The last row has no successor and is skipped.
                for (int i = 0; i < fromValues.Length; i++)
                { 
                    var prevToValue = toValues[i];
                    // Compare the corresponding values
                    if (i + 1 < fromValues.Length)
                    {
                        var curFromValue = fromValues[i + 1];
                        // A tolerance of 0.0001 lets touching ranges pass. Example: to 2.0
                        // followed by from 1.99995 gives 2.00005, not below 2.0, so no warning;
                        // from 1.99 gives 1.9901, below 2.0, so a warning. The heading warning is
                        // added once per pass.
                        if (curFromValue.Value + 0.0001 < prevToValue.Value)
                        {
                            if (!warningAdded)
                            {
                                Warnings.Add("The selected FromDepth and ToDepth columns contain overlapping depth ranges.");
                                warningAdded = true;
                            }
                            Warnings.Add($"Overlapping From:'{curFromValue.Value}' in row {curFromValue.LineNumber} for key '{key}' is less than To:'{prevToValue.Value}' in row {prevToValue.LineNumber} for key '{key}'.");
                        }
                    }
                }
            }

            // Reset so that the containment pass adds its own heading once.
            warningAdded = false;
            foreach (var key in depthDictionary.Keys)
            {
                if (!depthToDictionary.ContainsKey(key))
                {
                    throw new KeyNotFoundException($"Key '{key}' is not present in both fromDictionary and toDictionary.");
                }

                var fromValues = depthDictionary[key];
                var toValues = depthToDictionary[key];

                if (fromValues.Length != toValues.Length)
                {
                    throw new InvalidOperationException($"Key '{key}' has mismatched row counts in fromDictionary and toDictionary.");
                }

                // Compare the corresponding values
                for (int i = 0; i < fromValues.Length; i++)
                {
                    // Only adjacent rows are compared. If the next from is greater and the next to
                    // smaller, the next range lies inside the current one (1–5 then 2–4). If the
                    // next from is smaller and the next to greater, the current range lies inside
                    // the next (2–4 then 1–5). Equal from values match neither branch.
                    if (i + 1 < fromValues.Length)
                    {
                        // Check if the next from value is greater than the current from value
                        if (fromValues[i + 1].Value > fromValues[i].Value)
                        {
                            // Check if the current to value is greater than the next to value
                            if (toValues[i + 1].Value < toValues[i].Value)
                            {
                                if (!warningAdded)
                                {
                                    Warnings.Add("The selected FromDepth and ToDepth columns contain depth ranges that are inside other depth ranges.");
                                    warningAdded = true;
                                }
                                Warnings.Add($"Inside From:'{fromValues[i+1]}' in row {i+2} for key '{key}' is greater than From:'{fromValues[i]}' in row {i+1} and To:'{toValues[i + 1]}' in row {i+2} is less than To:'{toValues[i]}' in row {i+1} for key '{key}'.");
                            }
                        }
                        else if (fromValues[i + 1].Value < fromValues[i].Value)
                        {
                            // Check if the next to value is greater than the current to value
                            if (toValues[i + 1].Value > toValues[i].Value)
                            {
                                if (!warningAdded)
                                {
                                    Warnings.Add("The selected FromDepth and ToDepth columns contain depth ranges that are inside other depth ranges.");
                                    warningAdded = true;
                                }
                                Warnings.Add($"Inside From:'{fromValues[i].Value}' in row {fromValues[i].LineNumber} for key '{key}' is greater than From:'{fromValues[i + 1].Value}' in row {fromValues[i+1].LineNumber} and To:'{toValues[i].Value}' in row {toValues[i].LineNumber} is less than To:'{toValues[i + 1].Value}' in row {toValues[i+1].LineNumber} for key '{key}'.");
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Data step: takes the depth step's column list from the context and sets the depth writer for
    /// the chosen layout. Status reports when included percentage and non-percentage columns are
    /// mixed.
    /// </summary>
    public class DataColumnSelectionViewModel : Step<AppState, ImportReportContext>
    {
        private string _projectId;
        private string _boreholeId;
        private string _status;
        private List<PotentialDataColumn> _dataColumns;

        public string Status {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public List<PotentialDataColumn> DataColumns
        {
            get => _dataColumns;
            private set
            {
                if (Equals(_dataColumns, value))
                    return;
                _dataColumns = value;
                RaisePropertyChanged(() => DataColumns);
            }
        }

        /// <summary>
        /// Sets a notice only when at least one included column is a percentage column and at least
        /// one included column is not. In every other case Status is emptied.
        /// </summary>
        private void HandleOnIncludeChanged()
        {
            if (DataColumns.Any(x => x.Include && x.IsPercentage))
                {


                if (DataColumns.Any(x => x.Include && !x.IsPercentage))
            {
                    Status = "One or more percentage column(s) have been selected. Any column that does not end with ' perc' will be ignored.";
                    return;
                }
            }

            Status = "";
        }

        public override string Label => "Data";
        public override int Index => 4;
        public DataColumnSelectionViewModel(IStore<AppState> store) : base(store)
        {
        }

        public void Init(string projectId, string boreholeId)
        {
            _projectId = projectId;
            _boreholeId = boreholeId;
        }

        public override void Input(ImportReportContext input)
        {
            base.Input(input);

            // The writer depends only on UseSingleDepthColumn; when it is false, the from/to
            // writer is used.
            if (input.UseSingleDepthColumn)
            {
                input.DepthColumnWriter = new ProjectFinder.Project.Mosaic.Reports.DepthColumnWriter("Depth");
            }
            else
            {
                input.DepthColumnWriter = new ProjectFinder.Project.Mosaic.Reports.FromToDepthColumnWriter("FromDepth", "ToDepth");
            }

            HandleInput(input.DataColumns);
        }

        /// <summary>
        /// DataColumns is a new list without the borehole column, but its items are the same
        /// objects as in Context.DataColumns, so Include changes made here show up in the context.
        /// The callback is assigned, not added, on every item of the unfiltered list, replacing one
        /// from an earlier call. Status is not computed here and only changes once an item invokes
        /// OnIncludeChanged.
        /// </summary>
        public void HandleInput(List<PotentialDataColumn> dataColumns)
        {
            DataColumns = dataColumns.Where(x => Context.BoreholeColumn == null || x.Column.Item1 != Context.BoreholeColumn.Item1).ToList();
            foreach(var dataColumn in dataColumns)
            {
                dataColumn.OnIncludeChanged = () => HandleOnIncludeChanged();
            }
        }

        /// <summary>
        /// Requires that the depth step reported no errors and that the active layout has a
        /// complete selection. With both modes off, it returns false.
        /// </summary>
        public static bool CanActivateStep(ImportReportContext result)
        {
            return result.HasDataErrors == false && result.DataColumns != null &&
                ((result.UseSingleDepthColumn && result.SelectedDepthColumn != null) ||
                ((result.UseTwoDepthColumn && result.SelectedFromDepthColumn != null && result.SelectedEndDepthColumn != null)));
        }

        public override bool CanActivate(ImportReportContext result)
        {
            return DepthColumnSelectionViewModel.CanActivateStep(result) && CanActivateStep(result);
        }

        protected override void Update(AppState state)
        {
        }
    }
}
