/*
 * Reports, for one borehole, how many mineral map availability entries exist against how many
 * sensors it has, with a sort key, a completeness flag and capture dates. The constructor only
 * stores the borehole, so the counts stay at zero from the initial empty list until Update or
 * OnResume copies the borehole's MineralMapAvailability into MineralMaps and derives CaptureDates
 * from it. AllSensors is set from outside, and the setters of both collections raise notifications
 * for every property computed from them. It also holds an InterpretationCompletedData as its base
 * dependency and exposes it through the IDependent interface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Files;
using IXTADOR.Shared.Services.General;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic;
using Mitatix.App.Common.UserControls;
using Mitatix.App.Common.UserControls.Interfaces.Dependencies;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.DisplayModels.DetailsListComponents
{
    public class MineralMapsData : IFractionData, INotifyPropertyChanged, ISensorComponent,
         INewerDependencyNotifier<InterpretationCompletedData>, IDependent<InterpretationCompletedData>, IDependent, INewerDependencyNotifier
    {
        private CaptureDates captureDates;
        private BoreholeState borehole;
        private IEnumerable<ISensorTitle> allSensors;
        /// <summary>
        /// The typed dependency, returned as IBaseDependency through the explicit IDependent member
        /// and checked by the IsBaseNewer helper.
        /// </summary>
        private InterpretationCompletedData baseDependency;

        public int Numerator => this.MineralMapGeneratedCount;
        /// <summary>
        /// Null rather than 0 when no non-null sensors are known.
        /// </summary>
        public int? Denominator => this.SensorCount <= 0 ? (int?) null : this.SensorCount;

        public CaptureDates CaptureDates
        {
            get
            {
                return this.captureDates;
            }
            set
            {
                MineralMapsData mineralMapsData = this;
                if (object.Equals((object)this.captureDates, (object)value))
                    return;
                this.captureDates = value;
                mineralMapsData.OnPropertyChanged(nameof(CaptureDates));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler changedEventHandler = this.PropertyChanged;
            if (changedEventHandler == null)
                return;
            changedEventHandler((object)this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts as an empty list so MineralMapGeneratedCount, Numerator and SortBy read 0 before
        /// the first Update.
        /// </summary>
        private IEnumerable<ProjectImageProductSectionAvailabilityDto> mineralMaps = (IEnumerable<ProjectImageProductSectionAvailabilityDto>) new List<ProjectImageProductSectionAvailabilityDto>();

        public string Name { get; } = "Mineral Maps";

        public MineralMapsData(BoreholeState borehole)
        {
            // Update is not called here, so the counts reflect the empty initial list until
            // OnResume or Update runs.
            this.Borehole = borehole;
        }

        public BoreholeState Borehole
        {
            get
            {
                return this.borehole;
            }
            set
            {
                MineralMapsData mineralMapsData = this;
                if (object.Equals((object)this.borehole, (object)value))
                    return;
                this.borehole = value;
                mineralMapsData.OnPropertyChanged(nameof(Borehole));
            }
        }

        public void OnResume()
        {
            this.Update();
        }

        public void Update()
        {
            // MineralMaps is assigned first because CaptureDates is derived from the new value
            // through the property; this step reads Borehole directly, so Borehole must already be
            // set.
            this.MineralMaps = this.Borehole.MineralMapAvailability;
            this.CaptureDates = this.MineralMaps.GetCaptureDates();
        }

        public IEnumerable<ProjectImageProductSectionAvailabilityDto> MineralMaps
        {
            get
            {
                return this.mineralMaps;
            }
            set
            {
                MineralMapsData mineralMapsData = this;
                // Sequences compare by reference here, so assigning the same object notifies
                // nothing, while a different object notifies every property derived from the maps,
                // Sensors included.
                if (object.Equals((object)this.mineralMaps, (object)value))
                    return;
                this.mineralMaps = value;
                mineralMapsData.OnPropertyChanged("MineralMapGeneratedCount");
                mineralMapsData.OnPropertyChanged("Numerator");
                mineralMapsData.OnPropertyChanged("MineralMapGenerated");
                mineralMapsData.OnPropertyChanged("SortBy");
                mineralMapsData.OnPropertyChanged(nameof(Sensors));
                mineralMapsData.OnPropertyChanged(nameof(MineralMaps));
            }
        }

        public int MineralMapGeneratedCount
        {
            get
            {
                IEnumerable<ProjectImageProductSectionAvailabilityDto> mineralMaps = this.MineralMaps;
                return mineralMaps == null ? 0 : mineralMaps.Count<ProjectImageProductSectionAvailabilityDto>();
            }
        }

        /// <summary>
        /// True only with at least one sensor and at least as many map entries as sensors; e.g. 4
        /// maps for 3 sensors is true, and any count with 0 sensors is false.
        /// </summary>
        public bool MineralMapGenerated => this.SensorCount > 0 && this.MineralMapGeneratedCount >= this.SensorCount;

        public IEnumerable<ISensorTitle> AllSensors
        {
            get
            {
                return this.allSensors;
            }
            set
            {
                MineralMapsData mineralMapsData = this;
                if (object.Equals((object)this.allSensors, (object)value))
                    return;
                this.allSensors = value;
                mineralMapsData.OnPropertyChanged("SensorCount");
                mineralMapsData.OnPropertyChanged("Denominator");
                mineralMapsData.OnPropertyChanged("MineralMapGenerated");
                mineralMapsData.OnPropertyChanged("SortBy");
                mineralMapsData.OnPropertyChanged(nameof(AllSensors));
            }
        }

        /// <summary>
        /// Exposes the availability entries themselves as the sensor list through a cast, which is
        /// why the MineralMaps setter also notifies Sensors.
        /// </summary>
        public IEnumerable<ISensorTitle> Sensors => (IEnumerable<ISensorTitle>) this.MineralMaps;

        public int SensorCount
        {
            get
            {
                IEnumerable<ISensorTitle> allSensors = this.AllSensors;
                // Null entries are not counted as sensors.
                return allSensors == null ? 0 : allSensors.Count<ISensorTitle>((Func<ISensorTitle, bool>) (x => x != null));
            }
        }

        /// <summary>
        /// The int count in the second branch is widened to float, so the boxed value is always a
        /// float; e.g. 2 maps for 4 sensors gives 0.5, and 2 maps with no sensors gives 2.0.
        /// </summary>
        public object SortBy => this.SensorCount > 0 ? (float) this.MineralMapGeneratedCount / (float) this.SensorCount : this.MineralMapGeneratedCount;

        public InterpretationCompletedData BaseDependency
        {
            get
            {
                return this.baseDependency;
            }
            set
            {
                MineralMapsData mineralMapsData = this;
                if (object.Equals((object)this.baseDependency, (object)value))
                    return;
                this.baseDependency = value;
                // Also raises the explicit interface member's fully qualified name, so listeners
                // watching IDependent.BaseDependency see the change as well as those watching the
                // public property.
                mineralMapsData.OnPropertyChanged("Mitatix.App.Common.UserControls.Interfaces.Dependencies.IDependent.BaseDependency");
                mineralMapsData.OnPropertyChanged(nameof(BaseDependency));
            }
        }

        IBaseDependency IDependent.BaseDependency => (IBaseDependency) this.BaseDependency;

        /// <summary>
        /// Delegates to the shared extension helper with this instance, and is evaluated afresh on
        /// every read.
        /// </summary>
        public bool IsBaseNewer => NewerDependencyNotifierExtensions.IsBaseNewer<InterpretationCompletedData>(this);
    }
}
