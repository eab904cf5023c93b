/*
 * Reports, for one borehole, how many dominant-material classification mappings exist against how
 * many sensors it has, as a numerator and denominator with a sort key and a readiness flag. Update
 * pulls the mappings from the borehole's spectral classification and stores them in
 * Classifications, while AllSensors is supplied from outside. Every computed value is read on
 * demand from those two collections, so each collection's setter raises a change notification for
 * every property name derived from it, letting bound views re-read them. The constructor runs
 * Update once, and OnResume runs it again.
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

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class InterpretationReadyData : IFractionData, INotifyPropertyChanged, ISensorComponent
    {
        private CaptureDates captureDates;
        private BoreholeState borehole;
        private IEnumerable<ISensorTitle> allSensors;

        public int Numerator => InterpretationReadyCount;
        /// <summary>
        /// Gives null rather than 0 when there are no sensors, that is when AllSensors is unset,
        /// empty or holds only nulls.
        /// </summary>
        public int? Denominator => SensorCount <= 0 ? (int?) null : SensorCount;
        public CaptureDates CaptureDates
        {
            get
            {
                return this.captureDates;
            }
            set
            {
                InterpretationReadyData interpretationReadyData = this;
                if (object.Equals((object)this.captureDates, (object)value))
                    return;
                this.captureDates = value;
                interpretationReadyData.OnPropertyChanged(nameof(CaptureDates));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check so the check and the call use the
        /// same delegate; without an argument the name defaults to the calling member through
        /// CallerMemberName.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
            if (changedEventHandler == null)
                return;
            changedEventHandler((object)this, new PropertyChangedEventArgs(propertyName));
        }

        private List<ClassificationMapping> classifications = new List<ClassificationMapping>();

        public string Name { get; } = "Interpretation Ready";

        /// <summary>
        /// Update runs straight away and reads Borehole.SpectralClassification, so the borehole
        /// passed in must not be null.
        /// </summary>
        public InterpretationReadyData(BoreholeState borehole)
        {
            this.Borehole = borehole;
            this.Update();
        }

        public BoreholeState Borehole
        {
            get
            {
                return this.borehole;
            }
            set
            {
                InterpretationReadyData interpretationReadyData = this;
                if (object.Equals((object)this.borehole, (object)value))
                    return;
                this.borehole = value;
                interpretationReadyData.OnPropertyChanged(nameof(Borehole));
            }
        }

        public List<ClassificationMapping> Classifications
        {
            get
            {
                return this.classifications;
            }
            set
            {
                InterpretationReadyData interpretationReadyData = this;
                // Lists compare by reference here, so a freshly built list always counts as a
                // change and notifies the count, the fraction, the readiness flag, the sort key
                // and Sensors, which all derive from this list.
                if (object.Equals((object)this.classifications, (object)value))
                    return;
                this.classifications = value;
                interpretationReadyData.OnPropertyChanged("InterpretationReadyCount");
                interpretationReadyData.OnPropertyChanged("Numerator");
                interpretationReadyData.OnPropertyChanged("InterpretationReady");
                interpretationReadyData.OnPropertyChanged("SortBy");
                interpretationReadyData.OnPropertyChanged("Sensors");
                interpretationReadyData.OnPropertyChanged(nameof(Classifications));
            }
        }

        public int InterpretationReadyCount
        {
            get
            {
                List<ClassificationMapping> classifications = this.Classifications;
                return classifications == null ? 0 : classifications.Count<ClassificationMapping>();
            }
        }

        /// <summary>
        /// True only with at least one sensor and a mapping count that reaches the sensor count;
        /// e.g. 3 mappings for 3 sensors is ready, 2 for 3 is not, and any count with 0 sensors is
        /// not.
        /// </summary>
        public bool InterpretationReady => this.SensorCount > 0 && this.InterpretationReadyCount >= this.SensorCount;

        /// <summary>
        /// Exposes the filtered mappings themselves as the sensor list through a cast, so Sensors
        /// changes whenever Classifications does.
        /// </summary>
        public IEnumerable<ISensorTitle> Sensors => (IEnumerable<ISensorTitle>) this.Classifications;

        public IEnumerable<ISensorTitle> AllSensors
        {
            get
            {
                return this.allSensors;
            }
            set
            {
                InterpretationReadyData interpretationReadyData = this;
                if (object.Equals((object)this.allSensors, (object)value))
                    return;
                this.allSensors = value;
                interpretationReadyData.OnPropertyChanged("SensorCount");
                interpretationReadyData.OnPropertyChanged("Denominator");
                interpretationReadyData.OnPropertyChanged("InterpretationReady");
                interpretationReadyData.OnPropertyChanged("SortBy");
                interpretationReadyData.OnPropertyChanged(nameof(AllSensors));
            }
        }

        public int SensorCount
        {
            get
            {
                IEnumerable<ISensorTitle> allSensors = this.AllSensors;
                // Null entries are skipped, so a sequence of 4 items with one null counts as 3
                // sensors.
                return allSensors == null ? 0 : allSensors.Count<ISensorTitle>((Func<ISensorTitle, bool>) (x => x != null));
            }
        }

        /// <summary>
        /// With sensors present this is the ready fraction, e.g. 2 of 3 gives about 0.667; with
        /// none it falls back to the raw count, e.g. 2 gives 2.0, so rows without sensors still
        /// order by their mapping count.
        /// </summary>
        public float SortBy => this.SensorCount <= 0 ? (float) this.InterpretationReadyCount : (float) this.InterpretationReadyCount / (float) this.SensorCount;

        public void Update()
        {
            // Keeps only mappings whose group library file type equals the DominantMaterial
            // constant; if any link in the chain to the mapping list is null, Classifications
            // keeps its previous value.
            if (this.Borehole.SpectralClassification?.ClassificationMappings?.Object != null)
                this.Classifications = this.Borehole.SpectralClassification.ClassificationMappings.Object.Where<ClassificationMapping>((Func<ClassificationMapping, bool>) (x => x.ClassificationGroup.LIB_FILETYPEID == (int)ServiceConstants.GlobalLibraryType.DominantMaterial)).ToList<ClassificationMapping>();
            // Raised even when Classifications was not replaced, so bound views re-read the
            // fraction after every Update.
            this.OnPropertyChanged("Numerator");
            this.OnPropertyChanged("Denominator");
            this.OnPropertyChanged("CaptureDates");
        }

        public void OnResume()
        {
            this.Update();
        }
    }
}
