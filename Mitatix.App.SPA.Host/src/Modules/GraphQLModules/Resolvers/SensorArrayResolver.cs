/*
 * Resolves the sensor list for a GraphQL Box field by merging two image-mask product hierarchies
 * fetched for the box id. Resolve first loads the box's QAQC metadata and audit trail once. The
 * box-mask pass and then the core-mask pass fill one dictionary keyed by sensor name, so a sensor
 * found in both hierarchies becomes a single Sensor carrying both masks. Quality flags come from
 * metadata entries whose sensor description equals the sensor name, and edit flags come from audit
 * entries whose sensor matches the parsed name. Helper failures degrade to null metadata, false
 * edit flags or a skipped pass, while other exceptions make Resolve return null.
 */
using GraphQL;
using GraphQL.Types;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.ImageMaskProduct;
using IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject;
using IXTADOR.Shared.Services.AuditTrail;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
using Mitatix.App.SPA.Host.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXTADOR.Shared.Services.Quality;
using MaskSensor = IXTADOR.Shared.Services.ImageMaskProduct.DataTransferObject.CoreMaskSensor;
using Sensor = Mitatix.App.SPA.Host.Modules.GraphQLModules.Query.Sensor;
using SensorMask = IXTADOR.Shared.Services.Sensor;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    /// <summary>
    /// Per-request data lives only in locals and arguments, so the injected services are the only
    /// state held between calls.
    /// </summary>
    public class SensorArrayResolver : IResolver<global::GraphQL.ResolveFieldContext<Box>, Task<IEnumerable<Sensor>>>
    {
        /// <summary>
        /// The hierarchy read model feeds both population passes, the quality store and audit
        /// retriever feed the per-sensor flags, and the template service supplies box-mask
        /// templates.
        /// </summary>
        private readonly IImageMaskProductHierarchyReadModel _imageMaskProductHierarchyReadModel;
        private readonly IQualityStore _qualityStore;
        private readonly IAuditTrailRetriever<BoxAuditTrail> _auditTrailRetriever;
        private readonly ITemplateService<BoxMaskTemplate> _templateService;

        public SensorArrayResolver(
            IImageMaskProductHierarchyReadModel imageMaskProductHierarchyReadModel, 
            IQualityStore qualityStore, 
            IAuditTrailRetriever<BoxAuditTrail> auditTrailRetriever, 
            ITemplateService<BoxMaskTemplate> templateService)
        {
            _imageMaskProductHierarchyReadModel = imageMaskProductHierarchyReadModel;
            _qualityStore = qualityStore;
            _auditTrailRetriever = auditTrailRetriever;
            _templateService = templateService;
        }
        public async Task<IEnumerable<Sensor>> Resolve(ResolveFieldContext<Box> context)
        {
            try
            {
                // The parent Box supplies the three ids; only boxId is needed for the hierarchies
                // and audit trail, while all three are needed for QAQC metadata and templates.
                var box = context.Source;
                var boxId = box.Id;
                var boreholeId = box.BoreholeId;
                var projectId = box.ProjectId;

                // Both lookups are fetched once and shared by every sensor in both passes; either
                // may come back null, which the flag helpers treat as unknown or not edited.
                var metaData = await GetQAQCMetaData(projectId, boreholeId, boxId, context.CancellationToken);
                var auditTrail = await GetAuditTrail(boxId, context.CancellationToken);

                var sensors = new Dictionary<string, Sensor>();

                // The box pass runs on an empty dictionary, so its existing-entry branch only
                // fires when the box hierarchy repeats a name; the core pass then attaches to
                // entries created here.
                await PopulateBoxMaskSensors(sensors, boxId, boreholeId, projectId, metaData, auditTrail);
                await PopulateCoreMaskSensors(sensors, boxId, metaData, auditTrail);

                var return_sensors = new List<Sensor>();

                // Parsed sensors sort by their enum value; sensors whose name did not parse keep
                // whatever Order a new Sensor starts with.
                foreach (var sensor in sensors.OrderBy(x => x.Value.Order))
                {
                    return_sensors.Add(sensor.Value);
                }

                return return_sensors;
            }
            catch (Exception)
            {
                // Any exception the helpers do not catch, such as a null Data or Sensors in a
                // hierarchy response, discards the whole list rather than returning part of it.
                return null;
            }

        }

        /// <summary>
        /// Adds or updates one Sensor per box-mask entry, setting its box mask, quality flags,
        /// template and single background image.
        /// </summary>
        private async Task PopulateBoxMaskSensors(Dictionary<string, Sensor> sensors, string boxId, string boreholeId, string projectId, BoxQAQCMetaDataDto metaData, IEnumerable<IAuditLog> auditTrail)
        {
            Cachable<BoxMaskProductHierarchy> response;
            try
            {
                // A failed fetch skips this pass entirely, leaving only sensors from the core pass
                // in the result.
                response = await _imageMaskProductHierarchyReadModel.GetBoxMaskProductHierarchy(boxId);
            }
            catch (Exception)
            {
                return;
            }

            foreach (var boxMaskSensor in response.Data.Sensors)
            {
               
                Sensor sensor;
                SensorMask mask;
                if (sensors.ContainsKey(boxMaskSensor.Name))
                {
                    sensor = sensors[boxMaskSensor.Name];
                    // For a reused entry the mask is recovered from the stored Id, which holds the
                    // parsed enum value when parsing succeeded.
                    mask = (SensorMask)sensor.Id;
                }
                else
                {
                    sensor = new Sensor();
                    sensor.Name = boxMaskSensor.Name;

                    // On success Order and Id get the same integer; a name parsing to enum value 3
                    // gives Order 3 and Id 3.
                    var isparsed = SensorExtensions.TryParseSensor(sensor.Name, out mask);
                    if (isparsed)
                    {
                        sensor.Order = (int)mask;
                        sensor.Id = (int)mask;
                    }

                    sensors.Add(boxMaskSensor.Name, sensor);
                }

                 bool? passQAQC = DidBoxMaskPassQAQC(metaData, boxMaskSensor);
                bool edited = IsBoxMaskEdited(auditTrail, sensor.Name);

                // Overwrites any BoxMask set for the same name earlier, so with repeated names the
                // last entry wins.
                sensor.BoxMask = new Mask
                {
                    Image = new Image
                    {
                        Source = boxMaskSensor.Foreground.Source,
                        Name = boxMaskSensor.Foreground.DisplayName,
                        Order = boxMaskSensor.Foreground.MetaData.ProductId,
                        Id = boxMaskSensor.Foreground.MetaData.ProductId,
                    },
                    QualityAssurance = new QualityAssurance()
                    {
                        PassQAQC = passQAQC,
                        Edited = edited
                    }
                };


                _templateService.LoadTemplate(mask, boxId, boreholeId, projectId);
                // The template is chosen by the sensor mask together with the box, borehole and
                // project ids.
                sensor.BoxMaskTemplate = _templateService.LoadTemplate(mask, boxId, boreholeId, projectId);

                // A box-mask sensor has one background, wrapped here as a single-item list.
                sensor.BoxImages = new List<Image>
                {
                    new Image
                    {
                        Source = boxMaskSensor.Background.Source,
                        Name = boxMaskSensor.Background.DisplayName,
                        Order = boxMaskSensor.Background.MetaData.ProductId,
                        Id = boxMaskSensor.Background.MetaData.ProductId,
                    }
                };
            }
        }


        /// <summary>
        /// Mirrors the box pass for core masks, but also records completion and rejection and keeps
        /// every background image.
        /// </summary>
        private async Task PopulateCoreMaskSensors(Dictionary<string, Sensor> sensors, string boxId, BoxQAQCMetaDataDto metaData, IEnumerable<IAuditLog> auditTrail)
        {
            Cachable<CoreMaskProductHierarchy> response;
            try
            {
                response = await this._imageMaskProductHierarchyReadModel.GetCoreMaskProductHierarchy(boxId);
            }
            catch (Exception)
            {
                return;
            }

            foreach (MaskSensor coreMaskSensor in response.Data.Sensors)
            {

                Sensor sensor;
                // Reusing the entry from the box pass puts both masks on the same Sensor;
                // core-only sensors are created here.
                if (sensors.ContainsKey(coreMaskSensor.Name))
                {
                    sensor = sensors[coreMaskSensor.Name];
                }
                else
                {
                    sensor = new Sensor();
                    sensor.Name = coreMaskSensor.Name;

                    SensorMask mask;
                    var isparsed = SensorExtensions.TryParseSensor(sensor.Name, out mask);
                    if (isparsed)
                    {
                        sensor.Order = (int)mask;
                        sensor.Id = (int)mask;
                    }

                    sensors.Add(coreMaskSensor.Name, sensor);
                }


                // Each helper scans the metadata separately; all nullable results are null when
                // metadata is missing or has no entry for this sensor.
                bool? passQAQC = DidCoreMaskPassQAQC(metaData, coreMaskSensor);
                bool? completed = WasCoreMaskCompleted(metaData, coreMaskSensor);
                bool edited = IsCoreMaskEdited(auditTrail, sensor.Name);
                bool? rejected = IsCoreMaskRejected(metaData, coreMaskSensor);
                string rejectReason = CoreMaskRejectReason(metaData, coreMaskSensor);

                sensor.CoreMask = new Mask
                {
                    Image = new Image
                    {
                        Source = coreMaskSensor.Foreground.Source,
                        Name = coreMaskSensor.Foreground.DisplayName,
                        Order = coreMaskSensor.Foreground.MetaData.ProductId,
                        Id = coreMaskSensor.Foreground.MetaData.ProductId,
                    },
                    QualityAssurance = new QualityAssurance
                    {

                        PassQAQC = passQAQC,
                        Edited = edited,
                        Completed = completed,
                        Rejected = rejected,
                        RejectReason = rejectReason
                    }
                };

                var coreImages = new List<Image>();

                // Every background product becomes an image, kept in the order the hierarchy lists
                // them.
                foreach (var image in coreMaskSensor.Background)
                {
                    coreImages.Add(new Image
                    {
                        Source = image.Source,
                        Name = image.DisplayName,
                        Order = image.MetaData.ProductId,
                        Id = image.MetaData.ProductId,
                    });
                }

                sensor.CoreImages = coreImages;
            }


        }

        /// <summary>
        /// Returns null instead of throwing, so missing QAQC data never blocks the sensor list.
        /// </summary>
        private async Task<BoxQAQCMetaDataDto> GetQAQCMetaData(string projectId, string boreholeId, string boxId, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // Without all three ids the store is not queried, and every quality flag for the
                // box becomes null.
                if (boreholeId == null || projectId == null || boxId == null)
                    return null;

                var store = await _qualityStore.GetBoxQAQC(projectId, boreholeId, boxId, cancellationToken);
                var metaData = await store.GetQAQCMetaData(cancellationToken);
                return metaData;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null on any failure; the edit checks then report false for every sensor.
        /// </summary>
        private async Task<IEnumerable<IAuditLog>> GetAuditTrail(string boxId, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                var store = await _auditTrailRetriever.GetAuditTrail(boxId, cancellationToken);
                var auditTrail = await store.GetAuditLogs(cancellationToken);
                return auditTrail;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Like the other metadata helpers, null means unknown: no metadata, or no entry whose
        /// sensor description equals the name; the first match wins.
        /// </summary>
        private bool? WasCoreMaskCompleted(BoxQAQCMetaDataDto metaData, MaskSensor coreMaskSensor)
        {
            if (metaData != null)
            {
                var sensorQaqcMetaData = metaData.sensor.FirstOrDefault(x => x.sensorId.GetDescription() == coreMaskSensor.Name);
                if (sensorQaqcMetaData == null)
                    return null;

                return sensorQaqcMetaData.coreMaskCompleted;
            }

            return null;
        }

        private bool? IsCoreMaskRejected(BoxQAQCMetaDataDto metaData, MaskSensor coreMaskSensor)
        {
            if (metaData != null)
            {
                var sensorQaqcMetaData =
                    metaData.sensor.FirstOrDefault(x => x.sensorId.GetDescription() == coreMaskSensor.Name);
                if (sensorQaqcMetaData == null)
                    return null;

                return sensorQaqcMetaData.coreMaskRejected;
            }

            return null;
        }

        private string CoreMaskRejectReason(BoxQAQCMetaDataDto metaData, MaskSensor coreMaskSensor)
        {
            if (metaData != null)
            {
                var sensorQaqcMetaData =
                    metaData.sensor.FirstOrDefault(x => x.sensorId.GetDescription() == coreMaskSensor.Name);
                if (sensorQaqcMetaData == null)
                    return null;

                return sensorQaqcMetaData.coreMaskRejectedReason;
            }

            return null;
        }

        /// <summary>
        /// Reads the core-mask QAQC result; the box variant below reads boxMaskQAQC from the same
        /// entry.
        /// </summary>
        private bool? DidCoreMaskPassQAQC(BoxQAQCMetaDataDto metaData, MaskSensor coreMaskSensor)
        {
            if (metaData != null)
            {
                var sensorQaqcMetaData = metaData.sensor.FirstOrDefault(x => x.sensorId.GetDescription() == coreMaskSensor.Name);
                if (sensorQaqcMetaData == null)
                    return null;

                return sensorQaqcMetaData.coreMaskQAQC;

            }

            return null;
        }

        private bool? DidBoxMaskPassQAQC(BoxQAQCMetaDataDto metaData, BoxMaskSensor boxMaskSensor)
        {
            if (metaData != null)
            {
                var sensorQaqcMetaData =
                    metaData.sensor.FirstOrDefault(x => x.sensorId.GetDescription() == boxMaskSensor.Name);
                if (sensorQaqcMetaData == null)
                    return null;

                return sensorQaqcMetaData.boxMaskQAQC;

            }

            return null;
        }

        /// <summary>
        /// True when any audit entry for this sensor has an activity containing "Mask Saved" and a
        /// message containing "Core Mask"; matching is by substring and case-sensitive.
        /// </summary>
        private bool IsCoreMaskEdited(IEnumerable<IAuditLog> auditLogs, string sensorName)
        {
            if (auditLogs == null)
                return false;

            // A name that does not parse can never match an audit entry, so it is reported as not
            // edited.
            if(!SensorExtensions.TryParseSensor(sensorName, out var sensor))
                return false;

            return auditLogs.Any(x =>
                x.Sensor == sensor &&
                x.Activity.Contains("Mask Saved") &&
                x.Message.Contains("Core Mask"));
        }

        /// <summary>
        /// Same test as for core masks, but the message may contain either "Box Mask" or "Box
        /// Extract", so a saved box extract also counts as an edit.
        /// </summary>
        private bool IsBoxMaskEdited(IEnumerable<IAuditLog> auditLogs, string sensorName)
        {
            if (auditLogs == null)
                return false;

            if (!SensorExtensions.TryParseSensor(sensorName, out var sensor))
                return false;

            return auditLogs.Any(x =>
                x.Sensor == sensor &&
                x.Activity.Contains("Mask Saved") &&
                (x.Message.Contains("Box Mask") || x.Message.Contains("Box Extract")));
        }
    }
}
