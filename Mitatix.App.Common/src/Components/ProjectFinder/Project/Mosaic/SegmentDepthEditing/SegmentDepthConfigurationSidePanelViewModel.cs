/*
 * Backs a side panel that shows and edits the overlay settings and pixel-size statistics for one
 * borehole, reading from the store's AppState. Each Update first runs Initialize, which on its
 * first call captures the borehole id from navigation state and takes that borehole's
 * configuration. Later updates only refresh the loading flag and the average and standard
 * deviation values for that same borehole. Every setter skips unchanged values, so change
 * notifications fire only on real changes.
 */
using Mitatix.App.Common.Redux;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Newtonsoft.Json;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.SegmentDepthEditing
{
   public class SegmentDepthConfigurationSidePanelViewModel : MvxComponent<AppState>
   {
      public string Title { get; } = "Overlay";
      private readonly IStore<AppState> _store;

      private SegmentDepthConfiguration _configuration;

      private double _focusedAveragePixelSize;
      private double _focusedStandardDeviationPixelSize;

      public SegmentDepthConfigurationSidePanelViewModel(IStore<AppState> store) : base(store)
      {
         _store = store;
      }

      /// <summary>
      /// Opacity is derived from the configuration, so a new configuration also raises Opacity for
      /// bindings to re-read.
      /// </summary>
      public SegmentDepthConfiguration Configuration
      {
         get { return _configuration; }
         set
         {
            if (Equals(_configuration, value))
            {
               return;
            }

            _configuration = value;
            RaisePropertyChanged(() => Opacity);
            RaisePropertyChanged(() => Configuration);
         }
      }

      public double AveragePixelSize
      {
         get { return _focusedAveragePixelSize; }
         set
         {
            if (_focusedAveragePixelSize == value)
            {
               return;
            }

            _focusedAveragePixelSize = value;
            RaisePropertyChanged(() => AveragePixelSize);
         }
      }

      public double StandardDeviationPixelSize
      {
         get { return _focusedStandardDeviationPixelSize; }
         set
         {
            if (_focusedStandardDeviationPixelSize == value)
            {
               return;
            }

            _focusedStandardDeviationPixelSize = value;
            RaisePropertyChanged(() => StandardDeviationPixelSize);
         }
      }


      private string _boreholeId;
      private bool _initialized;

      /// <summary>
      /// Guarded by _initialized, so the borehole id and configuration are taken only once; later
      /// updates keep the first borehole even if navigation moves to another.
      /// </summary>
      public void Initialize(AppState appState)
      {
         if (!_initialized)
         {
            _initialized = true;
            _boreholeId = appState.NavigationState.BoreholeId;

            Configuration = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId).Configuration;
         }
      }

      /// <summary>
      /// Calling Initialize here makes the first update do the setup, so _boreholeId is set before
      /// the lookup below.
      /// </summary>
      protected override void Update(AppState appState)
      {
         Initialize(appState);

         var boreholeSegmentState = appState.SegmentDepthEditingState.GetBoreholeSegmentState(_boreholeId);
         IsLoading = boreholeSegmentState.IsDownloading();
         AveragePixelSize = boreholeSegmentState.GetAverageSegmentPixelSize();
         StandardDeviationPixelSize = boreholeSegmentState.GetStandardDeviationSegmentPixelSize();
      }

      /// <summary>
      /// Exposed as a percentage of the stored 0 to 1 OverlayOpacity: 0.35 reads as 35, and setting
      /// 80 stores 0.8. It reads through Configuration, so Initialize must have assigned one first.
      /// </summary>
      public double Opacity
      {
         get { return Configuration.OverlayOpacity * 100; }
         set
         {
            if (Opacity == value)
            {
               return;
            }

            // Writes into the existing configuration object rather than assigning a new one, so
            // only Opacity is raised, not Configuration.
            Configuration.OverlayOpacity = value / 100d;
            RaisePropertyChanged(() => Opacity);
         }
      }

      private bool _isLoading;

      public bool IsLoading
      {
         get { return _isLoading; }
         set
         {
            if (_isLoading == value)
               return;
            _isLoading = value;
            RaisePropertyChanged(() => IsLoading);
         }
      }
   }
}
