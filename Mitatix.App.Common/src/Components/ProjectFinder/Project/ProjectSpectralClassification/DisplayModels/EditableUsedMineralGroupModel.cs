/*
 * Holds one project mineral group as a bindable, editable model: its title, description, colour,
 * lock state, the classifications that use it, product counts and conflicts. Each setter skips
 * equal values and raises change events for the property and for any count or channel derived from
 * it, so bound views stay current. Equality against a saved ProjectMineralGroup or another
 * instance compares only the user-editable values. The extension methods at the end group
 * ClassificationIdentifier lists by borehole, resolve names through ProjectState, and build the
 * per-sensor usage and product-count summaries held in UsedByModels and ProductCountModels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using IXTADOR.Shared.Services.General.Parsing;
using IXTADOR.Shared.Services.Mineral.DataTransferObjects;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DataModels;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using BoreholeState = Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.BoreholeState;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.ProjectSpectralClassification.DisplayModels
{
    public class EditableUsedMineralGroupModel : MvxNotifyPropertyChanged, IMineralColour, IPolymorphicJsonObject, IEditableColour, IPolymorphicColour
    {
        public string ObjectType
        {
            get => _ObjectType;
            set
            {
                if (string.Equals(_ObjectType, value)) return;
                _ObjectType = value;
                RaisePropertyChanged(() => ObjectType);
            }
        }

        /// <summary>
        /// Defaults to the class name, so a fresh instance carries its own type name without being
        /// set.
        /// </summary>
        private string _ObjectType = nameof(EditableUsedMineralGroupModel);

        public string ProjectId
        {
            get => _ProjectId;
            set
            {
                if (string.Equals(_ProjectId, value)) return;
                _ProjectId = value;
                RaisePropertyChanged(() => ProjectId);
            }
        }

        /// <summary>
        /// A new MvxCommand is built on every read of this property. Each execution sets Locked and
        /// clears both toggle-button flags.
        /// </summary>
        public ICommand LockMineralCommand => new MvxCommand(LockMineralCommandHandler);

        public ICommand UnlockMineralCommand => new MvxCommand(UnlockMineralCommandHandler);

        public string _id
        {
            get => __id;
            set
            {
                if (string.Equals(__id, value)) return;
                __id = value;
                RaisePropertyChanged(() => _id);
            }
        }

        public int? MineralGroupId
        {
            get => _MineralGroupId;
            set
            {
                if (_MineralGroupId == value) return;
                _MineralGroupId = value;
                RaisePropertyChanged(() => MineralGroupId);
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value)) return;
                _Title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Replacing the whole colour also raises R, G and B, since those channel properties read
        /// through Colour and bindings to them would otherwise not refresh.
        /// </summary>
        public HaveColour Colour
        {
            get => _Colour;
            set
            {
                if (_Colour == value) return;
                _Colour = value;
                RaisePropertyChanged(() => R);
                RaisePropertyChanged(() => G);
                RaisePropertyChanged(() => B);
                RaisePropertyChanged(() => Colour);
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                if (string.Equals(_Description, value)) return;
                _Description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string ShortCode
        {
            get => _ShortCode;
            set
            {
                if (string.Equals(_ShortCode, value)) return;
                _ShortCode = value;
                RaisePropertyChanged(() => ShortCode);
            }
        }

        public string Short_Code
        {
            get => _Short_Code;
            set
            {
                if (string.Equals(_Short_Code, value)) return;
                _Short_Code = value;
                RaisePropertyChanged(() => Short_Code);
            }
        }

        /// <summary>
        /// List setters compare with Equals, which for List&lt;T&gt; is a reference check, so
        /// assigning a different list with the same contents still raises change events.
        /// </summary>
        public List<ClassificationIdentifier> UsedBy
        {
            get => _UsedBy;
            set
            {
                if (Equals(_UsedBy, value)) return;
                _UsedBy = value;
                RaisePropertyChanged(() => UsedBy);
            }
        }

        public List<UsedByModel> UsedByModels
        {
            get => _UsedByModels;
            set
            {
                if (Equals(_UsedByModels, value)) return;
                _UsedByModels = value;
                // UsedByCount is derived from this list, so it is raised as well.
                RaisePropertyChanged(() => UsedByCount);
                RaisePropertyChanged(() => UsedByModels);
            }
        }

        public int UsedByCount => UsedByModels?.Count ?? 0;

        public List<ProductCountModel> ProductCountModels
        {
            get => _ProductCountModels;
            set
            {
                if (Equals(_ProductCountModels, value)) return;
                _ProductCountModels = value;
                RaisePropertyChanged(() => ProductTotalCount);
                RaisePropertyChanged(() => ProductValidCount);
                RaisePropertyChanged(() => ProductOutOfDateCount);
                RaisePropertyChanged(() => ProductCountModels);
            }
        }
        /// <summary>
        /// Sums over every borehole model and every sensor entry. For example, two boreholes with
        /// sensor Totals of 12 and 0, and 8 and 4, give 24. A null list gives 0.
        /// </summary>
        public int ProductTotalCount => ProductCountModels?.SelectMany(x => x.Sensors.Values.Select(v => v.Total)).Sum() ?? 0;
        public int ProductValidCount => ProductCountModels?.SelectMany(x => x.Sensors.Values.Select(v => v.Valid)).Sum() ?? 0;
        public int ProductOutOfDateCount => ProductCountModels?.SelectMany(x => x.Sensors.Values.Select(v => v.OutOfDate)).Sum() ?? 0;

        public bool Locked
        {
            get => _locked;
            set
            {
                if (_locked == value) return;
                _locked = value;
                RaisePropertyChanged(() => Locked);
                RaisePropertyChanged(() => Locked);
            }
        }

        /// <summary>
        /// Null and empty Conflicts both count as no conflict.
        /// </summary>
        public bool HasConflict => (Conflicts?.Count ?? 0) > 0;

        public List<MineralConflictModel> Conflicts
        {
            get => conflicts;
            set
            {
                if (Equals(conflicts, value)) return;
                conflicts = value;
                RaisePropertyChanged(() => HasConflict);
                RaisePropertyChanged(() => ConflictsCount);
                RaisePropertyChanged(() => Conflicts);
                RaisePropertyChanged(() => Conflicts);
                RaisePropertyChanged(() => ConflictsCount);
            }
        }

        public int ConflictsCount => Conflicts?.Count ?? 0;

        /// <summary>
        /// Equality compares the colour channels, the lock flag, Description and Title, also with a
        /// saved ProjectMineralGroup (a missing value there counts as 0 or unlocked), which is how
        /// pending edits are found. Ids, UsedBy and counts play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The base check comes first, so comparing an instance with itself returns true before
            // any field is read.
            if (base.Equals(obj)) return true;
            if (obj == null) return false;

            if (obj is ProjectMineralGroup saved)
                return R == saved.R.GetValueOrDefault() && G == saved.G.GetValueOrDefault() && B == saved.B.GetValueOrDefault()
                    && Locked == saved.Locked.GetValueOrDefault()
                    && string.Equals(Description, saved.Description) && string.Equals(Title, saved.Title);

            // Any object that is neither a saved group nor another EditableUsedMineralGroupModel
            // is never equal.
            if (!(obj is EditableUsedMineralGroupModel other)) return false;

            return R == other.R && G == other.G && B == other.B && Locked == other.Locked
                && string.Equals(Description, other.Description) && string.Equals(Title, other.Title);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so equal models get equal hashes. Channels are
        /// packed at bits 18, 10 and 2 and the lock flag at bit 0, then XORed with the string
        /// hashes. For example, R=255, G=128, B=64 and locked give 66846720 | 131072 | 256 | 1 =
        /// 66978049. For channels from 0 to 255 the packed fields don't overlap.
        /// </summary>
        public override int GetHashCode()
        {
            return ((Colour?.R ?? 0) << 18 | (Colour?.G ?? 0) << 10 | (Colour?.B ?? 0) << 2 | (Locked ? 1 : 0)) ^ (Description?.GetHashCode() ?? 0) ^ (Title?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// Clearing both toggle flags after setting Locked returns the lock and unlock toggle
        /// buttons to unchecked once the choice has been applied.
        /// </summary>
        private void LockMineralCommandHandler()
        {
            Locked = true;
            LockedToggleButtonIsChecked = false;
            UnlockedToggleButtonIsChecked = false;
        }

        private void UnlockMineralCommandHandler()
        {
            Locked = false;
            LockedToggleButtonIsChecked = false;
            UnlockedToggleButtonIsChecked = false;
        }

        public bool LockedToggleButtonIsChecked
        {
            get => _lockedToggleButtonIsChecked;
            set
            {
                if (_lockedToggleButtonIsChecked == value) return;
                _lockedToggleButtonIsChecked = value;
                RaisePropertyChanged(() => LockedToggleButtonIsChecked);
            }
        }
        public bool UnlockedToggleButtonIsChecked
        {
            get => _unlockedToggleButtonIsChecked;
            set
            {
                if (_unlockedToggleButtonIsChecked == value) return;
                _unlockedToggleButtonIsChecked = value;
                RaisePropertyChanged(() => UnlockedToggleButtonIsChecked);
            }
        }
        public int R
        {
            // A null Colour reads as 0 on every channel, which matches how Equals treats a missing
            // saved channel.
            get => Colour?.R ?? 0;
            set
            {
                if (R == value) return;

                // With no colour yet, a new HaveColour is created with only this channel set, and
                // the other channels keep HaveColour's defaults. Going through the Colour setter
                // also raises R, G, B and Colour.
                if (Colour == null)
                {
                    Colour = new HaveColour { R = value };
                }
                else
                {
                    // Editing the existing colour in place raises no Colour event, so this setter
                    // raises R itself on the next line.
                    Colour.R = value;
                }
                RaisePropertyChanged(() => R);
            }
        }
        public int G
        {
            get => Colour?.G ?? 0;
            set
            {
                if (G == value) return;

                if (Colour == null)
                {
                    Colour = new HaveColour { G = value };
                }
                else
                {
                    Colour.G = value;
                }
                RaisePropertyChanged(() => G);
            }
        }
        public int B
        {
            get => Colour?.B ?? 0;
            set
            {
                if (B == value) return;

                if (Colour == null)
                {
                    Colour = new HaveColour { B = value };
                }
                else
                {
                    Colour.B = value;
                }
                RaisePropertyChanged(() => B);
            }
        }

        /// <summary>
        /// Rebuilds UsedByModels from UsedBy. With criteria, only identifiers whose sensor and
        /// classification group both match the criteria are kept. Without criteria, all of UsedBy
        /// is used. A null UsedBy leaves UsedByModels null, and UsedByCount then reads 0.
        /// </summary>
        public void SetFilterCriteria(ProjectSpectralClassificationMineralColorViewModel.ProjectMineralFilterCriteria filterCriteria, ProjectState projectState)
        {
            _filterCriteria = filterCriteria;
            if (_filterCriteria != null)
            {
                UsedByModels = UsedBy?
                    .Where(x => x.SensorId == _filterCriteria.Sensor.Sensor && x.ClassificationGroup.Equals(_filterCriteria.ClassificationGroup.ClassificationGroup))
                    .ToModel(projectState);
            }
            else
            {
                UsedByModels = UsedBy?.ToModel(projectState);
            }
        }
        /// <summary>
        /// Backing fields for the notifying properties above. Setting them directly bypasses change
        /// notification.
        /// </summary>
        private string _ProjectId;
        private string __id;
        private int? _MineralGroupId;
        private string _Title;
        private HaveColour _Colour;
        private string _Description;
        private string _ShortCode;
        private string _Short_Code;
        private List<ClassificationIdentifier> _UsedBy;
        private List<UsedByModel> _UsedByModels;
        private List<ProductCountModel> _ProductCountModels;
        private bool _locked;
        private List<MineralConflictModel> conflicts;
        private bool _lockedToggleButtonIsChecked;
        private bool _unlockedToggleButtonIsChecked;
        private ProjectSpectralClassificationMineralColorViewModel.ProjectMineralFilterCriteria _filterCriteria;
    }

    /// <summary>
    /// Usage of the mineral group in one borehole. Sensors holds one entry per Sensor enum value,
    /// true where any identifier for that borehole uses that sensor.
    /// </summary>
    public class UsedByModel
    {
        public string BoreholeId { get; set; }
        public string BoreholeName { get; set; }
        public Dictionary<global::IXTADOR.Shared.Services.Sensor, bool> Sensors { get; set; }
    }

    /// <summary>
    /// Product counts for one borehole, with one ProductBreakdown per Sensor enum value.
    /// </summary>
    public class ProductCountModel
    {
        public string BoreholeId { get; set; }
        public string BoreholeName { get; set; }
        public Dictionary<global::IXTADOR.Shared.Services.Sensor, ProductBreakdown> Sensors { get; set; }
    }

    /// <summary>
    /// Counts are box counts, not classification counts. ToProductCountModel adds the borehole's
    /// BoxCount once per matching identifier and sets Total to Valid plus OutOfDate.
    /// </summary>
    public class ProductBreakdown
    {
        public int Valid { get; set; }
        public int OutOfDate { get; set; }
        public int Total { get; set; }
    }
    /// <summary>
    /// One entry in Conflicts. HasConflict and ConflictsCount look only at how many entries there
    /// are.
    /// </summary>
    public class MineralConflictModel
    {
        public string Title { get; set; }
        public HaveColour Colour { get; set; }
        public List<ConflictIdentifierModel> Identifiers { get; set; }
    }

    public class ConflictIdentifierModel
    {
        public string BoreholeId { get; set; }
        public string BoreholeName { get; set; }
        public List<ClassificationIdentifier> Conflicts { get; set; }
    }
    public static class UsedByModelExtensions
    {
        /// <summary>
        /// Produces one UsedByModel per distinct borehole id. Boreholes found in state come first,
        /// sorted by name. Ids whose lookup throws come after, labelled "Unknown &lt;id&gt;" and
        /// sorted by that label. For example, ids b2 (named Alpha) and x9 (missing) give [Alpha,
        /// Unknown x9]. A null state makes every lookup throw, so all entries become Unknown.
        /// </summary>
        public static List<UsedByModel> ToModel(this IEnumerable<ClassificationIdentifier> usedMinerals, ProjectState state)
        {
            var retVal = new List<UsedByModel>();
            // Distinct keeps each id from reaching the Add calls below twice, since a repeated key
            // would throw there.
            var boreholes = usedMinerals.Select(x => x.BoreholeId).Distinct();

            var boreholeNames = new Dictionary<string, string>();
            var unknownBoreholeNames = new Dictionary<string, string>();

            foreach (var boreholeId in boreholes)
            {
                try
                {
                    var borehole = state.Boreholes[boreholeId];
                    boreholeNames.Add(boreholeId, borehole.Name);
                }
                catch
                {
                    unknownBoreholeNames.Add(boreholeId, $"Unknown {boreholeId}");
                }
            }

            foreach (var borehole in boreholeNames.OrderBy(x => x.Value))
            {
                retVal.Add(usedMinerals
                    .Where(x => x.BoreholeId == borehole.Key)
                    .ToModel(borehole.Key, borehole.Value));
            }

            foreach (var borehole in unknownBoreholeNames.OrderBy(x => x.Value))
            {
                retVal.Add(usedMinerals
                    .Where(x => x.BoreholeId == borehole.Key)
                    .ToModel(borehole.Key, borehole.Value));
            }

            return retVal;
        }

        /// <summary>
        /// Fills one entry for every Sensor enum value, so consumers can index any sensor without
        /// checking for a key. For a borehole whose identifiers use only one sensor, that sensor
        /// maps to true and all others to false.
        /// </summary>
        private static UsedByModel ToModel(this IEnumerable<ClassificationIdentifier> identifiers, string boreholeId, string boreholeName)
        {
            var retVal = new UsedByModel
            {
                BoreholeName = boreholeName,
                BoreholeId = boreholeId,
                Sensors = new Dictionary<global::IXTADOR.Shared.Services.Sensor, bool>()
            };

            foreach (var sensor in Enum.GetValues(typeof(global::IXTADOR.Shared.Services.Sensor)).Cast<global::IXTADOR.Shared.Services.Sensor>())
            {
                var results = identifiers.Where(x => x.SensorId == sensor);

                retVal.Sensors.Add(sensor, results.Count() > 0);
            }
            return retVal;
        }

        public static List<ProductCountModel> ToProductCountModel(this IEnumerable<ClassificationIdentifier> usedMinerals, ProjectState state, ProductStatus productStatus)
        {
            // Any null input yields null rather than an empty list.
            if (productStatus == null || state == null || usedMinerals == null) return null;

            var retVal = new List<ProductCountModel>();
            // usedMinerals is enumerated again later, once per resolved borehole.
            var boreholes = usedMinerals.Select(x => x.BoreholeId).Distinct();

            var boreholeNames = new Dictionary<string, BoreholeState>();

            foreach (var boreholeId in boreholes)
            {
                try
                {
                    var borehole = state.Boreholes[boreholeId];
                    boreholeNames.Add(boreholeId, borehole);
                }
                catch (Exception)
                { }
            }

            foreach (var borehole in boreholeNames.OrderBy(x => x.Value.Name))
            {
                // The full identifier list is passed down, and the private overload filters it to
                // this borehole's _id.
                retVal.Add(usedMinerals.ToProductCountModel(borehole.Value, productStatus));
            }

            return retVal;
        }

        private static ProductCountModel ToProductCountModel(
            this IEnumerable<ClassificationIdentifier> identifiers,
            BoreholeState borehole,
            ProductStatus productStatus)
        {
            var retVal = new ProductCountModel
            {
                BoreholeName = borehole.Name,
                BoreholeId = borehole._id,
                Sensors = new Dictionary<global::IXTADOR.Shared.Services.Sensor, ProductBreakdown>()
            };

            var results = identifiers.Where(x => x.BoreholeId == borehole._id);
            // A missing BoxCount counts as 0, which makes every count for that borehole 0.
            var boxCount = borehole.BoxCount ?? 0;


            foreach (var sensor in Enum.GetValues(typeof(global::IXTADOR.Shared.Services.Sensor)).Cast<global::IXTADOR.Shared.Services.Sensor>())
            {
                var sensorResults = results.Where(x => x.SensorId == sensor);
                int valid = 0;
                int outOfDate = 0;
                // Each identifier for this sensor adds the whole box count to one bucket. For
                // example, BoxCount 12 with one current and one out-of-date classification gives
                // Valid 12, OutOfDate 12 and Total 24.
                foreach (var result in sensorResults)
                {
                    var val = productStatus.IsOutOfDate(borehole._id, sensor, result.ClassificationGroup);
                    // A status that is neither false nor true adds to neither bucket, so it is
                    // left out of Total as well.
                    if (val == false) valid += boxCount;
                    else if (val == true) outOfDate += boxCount;
                }
                var model = new ProductBreakdown
                {
                    OutOfDate = outOfDate,
                    Valid = valid,
                    Total = valid + outOfDate
                };
                // Every Sensor enum value gets an entry, with zeros where no identifier uses that
                // sensor.
                retVal.Sensors.Add(sensor, model);
            }
            return retVal;
        }

    }
}
