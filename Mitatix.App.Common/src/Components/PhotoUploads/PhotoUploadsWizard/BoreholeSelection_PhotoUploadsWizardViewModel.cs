/*
 * Drives the borehole step of a photo upload wizard, where the user picks an existing borehole of
 * the current project, types a borehole name, or has borehole name, box name and depths read out
 * of each file name through a pattern with {boreholeName}, {boxName}, {from} and {to}
 * placeholders. Update fills the borehole list, the saved patterns and the unit from the app state
 * once. Input takes the wizard context and parses its first file as a live preview, and that
 * preview runs again whenever FilePattern changes. BeforeNavigateAway then writes boreholes, box
 * names, depths, file order and the unit onto the shared context, and sets BoreholeValidationError
 * when a file is left without a borehole name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using AutoMapper;
using Mitatix.App.Common;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Redux;
using Mitatix.App.Common.UserControls;
using System.Text.RegularExpressions;
using MvvmCross.Plugins.Messenger;

namespace Mitatix.App.Common.Components.PhotoUploads.PhotoUploadsWizard
{
    public class BoreholeSelection_PhotoUploadsWizardViewModel : Step<AppState, PhotoUploadsWizardContext>
    {
        public override string Label { get; } = "Borehole";

        public override int Index { get; } = 2;

        /// <summary>
        /// The step can be entered only once the context has a file type, on top of whatever the
        /// base step requires.
        /// </summary>
        public override bool CanActivate(PhotoUploadsWizardContext result)
        {
            return result.FileType != null && base.CanActivate(result);
        }

        private string _boreholeValidationError;

        public string BoreholeValidationError
        {
            get => _boreholeValidationError;
            set
            {
                // Compared without case, so a message that differs only in letter case raises no
                // notification; HasValidationErrors is raised too because it is derived from this
                // field.
                if (string.Equals(_boreholeValidationError, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _boreholeValidationError = value;

                RaisePropertyChanged(() => HasValidationErrors);
                RaisePropertyChanged(() => BoreholeValidationError);
            }
        }

        private bool _useExistingBorehole;

        public bool UseExistingBorehole
        {
            get => _useExistingBorehole;
            set
            {
                if (_useExistingBorehole == value)
                {
                    return;
                }

                _useExistingBorehole = value;
                RaisePropertyChanged(() => UseExistingBorehole);
            }
        }

        private ObservableCollection<BoreholeState> _boreholes = new ObservableCollection<BoreholeState>();

        public ObservableCollection<BoreholeState> Boreholes
        {
            get => _boreholes;
            set
            {
                if (Equals(_boreholes, value))
                {
                    return;
                }

                _boreholes = value;
                RaisePropertyChanged(() => Boreholes);
            }
        }

        private ObservableCollection<string> _filePatterns = new ObservableCollection<string>();

        public ObservableCollection<string> FilePatterns
        {
            get => _filePatterns;
            set
            {
                if (Equals(_filePatterns, value))
                {
                    return;
                }

                _filePatterns = value;
                RaisePropertyChanged(() => FilePatterns);
            }
        }

        private ObservableCollection<SelectableMeasurementUnit> _availableMeasurementUnits =
            new ObservableCollection<SelectableMeasurementUnit>();

        public ObservableCollection<SelectableMeasurementUnit> AvailableMeasurementUnits
        {
            get => _availableMeasurementUnits;
            set
            {
                if (Equals(_availableMeasurementUnits, value))
                {
                    return;
                }

                _availableMeasurementUnits = value;
                RaisePropertyChanged(() => AvailableMeasurementUnits);
            }
        }

        private SelectableMeasurementUnit _selectedMeasurementUnit;

        public SelectableMeasurementUnit SelectedMeasurementUnit
        {
            get => _selectedMeasurementUnit;
            set
            {
                if (Equals(_selectedMeasurementUnit, value))
                {
                    return;
                }

                _selectedMeasurementUnit = value;

                // Both toggle flags are computed from this field, so views bound to them are told
                // whenever the unit changes.
                RaisePropertyChanged(() => IsMetersSelected);
                RaisePropertyChanged(() => IsFeetSelected);
                RaisePropertyChanged(() => SelectedMeasurementUnit);
                
                RaisePropertyChanged(() => IsMetersSelected);
                RaisePropertyChanged(() => IsFeetSelected);
            }
        }
        
        public bool IsMetersSelected
        {
            // True only when a unit is selected and it is metric; with no unit, both this and
            // IsFeetSelected read false.
            get { return _selectedMeasurementUnit?.InFeet == false; }
            set
            {
                if (IsMetersSelected == value)
                {
                    return;
                }

                // Only setting true changes the unit; setting false leaves the selection alone, so
                // switching away relies on the other toggle being set true, as a radio button pair
                // does.
                if (value)
                {
                    // If the list holds no metric unit, the selection becomes null.
                    SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x => x.InFeet == false);
                }

                RaisePropertyChanged(() => IsMetersSelected);
            }
        }
        
        public bool IsFeetSelected
        {
            get { return _selectedMeasurementUnit?.InFeet == true; }
            set
            {
                if (IsFeetSelected == value)
                {
                    return;
                }

                if (value)
                {
                    SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x => x.InFeet == true);
                }

                RaisePropertyChanged(() => IsFeetSelected);
            }
        }

        private bool _isInBoreholeContext;

        /// <summary>
        /// Set only by Update, when the wizard was opened on a borehole of the project; the unit
        /// then follows that borehole.
        /// </summary>
        public bool IsInBoreholeContext
        {
            get => _isInBoreholeContext;
            private set
            {
                if (_isInBoreholeContext == value)
                {
                    return;
                }

                _isInBoreholeContext = value;
                RaisePropertyChanged(() => IsInBoreholeContext);
            }
        }
        
        private string _boreholeUnitLabel;

        public string BoreholeUnitLabel
        {
            get => _boreholeUnitLabel;
            private set
            {
                if (string.Equals(_boreholeUnitLabel, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _boreholeUnitLabel = value;
                RaisePropertyChanged(() => BoreholeUnitLabel);
            }
        }

        private BoreholeState _selectedBorehole;

        public BoreholeState SelectedBorehole
        {
            get => _selectedBorehole;
            set
            {
                if (Equals(_selectedBorehole, value))
                {
                    return;
                }

                _selectedBorehole = value;
                RaisePropertyChanged(() => SelectedBorehole);
            }
        }

        private bool _useManualBoreholeName;

        public bool UseManualBoreholeName
        {
            get => _useManualBoreholeName;
            set
            {
                if (_useManualBoreholeName == value)
                {
                    return;
                }

                _useManualBoreholeName = value;
                RaisePropertyChanged(() => UseManualBoreholeName);
            }
        }

        private string _boreholeName;
        public string BoreholeName
        {
            get => _boreholeName;
            set
            {
                // Compared without case, so changing only the letter case of a typed name keeps
                // the old text, e.g. "bh1" stays "bh1" when "BH1" is entered.
                if (string.Equals(_boreholeName, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _boreholeName = value;
                RaisePropertyChanged(() => BoreholeName);
            }
        }

        public bool HasValidationErrors => BoreholeValidationError != null;

        private Func<bool> _previousHasValidationError;
        public Func<bool> PreviousHasValidationError
        {
            get => _previousHasValidationError;
            set
            {
                if (Equals(_previousHasValidationError, value))
                {
                    return;
                }

                _previousHasValidationError = value;
                RaisePropertyChanged(() => PreviousHasValidationError);
            }
        }

        private bool _parseFileNameForBorehole;

        public bool ParseFileNameForBorehole
        {
            get => _parseFileNameForBorehole;
            set
            {
                if (_parseFileNameForBorehole == value)
                {
                    return;
                }

                _parseFileNameForBorehole = value;
                RaisePropertyChanged(() => ParseFileNameForBorehole);

                // Turning borehole parsing on adds the token as a prefix and forces file name
                // parsing on, e.g. "{boxName}_{from}_{to}" becomes
                // "{boreholeName}_{boxName}_{from}_{to}". Turning it off strips the token with its
                // trailing underscore first, then any bare token left. Each change goes through
                // FilePattern, so the preview is parsed again.
                if (_parseFileNameForBorehole && !FilePattern.Contains("{boreholeName}"))
                {
                    FilePattern = "{boreholeName}_" + FilePattern;
                    ParseFileName = true;
                }
                else if (!_parseFileNameForBorehole && FilePattern.Contains("{boreholeName}"))
                {
                    FilePattern = FilePattern.Replace("{boreholeName}_", "").Replace("{boreholeName}", "");
                }
            }
        }

        /// <summary>
        /// Starts true, so the step parses file names with the default pattern unless the user
        /// turns it off.
        /// </summary>
        private bool _parseFileName = true;

        public bool ParseFileName
        {
            get => _parseFileName;
            set
            {
                if (_parseFileName == value)
                {
                    return;
                }

                _parseFileName = value;
                RaisePropertyChanged(() => ParseFileName);
            }
        }

        /// <summary>
        /// Meters is added first and selected, so the step starts metric until Update finds a
        /// borehole measured in feet.
        /// </summary>
        public BoreholeSelection_PhotoUploadsWizardViewModel(IStore<AppState> store) : base(store)
        {
            AvailableMeasurementUnits.Add(new SelectableMeasurementUnit() { DisplayText = "Meters", ShortLabel = "m", InFeet = false });
            AvailableMeasurementUnits.Add(new SelectableMeasurementUnit() { DisplayText = "Feet", ShortLabel = "ft", InFeet = true });

            SelectedMeasurementUnit = AvailableMeasurementUnits[0];
        }

        public override void Input(PhotoUploadsWizardContext result)
        {
            base.Input(result);

            // Only the first file is previewed; an empty file list gives a null PreviewFile, and
            // PreviewFileParsing then does nothing.
            PreviewFile = result.Files.FirstOrDefault();

            PreviewFileParsing();
        }

        /// <summary>
        /// Default pattern of box name, start depth and end depth joined by underscores; Update
        /// replaces it with the last used pattern when the state has one.
        /// </summary>
        private string _filePattern = "{boxName}_{from}_{to}";

        public string FilePattern
        {
            get => _filePattern;
            set
            {
                if (Equals(_filePattern, value))
                {
                    return;
                }

                _filePattern = value;
                RaisePropertyChanged(() => FilePattern);

                // Each pattern change parses the preview file again, so PreviewError and the shown
                // values follow the typed pattern.
                PreviewFileParsing();
            }
        }

        public FileToUpload PreviewFile
        {
            get => _previewFile;
            set
            {
                if (Equals(_previewFile, value))
                {
                    return;
                }

                _previewFile = value;
                RaisePropertyChanged(() => PreviewFile);
            }
        }

        public string PreviewError
        {
            get => _previewError;
            set
            {
                if (string.Equals(_previewError, value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                _previewError = value;
                RaisePropertyChanged(() => PreviewError);
            }
        }

        private FileToUpload _previewFile;
        private string _previewError;

        /// <summary>
        /// Guards Update so the lists are filled only once. It is set only after the project is
        /// found, so state updates that arrive before the project exists are tried again on the
        /// next change.
        /// </summary>
        private bool _initialized;

        protected override void Update(AppState state)
        {
            if (!_initialized)
            {
                if (!string.IsNullOrEmpty(Store.State.NavigationState.ProjectId))
                {
                    var project = AppStateSelectors.GetProject(state, Store.State.NavigationState.ProjectId);
                    if (project != null)
                    {
                        _initialized = true;

                        foreach (var borehole in project.Boreholes)
                        {
                            // Boreholes is appended to, not replaced; the one-time guard keeps it
                            // from holding duplicates.
                            Boreholes.Add(borehole.Value);
                        }

                        // A borehole is preselected only when the navigation borehole id belongs
                        // to this project.
                        if (!string.IsNullOrEmpty(state.NavigationState.BoreholeId)
                            && project.Boreholes.ContainsKey(state.NavigationState.BoreholeId))
                        {
                            SelectedBorehole = project.Boreholes[state.NavigationState.BoreholeId];
                            UseExistingBorehole = true;

                            var borehole = AppStateSelectors.GetBorehole(state, state.NavigationState.ProjectId, state.NavigationState.BoreholeId);
                            if (borehole != null)
                            {
                                IsInBoreholeContext = true;
                                
                                // A borehole whose unit flag is null counts as meters.
                                var isInFeet = borehole.IsInFeet == true;
                                SelectedMeasurementUnit = AvailableMeasurementUnits.FirstOrDefault(x => x.InFeet == isInFeet);
                                BoreholeUnitLabel = isInFeet ? "Feet (ft)" : "Meters (m)";
                            }
                        }

                        if (state.JobsState.LastUsedPattern != null)
                        {
                            // Assigning through the setter also parses the preview with the stored
                            // pattern.
                            FilePattern = state.JobsState.LastUsedPattern;
                        }

                        foreach (var pattern in state.JobsState.ImportPatterns)
                        {
                            // Only the keys of the saved patterns are offered as choices.
                            FilePatterns.Add(pattern.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the preview file's name with the current pattern and writes box name, depths and,
        /// when borehole parsing is on, the borehole name onto that file so the user can check the
        /// pattern. The early returns below leave PreviewError as it was.
        /// </summary>
        private void PreviewFileParsing()
        {
            if (PreviewFile == null)
            {
                return;
            }

            if (!ParseFileName)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(FilePattern))
            {
                return;
            }

            var filePattern = PreviewFile;

            Regex regex;
            try
            {
                // Turns the pattern into a regex: ( ) + < > are escaped, * matches any run of
                // characters, and each placeholder becomes a named group, with {from} and {to}
                // taking digits plus an optional '.' or ',' decimal part. E.g.
                // "{boxName}_{from}_{to}" becomes
                // (?<box>.*)_(?<from>\d+[\.,]?\d*)_(?<to>\d+[\.,]?\d*). It is not anchored, so it
                // can match part of a name.
                regex = new Regex(FilePattern
                    .Replace("(", "\\(")
                    .Replace(")", "\\)")
                    .Replace("+", "\\+")
                    .Replace("<", "\\<")
                    .Replace(">", "\\>")
                    .Replace("*", ".*")
                    .Replace("{boreholeName}", "(?<borehole>.*)")
                    .Replace("{boxName}", "(?<box>.*)")
                    .Replace("{from}", "(?<from>\\d+[\\.,]?\\d*)")
                    .Replace("{to}", "(?<to>\\d+[\\.,]?\\d*)"));
            }
            catch (ArgumentException)
            {
                // A pattern that does not compile as a regex is reported instead of throwing.
                PreviewError = "The pattern is not valid.";
                return;
            }

            // Only the text after the last dot is dropped as the extension: "Box3_10.5_12.jpg" is
            // matched as "Box3_10.5_12", which gives box "Box3", from "10.5" and to "12".
            var lastDotIndex = filePattern.FileName.LastIndexOf('.');
            var fileName = lastDotIndex >= 0 ? filePattern.FileName.Substring(0, lastDotIndex) : filePattern.FileName;
            var match = regex.Match(fileName);

            if (match.Success)
            {
                PreviewError = null;

                // A placeholder absent from the pattern gives a failed group whose Value is an
                // empty string, not null. The box name then becomes empty, and a missing depth
                // fails to parse.
                var boreholeName = match.Groups["borehole"]?.Value;
                var boxName = match.Groups["box"]?.Value;
                var @from = match.Groups["from"]?.Value;
                var @to = match.Groups["to"]?.Value;

                if (ParseFileNameForBorehole)
                {
                    filePattern.Borehole = new FileUploadBorehole
                    {
                        BoreholeName = boreholeName
                    };
                }
                filePattern.BoxName = boxName;

                double startDouble = 0;

                // Depths are parsed with the invariant culture, so "10.5" gives 10.5. A comma
                // decimal such as "10,5", which the regex accepts, is read as 10.5 too. On a
                // failed parse the previous depth on the file is left as it is.
                if (double.TryParse(@from.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out startDouble))
                {
                    filePattern.StartDepth = startDouble;

                }

                double endDouble = 0;

                if (double.TryParse(@to.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out endDouble))
                {
                    filePattern.EndDepth = endDouble;
                }
            }
            else
            {
                // On no match nothing on the file changes, so values from an earlier successful
                // parse remain.
                PreviewError = "The pattern does not match the filename.";
            }
        }

        /// <summary>
        /// Commits the step's choices to the shared Context when leaving the step. It always
        /// reorders Context.Files and sets Context.InFeet, but it sets Context.Boreholes only when
        /// every file ends up with a borehole name.
        /// </summary>
        public override void BeforeNavigateAway()
        {
            base.BeforeNavigateAway();

            // Holds one FileUploadBorehole per borehole name, so files of the same borehole share
            // one object; its values become Context.Boreholes.
            var boreholes = new Dictionary<string, FileUploadBorehole>();

            if (UseExistingBorehole)
            {
                var borehole = new FileUploadBorehole
                {
                    BoreholeId = SelectedBorehole?._id,
                    BoreholeName = SelectedBorehole?.Name
                };

                // With no borehole selected, the shared object has a null name. Files still get
                // it, and the check near the end reports them as lacking a borehole.
                if (borehole.BoreholeName != null)
                {
                    boreholes.Add(borehole.BoreholeName, borehole);
                }

                foreach (var file in Context.Files)
                {
                    file.Borehole = borehole;
                }
            }
            else if (UseManualBoreholeName && !string.IsNullOrWhiteSpace(BoreholeName))
            {
                // Reached only with a non-blank manual name, which is used as typed and has no id.
                var borehole = new FileUploadBorehole
                {
                    BoreholeName = BoreholeName
                };

                boreholes.Add(borehole.BoreholeName, borehole);

                foreach (var file in Context.Files)
                {
                    file.Borehole = borehole;
                }
            }


            // Parsing runs after the selection above, so a borehole read from a file name replaces
            // the selected or typed one for each file that matches. Files that do not match keep
            // it.
            if (ParseFileName
                && !string.IsNullOrWhiteSpace(FilePattern))
            {
                Context.FilePattern = FilePattern;

                Regex regex;
                try
                {
                    // Same conversion as in PreviewFileParsing. An invalid pattern gives a null
                    // regex, so no file matches and every file keeps its current values.
                    regex = new Regex(FilePattern
                        .Replace("(", "\\(")
                        .Replace(")", "\\)")
                        .Replace("+", "\\+")
                        .Replace("<", "\\<")
                        .Replace(">", "\\>")
                        .Replace("*", ".*")
                        .Replace("{boreholeName}", "(?<borehole>.*)")
                        .Replace("{boxName}", "(?<box>.*)")
                        .Replace("{from}", "(?<from>\\d+[\\.,]?\\d*)")
                        .Replace("{to}", "(?<to>\\d+[\\.,]?\\d*)"));
                }
                catch (ArgumentException)
                {
                    regex = null;
                }

                foreach (var file in Context.Files)
                {
                    var lastDotIndex = file.FileName.LastIndexOf('.');
                    var fileName = lastDotIndex >= 0 ? file.FileName.Substring(0, lastDotIndex) : file.FileName;
                    var match = regex?.Match(fileName);

                    if (match?.Success == true)
                    {
                        var boreholeName = match.Groups["borehole"]?.Value;
                        var boxName = match.Groups["box"]?.Value;
                        var from = match.Groups["from"]?.Value;
                        var to = match.Groups["to"]?.Value;

                        double startDouble = 0;
                        BoreholeState borehole = null;
                        
                        if (ParseFileNameForBorehole)
                        {
                            // Looks up the parsed name among the project's boreholes without
                            // regard to case; if several match, the last one wins.
                            foreach (var bh in Boreholes)
                            {
                                if (boreholeName != null)
                                {
                                    if (bh.Name?.Equals(boreholeName, StringComparison.OrdinalIgnoreCase) == true)
                                    {
                                        borehole = bh;
                                        
                                        var boxes = borehole.Boxes?.Count;
                                    }
                                }
                            }
                            
                            // A known borehole supplies its own spelling and id, e.g. "bh-01"
                            // parsed from a name maps to the existing "BH-01". An unknown name is
                            // kept as parsed and gets no id.
                            boreholeName = borehole?.Name ?? boreholeName;

                            // The dictionary compares keys with case, but after the mapping above
                            // all files of a known borehole carry its exact name.
                            if (!boreholes.ContainsKey(boreholeName))
                            {
                                boreholes.Add(boreholeName, new FileUploadBorehole
                                {
                                    BoreholeName = boreholeName,
                                    BoreholeId = borehole?._id
                                });
                            }

                            file.Borehole = boreholes[boreholeName];
                        }
                   
                        // The parsed box name replaces any earlier one, even when it is empty.
                        file.BoxName = boxName;

                        if (double.TryParse(@from.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out startDouble))
                        {
                            file.StartDepth = startDouble;
                            
                        }

                        double endDouble = 0;

                        if (double.TryParse(@to.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out endDouble))
                        {
                            file.EndDepth = endDouble;
                        }
                        
                        // With no box name from the file, a box of the matched borehole is chosen
                        // whose start and end both lie within 0.0001 of the file's depths. E.g. a
                        // box spanning 10.0 to 12.5 is found for "BH-01_10_12.5" under
                        // "{boreholeName}_{from}_{to}".
                        if (string.IsNullOrEmpty(file.BoxName) 
                            && borehole != null
                            && borehole.Boxes != null)
                        {
                            if (file.StartDepth != null)
                            {
                                if (file.EndDepth != null)
                                {
                                    var box = borehole.Boxes.Values.FirstOrDefault(x => x.BoxStart != null 
                                                                                        && x.BoxEnd != null 
                                                                                        && Math.Abs(x.BoxStart.Value - file.StartDepth ?? 0) < 0.0001
                                                                                        && Math.Abs(x.BoxEnd.Value - file.EndDepth ?? 0) < 0.0001);

                                    if (box != null)
                                    {
                                        file.BoxName = box.Name;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Files still lacking a box name are numbered per borehole. Files are grouped by
            // borehole id, or by name when there is no id, and files with no borehole form one
            // group.
            var droppedFilesWithoutBox = Context.Files.Where(x => string.IsNullOrWhiteSpace(x.BoxName)).ToList();
            if (droppedFilesWithoutBox.Any())
            {
                foreach (var boreholeGroup in droppedFilesWithoutBox.GroupBy(x => x.Borehole?.BoreholeId ?? x.Borehole?.BoreholeName)) 
                {
                    // Numbering starts after the count of distinct box names, ignoring case,
                    // already used in the same group. E.g. existing boxes "A", "B" and "a" count
                    // as 2, so three unnamed files with start depths 5, none and 1 get "3" for
                    // depth 1, "4" for depth 5 and "5" for no depth, because files without a start
                    // depth sort last.
                    var maxBoxName = Context.Files.Where(x => !string.IsNullOrWhiteSpace(x.BoxName) 
                                                              && (x.Borehole?.BoreholeId ?? x.Borehole?.BoreholeName) == boreholeGroup.Key)
                        .Select(x => x.BoxName).Distinct(StringComparer.OrdinalIgnoreCase).Count();

                    var files = boreholeGroup.OrderBy(x => x.StartDepth ?? double.MaxValue).ToList();

                    for (var i = 0; i < files.Count; ++i)
                    {
                        files[i].BoxName = (maxBoxName + i + 1).ToString();
                    }
                }
            }

            // A file counts as lacking a borehole when it has no borehole object, or one whose
            // name is null.
            var filesWithoutBorehole = Context.Files.Where(x => x.Borehole?.BoreholeName == null).ToList();
            if (filesWithoutBorehole.Any())
            {
                // The message is picked by mode in this order: manual entry first, then file name
                // parsing, which names the first failing file, and otherwise the pick-from-list
                // mode.
                BoreholeValidationError = UseManualBoreholeName
                    ? "Please enter a borehole name."
                    : (ParseFileNameForBorehole ? $"Could not detect a borehole name for {filesWithoutBorehole.First().FileName}." :  "Please select a borehole.");
            }
            else
            {
                BoreholeValidationError = null;
                // Context.Boreholes is written only on success, so a failed attempt leaves the
                // earlier list in the context.
                Context.Boreholes = boreholes.Values.ToList();
            }


            // Files are sorted by start depth, and files without one come first as -1. The box
            // numbering above puts such files last instead.
            var orderedFiles = Context.Files.OrderBy(x => x.StartDepth ?? -1).ToList();
            Context.Files = orderedFiles;

            // With no unit selected, the context is set to meters.
            Context.InFeet = SelectedMeasurementUnit?.InFeet == true;
        }
    }
}
