/*
 * Lets the user pick a colour palette that overrides a depth report's graph colours. The first
 * initialization preselects the palette whose title matches the report's saved setting. If no
 * report is set or no title matches, it falls back to the fifth entry of ColorPalettes. Applying
 * writes the palette title into the report's settings, passes a workspace settings object with the
 * same title to ApplyCallback and closes. Cancel closes without touching the report. Store updates
 * call Initialize, but the guard flag limits the preselection to the first call.
 */
using Mitatix.App.Common.Redux;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using IXTADOR.Shared.Services.General.Colour;
using MvvmCross.Core.ViewModels;
using System.Linq;
using System;
using IXTADOR.Shared.Services.Report;
using DepthReportOverrideGraphColorsSettings = IXTADOR.Shared.Services.Report.OverrideGraphColoursSettings;
using IXTADOR.Shared.Services.Workspace.DataTransferObjects;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.Dialogs
{
    public class OverrideGraphColoursSettingsDialogViewModel : MvxComponent<AppState>
    {
        private Action<OverrideGraphColorsSettings> _applyCallback;
        private ColorPaletteDisplayModel _selectedColorPalette;
        /// <summary>
        /// Volatile so that a read of the guard sees the latest write made on any thread.
        /// </summary>
        private volatile bool _initialized;


        public List<ColorPaletteDisplayModel> ColorPalettes { get; } = ColorPaletteDisplayModel.ColorPalettes;

        public OverrideGraphColoursSettingsDialogViewModel(IStore<AppState> store)
            : base(store)
        {
        }

        public Action<OverrideGraphColorsSettings> ApplyCallback
        {
            get => _applyCallback;
            set
            {
                if (Equals(_applyCallback, value))
                {
                    return;
                }
                _applyCallback = value;
                // ApplyChangesCommand returns a new command on every read, so raising its change
                // makes bindings fetch a fresh instance.
                RaisePropertyChanged(PropertyNames.ApplyChangesCommand);
                RaisePropertyChanged(PropertyNames.ApplyCallback);
            }
        }

        public ICommand ApplyChangesCommand => new MvxCommand(ApplyChangesCommandHandler);

        public ICommand CancelCommand => new MvxCommand(CancelCommandHandler);

        public ColorPaletteDisplayModel SelectedColorPalette
        {
            get => _selectedColorPalette;
            set
            {
                if (Equals(_selectedColorPalette, value))
                {
                    return;
                }
                _selectedColorPalette = value;
                RaisePropertyChanged(PropertyNames.ApplyChangesCommand);
                RaisePropertyChanged(PropertyNames.SelectedColorPalette);

                RaisePropertyChanged(() => SelectedColorPalette);
            }
        }

        /// <summary>
        /// Later calls return a completed task without reselecting, so a palette the user picked is
        /// not overwritten by store updates.
        /// </summary>
        public override Task Initialize()
        {
            if (_initialized)
            {
                return Task.FromResult(true);
            }

            _initialized = true;

            // Title match uses ordinal string equality; a null report or null settings yields
            // null, so the fallback entry is chosen.
            SelectedColorPalette = ColorPalettes.FirstOrDefault(x => x.Title == DepthReport?.OverrideGraphColoursSettings?.SelectedColorPalette) 
                                        ?? ColorPalettes[4];
            return base.Initialize();
        }

        /// <summary>
        /// Requires DepthReport and SelectedColorPalette to be set. The report is updated before
        /// the callback runs, and the dialog closes last.
        /// </summary>
        private void ApplyChangesCommandHandler()
        {
            var depthReportOverrideGraphColorsSettings = ToDepthReportOverrideGraphColorsSettings(SelectedColorPalette);
            var workspaceOverrideGraphColorsSettings = ToWorkspaceOverrideGraphColorsSettings(SelectedColorPalette);
            DepthReport.OverrideGraphColoursSettings = depthReportOverrideGraphColorsSettings;
            ApplyCallback?.Invoke(workspaceOverrideGraphColorsSettings);
            Close(this);
        }

        private void CancelCommandHandler()
        {
            Close(this);
        }

        private DefaultDepthReport _depthReport;
        public DefaultDepthReport DepthReport
        {
            get => _depthReport;
            set
            {
                if (Equals(_depthReport, value))
                {
                    return;
                }
                _depthReport = value;
                RaisePropertyChanged(PropertyNames.ApplyChangesCommand);
                RaisePropertyChanged(PropertyNames.DepthReport);

                RaisePropertyChanged(() => DepthReport);
            }
        }

        protected override void Update(AppState state)
        {
            Initialize();
        }

        /// <summary>
        /// Maps the palette to the report-side settings type by title only.
        /// </summary>
        private static DepthReportOverrideGraphColorsSettings ToDepthReportOverrideGraphColorsSettings(ColorPaletteDisplayModel selectedColorPalette)
        {
            return new DepthReportOverrideGraphColorsSettings
            {
                SelectedColorPalette = selectedColorPalette.Title
            };
        }
        /// <summary>
        /// Maps the palette to the workspace-side settings type, again carrying only the title.
        /// </summary>
        private static OverrideGraphColorsSettings ToWorkspaceOverrideGraphColorsSettings(ColorPaletteDisplayModel selectedColorPalette)
        {
            return new OverrideGraphColorsSettings
            {
                ColorPalette = selectedColorPalette.Title
            };
        }
    }
}
