/*
 * Counts a borehole's spectral classification mappings that were edited and belong to the
 * dominant-material library type, and shows that count as a fraction of the available sensors.
 * Update pulls the filtered mappings from the borehole and derives the capture-date range from
 * their modified dates. AllSensors is supplied from outside and sets the denominator. Each setter
 * raises notices for the values derived from it, so bindings on the fraction, sort key and
 * completion flag refresh. A CoreMaskData base dependency is exposed through IDependent, and its
 * newer-than check is delegated to a shared extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification.DataTransferObjects;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class InterpretationEditedData : IFractionData, INotifyPropertyChanged, ISensorComponent, INewerDependencyNotifier<CoreMaskData>, INewerBaseDependency
    {

        private CaptureDates captureDates;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Numerator => InterpretationEditedCount;

        /// <summary>
        /// Zero sensors yields null rather than 0, so the fraction has no denominator instead of
        /// dividing by zero; three sensors yields 3.
        /// </summary>
        public int? Denominator
        {
            get
            {
                return SensorCount <= 0 ? (int?)null : SensorCount;
            }
        }

        public CaptureDates CaptureDates
        {
            get
            {
                return captureDates;
            }
            set
            {
                if (object.Equals(captureDates, value))
                {
                    return;
                }
                captureDates = value;
                OnPropertyChanged(nameof(CaptureDates));
            }
        }

        public string Name { get; } = "Interpretation Edited";

        private BoreholeState borehole;
        /// <summary>
        /// Starts as an empty list so the counts read 0 before Update finds any mappings.
        /// </summary>
        private List<ClassificationMapping> interpretationEditedClassifications = new List<ClassificationMapping>();

        public InterpretationEditedData(BoreholeState borehole)
        {
            Borehole = borehole ?? throw new ArgumentNullException(nameof(borehole));

            Update();
        }


        public BoreholeState Borehole
        {
            get
            {
                return borehole;
            }
            set
            {
                if (object.Equals(borehole, value))
                {
                    return;
                }
                borehole = value;
                OnPropertyChanged(nameof(Borehole));
            }
        }

        public List<ClassificationMapping> InterpretationEditedClassifications
        {
            get
            {
                return interpretationEditedClassifications;
            }
            set
            {
                if (object.Equals(interpretationEditedClassifications, value))
                {
                    return;
                }
                interpretationEditedClassifications = value;
                OnPropertyChanged(nameof(InterpretationEditedCount));
                OnPropertyChanged(nameof(Numerator));
                OnPropertyChanged(nameof(InterpretationEdited));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(Sensors));
                OnPropertyChanged(nameof(InterpretationEditedClassifications));
            }
        }

        public int InterpretationEditedCount => InterpretationEditedClassifications?.Count() ?? 0;

        /// <summary>
        /// True only when at least one sensor exists and the edits reach the sensor count: 3 edits
        /// over 3 sensors is true, 2 over 3 is false, and 0 over 0 is false.
        /// </summary>
        public bool InterpretationEdited => SensorCount > 0 && InterpretationEditedCount >= SensorCount;

        public IEnumerable<ISensorTitle> Sensors => InterpretationEditedClassifications;

        private IEnumerable<ISensorTitle> allSensors;
        public IEnumerable<ISensorTitle> AllSensors
        {
            get
            {
                return allSensors;
            }
            set
            {
                if (object.Equals(allSensors, value))
                {
                    return;
                }
                allSensors = value;
                OnPropertyChanged(nameof(SensorCount));
                OnPropertyChanged(nameof(Denominator));
                OnPropertyChanged(nameof(InterpretationEdited));
                OnPropertyChanged(nameof(SortBy));
                OnPropertyChanged(nameof(AllSensors));
            }
        }

        /// <summary>
        /// Null entries in AllSensors are not counted, so a list of four with one null gives 3.
        /// </summary>
        public int SensorCount => AllSensors?.Count(x => x != null) ?? 0;

        /// <summary>
        /// The sort key is a float ratio when sensors exist (3 edits of 4 sensors gives 0.75), but
        /// falls back to the plain int count when there are none.
        /// </summary>
        public object SortBy => SensorCount > 0 ? (float)InterpretationEditedCount / SensorCount : InterpretationEditedCount;

        private CoreMaskData baseDependency;

        public CoreMaskData BaseDependency
        {
            get
            {
                return baseDependency;
            }
            set
            {
                if (object.Equals(baseDependency, value))
                {
                    return;
                }
                baseDependency = value;
                // Raised under the fully qualified name of the explicit IDependent.BaseDependency
                // member, so listeners watching that interface member by name also hear the
                // change.
                OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                OnPropertyChanged(nameof(BaseDependency));
            }
        }

        IBaseDependency IDependent.BaseDependency => BaseDependency;

        public bool IsBaseNewer => NewerDependencyNotifierExtensions.IsBaseNewer<CoreMaskData>(this);

        public void Update()
        {
            // When the borehole has no mapping list, the previous edited list and capture dates
            // are kept, but the notices below are still raised.
            if (Borehole.SpectralClassification?.ClassificationMappings?.Object != null)
            {
                // ToList builds a new list on every call, so the setter's reference comparison
                // treats it as changed and raises all the count notices again.
                InterpretationEditedClassifications = Borehole.SpectralClassification.ClassificationMappings.Object
                    .Where(x => x.ClassificationEdited && x.ClassificationGroup.LIB_FILETYPEID == (int)ServiceConstants.GlobalLibraryType.DominantMaterial)
                    .ToList();
                CaptureDates = GetInterpretationEditedCaptureDates(InterpretationEditedClassifications);
            }

            OnPropertyChanged(nameof(Numerator));
            OnPropertyChanged(nameof(Denominator));
            OnPropertyChanged(nameof(CaptureDates));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnResume()
        {
            Update();
        }

        /// <summary>
        /// Returns null when no mapping has a modified date. Otherwise the earliest and latest of
        /// those dates become Oldest and Latest, so a single dated mapping gives a range whose two
        /// ends are equal.
        /// </summary>
        private static CaptureDates GetInterpretationEditedCaptureDates(List<ClassificationMapping> classificationQAQCs)
        {
            var classificationMappingWithModifiedDates = classificationQAQCs.Where(x => x.ModifiedDate != null);

            if (classificationMappingWithModifiedDates.Any() == false)
                return null;

            var maxModifiedDate = classificationMappingWithModifiedDates.Max(x => x.ModifiedDate);
            var minModifiedDate = classificationMappingWithModifiedDates.Min(x => x.ModifiedDate);

            return new CaptureDates()
            {
                Latest = maxModifiedDate,
                Oldest = minModifiedDate
            };
        }
    }
}
