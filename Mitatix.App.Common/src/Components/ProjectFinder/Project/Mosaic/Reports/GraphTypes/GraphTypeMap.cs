/*
 * Holds two fixed catalogues of chart types, one for mineral reports and one for spectral reports,
 * and answers questions about them through extension methods. Each catalogue entry pairs a display
 * type with its allowed settings, optional entry requirements, optional traits and, for two band
 * types, a custom builder. Private factory methods build these parts and return new arrays on
 * every call, so no two entries share setting or requirement objects. AllowsSetting checks a
 * setting's requirements against a depth report. GetGraphType looks a display type up in the
 * spectral list first, then in the mineral list.
 */
using IXTADOR.Shared.Services.Report;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes.Builders;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Reports.GraphTypes
{
    /// <summary>
    /// Lists the chart types offered by mineral and spectral reports, with their settings,
    /// requirements and traits, and answers questions about them.
    /// </summary>
    public static class GraphTypeMap
    {
        /// <summary>
        /// A fresh array is returned on each call, so no two graph types share setting instances.
        /// </summary>
        private static ReportSettingModel[] GetMineralReportGraphTypeCommonSettings()
        {
            // Grid, Stacked and Fill get no requirements here, so AllowsSetting answers from
            // whatever requirement list the model holds by default.
            return new ReportSettingModel[]
            {
                new ReportSettingModel(ReportSettingType.Grid),
                new ReportSettingModel(ReportSettingType.Stacked),
                new ReportSettingModel(ReportSettingType.Fill)
            };
        }

        /// <summary>
        /// Mineral reports offer three stackable types first, then the same spectral types as the
        /// spectral list; each entry holds its own model instance, separate from the spectral list.
        /// </summary>
        public static ObservableCollection<ReportGraphTypeModel> MineralReportGraphTypes { get; } = new ObservableCollection<ReportGraphTypeModel>  {
                        new ReportGraphTypeModel(ReportDisplayType.Line)
                        {
                            // The two lists have twelve entries each. Line, VerticalBar and Step
                            // appear only here. The three Overlay types appear only in the
                            // spectral list. Each factory call runs again for each entry, so Line
                            // and Step get separate arrays even though their contents match.
                            AvailableReportSettings = GetMineralReportGraphTypeCommonSettings(),
                            Properties = GetStackableWithDynamicZoomSeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.VerticalBar)
                        {
                            AvailableReportSettings = GetMineralReportGraphTypeCommonSettings(),
                            Properties = GetStackableSeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Step)
                        {
                            AvailableReportSettings = GetMineralReportGraphTypeCommonSettings(),
                            Properties = GetStackableWithDynamicZoomSeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Heatmap)
                        {
                            AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                            Requirements = new IReportRequirement[] { new OneOrTwoSeriesVisibleRequirement() },
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Line2d)
                        {
                            AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Bar)
                        {
                            AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Step2d)
                        {
                            AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.StackedStep2d)
                        {
                            AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Bubble)
                        {
                            AvailableReportSettings = GetBubbleSpectralReportGraphTypeCommonSettings(),
                            Requirements = GetTwoSeriesVisibleRequirements()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.Band)
                        {
                            AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                            Requirements = GetTwoSeriesVisibleRequirements(),
                            Properties = GetOverlaySeriesProperties()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.BandIntersect)
                        {
                            AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                            Requirements = GetTwoSeriesVisibleRequirements(),
                            CustomBuilder = new BandIntersectGraphTypeBuilder()
                        },
                        new ReportGraphTypeModel(ReportDisplayType.BandBestFit)
                        {
                            AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                            Requirements = GetTwoSeriesVisibleRequirements(),
                            CustomBuilder = new BandBestFitGraphTypeBuilder()
                        }
                    };

        /// <summary>
        /// Settings shared by multi-series spectral types; each setting is available only when all
        /// its requirements are met.
        /// </summary>
        private static ReportSettingModel[] GetMultiSeriesSpectralReportGraphTypeCommonSettings()
        {
            // In this set, Stacked and Normalize share one rule. They need the first requirement
            // alone, or both requirements in the inner pair. Equalize is stricter: the
            // selected-series check must hold, and so must the OrRequirement. Heatmap needs only
            // the two-series check.
            return new ReportSettingModel[]
            {
                new ReportSettingModel(ReportSettingType.Grid),
                new ReportSettingModel(ReportSettingType.SingleY1CommonScale) //Because the user must to change the normalization in all y label (1 do 4) in UI.
                {
                    Requirements = new IReportRequirement[] { new SelectedSeriesRequirement() }
                },
                new ReportSettingModel(ReportSettingType.SingleY2CommonScale),
                new ReportSettingModel(ReportSettingType.Stacked)
                {
                    Requirements = new IReportRequirement[]
                    {
                        new OrRequirement(
                            new MoreThanTwoSeriesVisibleRequirement(),
                            new AndRequirement(new NotHeatmapRequirement(), new TwoSeriesVisibleRequirement()))
                    }
                },
                new ReportSettingModel(ReportSettingType.Normalize)
                {
                    Requirements = new IReportRequirement[]
                    {
                        new OrRequirement(
                            new MoreThanTwoSeriesVisibleRequirement(),
                            new AndRequirement(new NotHeatmapRequirement(), new TwoSeriesVisibleRequirement()))
                    }
                },
                new ReportSettingModel(ReportSettingType.Equalize)
                {
                    Requirements = new IReportRequirement[]
                    {
                        new SelectedSeriesRequirement(),
                        new OrRequirement(
                            new NotNormalizedRequirement(),
                            new AndRequirement(
                                new IsHeatmapRequirement(),
                                new TwoSeriesVisibleRequirement()),
                        new SingleSeriesVisibleRequirement()
                        )
                    }
                },
                new ReportSettingModel(ReportSettingType.Heatmap)
                {
                    Requirements = new IReportRequirement[] { new TwoSeriesVisibleRequirement() }
                }
            };
        }

        /// <summary>
        /// Bubble keeps all multi-series settings and adds its own bubble settings at the end.
        /// </summary>
        private static ReportSettingModel[] GetBubbleSpectralReportGraphTypeCommonSettings()
        {
            // The multi-series set is built fresh here, so Bubble's copies of Grid, Stacked and
            // the rest are its own objects. ToList is needed because arrays cannot grow.
            var result = GetMultiSeriesSpectralReportGraphTypeCommonSettings().ToList();
            // Appending keeps every multi-series setting, with its requirements, in its original
            // order. BubbleSize is added last with no requirements.
            result.Add(new ReportSettingModel(ReportSettingType.BubbleSize));
            return result.ToArray();
        }

        /// <summary>
        /// Used by the overlay types, which allow filled stacking as well as normalizing.
        /// </summary>
        private static ReportSettingModel[] GetUncompiledSeriesSpectralReportGraphTypeCommonSettings()
        {
            // The three Overlay types use this set, where none of the four settings carries a
            // requirement. Unlike the multi-series set, it offers Fill and has no Equalize,
            // Heatmap or common-scale settings.
            return new ReportSettingModel[]
            {
                new ReportSettingModel(ReportSettingType.Grid),
                new ReportSettingModel(ReportSettingType.Stacked),
                new ReportSettingModel(ReportSettingType.Normalize),
                new ReportSettingModel(ReportSettingType.Fill)
            };
        }

        /// <summary>
        /// Band types allow stacking and normalizing with no series-count requirement on those
        /// settings.
        /// </summary>
        private static ReportSettingModel[] GetBandGraphTypeCommonSettings()
        {
            // The three band types share this set. They differ only in requirements, properties
            // and builder.
            return new ReportSettingModel[]
            {
                new ReportSettingModel(ReportSettingType.Grid),
                new ReportSettingModel(ReportSettingType.Stacked),
                new ReportSettingModel(ReportSettingType.Normalize),
                new ReportSettingModel(ReportSettingType.SingleY1CommonScale)
                {
                    Requirements = new IReportRequirement[] { new SelectedSeriesRequirement() }
                }
            };
        }

        /// <summary>
        /// The three Overlay types use this as their entry requirement.
        /// </summary>
        private static IReportRequirement[] GetMoreThanOneSeriesVisibleRequirements()
        {
            // A fresh one-element array per call, so each Overlay type holds its own requirement
            // object.
            return new IReportRequirement[]
            {
                new MoreThanOneSeriesVisibleRequirement()
                };
        }

        /// <summary>
        /// Bubble and the three band types use this as their entry requirement, in both lists.
        /// </summary>
        private static IReportRequirement[] GetTwoSeriesVisibleRequirements()
        {
            return new IReportRequirement[]
            {
                new TwoSeriesVisibleRequirement()
                };
        }

        /// <summary>
        /// Stackable types are routed to the stacked or 0–100 range rules.
        /// </summary>
        private static ReportPropertyModel[] GetStackableSeriesProperties()
        {
            // Only VerticalBar and OverlayLine2d get the Stackable trait without DynamicZoom.
            return new ReportPropertyModel[]{
                new ReportPropertyModel(ReportPropertyType.Stackable) };
        }

        /// <summary>
        /// Adds dynamic series zoom on top of stacking.
        /// </summary>
        private static ReportPropertyModel[] GetStackableWithDynamicZoomSeriesProperties()
        {
            // Line, Step, OverlayStep2d and OverlayStackedStep2d get both Stackable and
            // DynamicZoom. HasProperty then reports true for either trait type.
            return new ReportPropertyModel[]{
                new ReportPropertyModel(ReportPropertyType.Stackable),
                new ReportPropertyModel(ReportPropertyType.DynamicZoom)};
        }

        /// <summary>
        /// Overlay types are routed to the overlap or 0–100 range rules.
        /// </summary>
        private static ReportPropertyModel[] GetOverlaySeriesProperties()
        {
            // Heatmap, Line2d, Bar, Step2d, StackedStep2d and Band carry this trait in both lists.
            // Bubble, BandIntersect and BandBestFit are given no Properties here.
            return new ReportPropertyModel[]{
                new ReportPropertyModel(ReportPropertyType.Overlay) };
        }

        /// <summary>
        /// Spectral list. Despite their names, the Overlay types carry the stackable trait, not the
        /// overlay trait, and need more than one visible series.
        /// </summary>
        public static ObservableCollection<ReportGraphTypeModel> SpectralReportGraphTypes { get; } = new ObservableCollection<ReportGraphTypeModel> {
                new ReportGraphTypeModel(ReportDisplayType.Heatmap)
                {
                    // GetGraphType returns the entries in this list for every display type it
                    // shares with the mineral list.
                    AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                    Requirements = new IReportRequirement[] { new OneOrTwoSeriesVisibleRequirement() },
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.Line2d) //Display used to spectral (MultiSeries) and stacked line/step
                {
                    AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.Bar)
                {
                    AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.Step2d)
                {
                    AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.StackedStep2d)
                {
                    AvailableReportSettings = GetMultiSeriesSpectralReportGraphTypeCommonSettings(),
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.Bubble)
                {
                    AvailableReportSettings = GetBubbleSpectralReportGraphTypeCommonSettings(),
                    Requirements = GetTwoSeriesVisibleRequirements()
                },
                new ReportGraphTypeModel(ReportDisplayType.Band)
                {
                    AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                    Requirements = GetTwoSeriesVisibleRequirements(),
                    Properties = GetOverlaySeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.BandIntersect)
                {
                    AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                    Requirements = GetTwoSeriesVisibleRequirements(),
                    CustomBuilder = new BandIntersectGraphTypeBuilder()
                },
                new ReportGraphTypeModel(ReportDisplayType.BandBestFit)
                {
                    AvailableReportSettings = GetBandGraphTypeCommonSettings(),
                    Requirements = GetTwoSeriesVisibleRequirements(),
                    CustomBuilder = new BandBestFitGraphTypeBuilder()
                },
                new ReportGraphTypeModel(ReportDisplayType.OverlayLine2d)
                {
                    AvailableReportSettings = GetUncompiledSeriesSpectralReportGraphTypeCommonSettings(),
                    Requirements = GetMoreThanOneSeriesVisibleRequirements(),
                    Properties = GetStackableSeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.OverlayStep2d)
                {
                    AvailableReportSettings = GetUncompiledSeriesSpectralReportGraphTypeCommonSettings(),
                    Requirements = GetMoreThanOneSeriesVisibleRequirements(),
                    Properties = GetStackableWithDynamicZoomSeriesProperties()
                },
                new ReportGraphTypeModel(ReportDisplayType.OverlayStackedStep2d)
                {
                    AvailableReportSettings = GetUncompiledSeriesSpectralReportGraphTypeCommonSettings(),
                    Requirements = GetMoreThanOneSeriesVisibleRequirements(),
                    Properties = GetStackableWithDynamicZoomSeriesProperties()
                }
            };

        /// <summary>
        /// False when the report or the setting list is missing, or when the graph type does not
        /// list this setting.
        /// </summary>
        public static bool AllowsSetting(this ReportGraphTypeModel graphType, ReportSettingType settingType, DefaultDepthReport depthReport)
        {
            // A missing report makes every setting unavailable, even settings that have no
            // requirements. This check runs before the graph type is examined.
            if (depthReport == null)
                return false;

            // The null-conditional operator covers both a null graph type and a graph type with no
            // setting list, so neither case throws.
            if (graphType?.AvailableReportSettings == null)
                return false;

            // Only the first setting of the given type counts; later duplicates are never read.
            foreach (var setting in graphType.AvailableReportSettings)
            {
                // The method stops at the first match. For example, Equalize in the multi-series
                // set has two requirements, and both must return true. A setting whose requirement
                // array is empty passes, because All is true for an empty sequence.
                if (setting.Type == settingType)
                    return setting.Requirements.All(r => r.IsMet(depthReport)); //All because 'IReportRequirement' is a AND requirement, core the logic required is AND (all need to been 'True'). Ex: OneSeriesVisibleRequirement AND NotXAxisRangeRequirement AND (NotHeatmap OR TwoSeriesVisibleRequired).
            }

            // Reached when the graph type does not list the setting, as with Fill on Heatmap or
            // BubbleSize on Line2d.
            return false;
        }

        /// <summary>
        /// A null graph type has no properties.
        /// </summary>
        public static bool HasProperty(this ReportGraphTypeModel graphType, ReportPropertyType propertyType)
        {
            // A null graph type is treated as having no properties instead of throwing.
            if (graphType == null)
                return false;

            // Any returns true when at least one property of the given type is listed, so repeated
            // properties of the same type do not change the answer.
            return graphType.Properties.Any(p => p.Type == propertyType);
        }

        /// <summary>
        /// Only BandIntersect and BandBestFit are given a custom builder here, in each list.
        /// </summary>
        public static bool HasCustomBuilder(this ReportGraphTypeModel graphType)
        {
            // A null graph type gives false through the null-conditional operator.
            return graphType?.CustomBuilder != null;
        }

        /// <summary>
        /// Spectral entries win over mineral entries of the same display type; an unknown type gets
        /// a new bare model with no settings or properties.
        /// </summary>
        public static ReportGraphTypeModel GetGraphType(ReportDisplayType displayType)
        {
            // The spectral list is searched first, so its entries are returned for the nine types
            // both lists share. The mineral list's copies of those types are never returned. The
            // stored entry itself comes back, so changing it changes it for every later lookup.
            var ReportGraphType = SpectralReportGraphTypes.FirstOrDefault(x => x.Type == displayType);
            if(ReportGraphType == null)
                ReportGraphType = MineralReportGraphTypes.FirstOrDefault(x => x.Type == displayType);
            // Reached only for a display type in neither list. The fallback model is created anew
            // on each call and is not added to either list, so separate calls never return the
            // same object.
            if(ReportGraphType == null)
                ReportGraphType = new ReportGraphTypeModel(displayType);
            return ReportGraphType;
        }
    }
}
