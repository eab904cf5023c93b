/*
 * Builds REST paths for a borehole metadata backend and forwards each call to one shared request
 * interface, covering external report collections, pixel sizes, borehole units, and annotation
 * groups, definitions and instances. Every method composes a relative path from project, borehole
 * and record ids, then either reads typed results, sends typed bodies, or sends hand-built JSON
 * strings. Calls that return typed data let failures propagate as exceptions. Most deletes and the
 * pixel-size and units updates catch everything and return the exception instead, with null
 * meaning success. The class holds no state besides the injected interface, so calls carry no
 * required order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;
using System.Net.Http;
using System.Collections.Concurrent;


namespace IXTADOR.Shared.Services.BoreholeMetadataService
{
    /// <summary>
    /// Stateless wrapper: each method builds its path from the ids on its arguments, so a missing
    /// ProjectId, _id or BoreholeId yields an empty path segment rather than an early error.
    /// </summary>
    public class Service : IBoreholeMetadataService
    {
        //*********************************************************************************************************************
        //** Private Fields

        #region Private Fields
        private readonly IMicroServiceRequestInterface _requestInterface;
        #endregion

        #region Constructor
        public Service(IMicroServiceRequestInterface requestInterface)
        {
            _requestInterface = requestInterface;
        }
        #endregion


        #region External Reports Service interface
        public async Task<IEnumerable<ExternalReportCollection>> GetExternalReportTypes(string projectId)
        {
            // The project id is placed into the path unencoded, so it must already be path-safe.
            var request = $"boreholemetadata/v1/project/{projectId}/externalReportCollection";

            return await _requestInterface.Request<IEnumerable<ExternalReportCollection>>(request);
        }

        public async Task MigrateExternalReports()
        {
            // The project segment is fixed here because the migrate call is not tied to a caller's
            // project; an empty JSON object is posted as the body.
            var request = "boreholemetadata/v1/project/00000000/externalReportCollection/migrate";
            (await _requestInterface.SaveData(request, "{}", null)).EnsureSuccessStatusCode();
        }

        public async Task<ExternalReportCollection> CreateExternalReportCollection(ExternalReportCollection externalReportType)
        {
            // The collection is posted as a new object rather than sent as received; only the
            // fields copied below reach the server.
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection";

            var boreholeItems = new Dictionary<string, string>();
            // Only the keys of the incoming status map are kept; each borehole is reset to
            // "Processing" whatever status the caller gave it.
            foreach (var keyValuePair in externalReportType.BoreholeStatus)
            {
                boreholeItems.Add(keyValuePair.Key, "Processing");
            }

            // Fields not listed here, such as _id, stay at their defaults on the posted object,
            // and DateModified is set from local time at the moment of the call.
            var newOne = new ExternalReportCollection()
            {
                BoreholeStatus = boreholeItems,
                DateModified = DateTime.Now,
                DisplayName = externalReportType.DisplayName,
                FileTypeId = externalReportType.FileTypeId,
                ProjectId = externalReportType.ProjectId,
                ReportType = externalReportType.ReportType,
                Construction = externalReportType.Construction,
                Description = externalReportType.Description
            };

            return await _requestInterface.Post<ExternalReportCollection>(request, newOne);
        }

        public async Task<ExternalReportCollection> UpdateExternalReportCollection(ExternalReportCollection externalReportType)
        {
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection";
            // Sends the whole object to the collection path without an id segment, unlike rename
            // and delete, which address the collection by _id.
            return await _requestInterface.Put<ExternalReportCollection, ExternalReportCollection>(request, externalReportType);
        }

        public async Task RenameExternalReport(ExternalReportCollection externalReportType)
        {
            // The body is serialized here with camel-cased property names instead of being passed
            // as an object, and the response is checked with EnsureSuccessStatusCode, so a
            // non-success status throws to the caller.
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection/{externalReportType._id}";
            (await _requestInterface.PutData(request, Newtonsoft.Json.JsonConvert.SerializeObject(externalReportType, 
                new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() }), null, true)).EnsureSuccessStatusCode();
        }

        public async Task AddBoreholeReport(ExternalReportCollection externalReportType, IEnumerable<string> boreholeIds)
        {
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection/{externalReportType._id}/boreholeStatus";
            // Maps each new borehole id to the initial "Processing" status; Dictionary.Add throws
            // ArgumentException on a repeated id, so duplicates abort the call before any request
            // is sent.
            var boreholeItems = new Dictionary<string, string>();

            foreach (var boreholeId in boreholeIds)
            {
                boreholeItems.Add(boreholeId, "Processing");
            }

            // The camel-case resolver also rewrites dictionary keys, so an id such as "Bh1" is
            // sent as "bh1"; an empty id list produces the body "{}".
            var bodyAsJson = Newtonsoft.Json.JsonConvert.SerializeObject(boreholeItems, 
                new JsonSerializerSettings { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });

            (await _requestInterface.PutData(request, bodyAsJson, null, true)).EnsureSuccessStatusCode();
        }

        public async Task DeleteExternalReportCollection(ExternalReportCollection externalReportType)
        {
            // Metadata is deleted first; if that fails EnsureSuccessStatusCode throws and the
            // stored report files are left untouched.
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection/{externalReportType._id}";
            (await _requestInterface.DeleteData(request, null, null, true)).EnsureSuccessStatusCode();

            // Removes all stored files of this product for the whole project; if this step fails
            // the metadata record is already gone.
            var fileRequest = $"/filemanagement/v1/boreholereport/project/{externalReportType.ProjectId}/product/{externalReportType.FileTypeId}";
            (await _requestInterface.DeleteData(fileRequest, null, null, true)).EnsureSuccessStatusCode();
        }

        public async Task DeleteExternalReport(ExternalReportCollection externalReportType, string boreholeId)
        {
            // Deletes only one borehole's entry in the collection's status map, leaving the
            // collection itself in place.
            var request = $"boreholemetadata/v1/project/{externalReportType.ProjectId}/externalReportCollection/{externalReportType._id}" +
                        $"/boreholeStatus/{boreholeId}";
            (await _requestInterface.DeleteData(request, null, null, true)).EnsureSuccessStatusCode();

            // Same two-step order as the whole-collection delete, but the file path is narrowed to
            // the given borehole and product.
            var fileRequest = $"/filemanagement/v1/boreholereport/project/{externalReportType.ProjectId}/borehole/{boreholeId}/product/{externalReportType.FileTypeId}";
            (await _requestInterface.DeleteData(fileRequest, null, null, true)).EnsureSuccessStatusCode();
        }
        #endregion


        #region Pixel Size

        public async Task<double> GetProjectPixelSize(string projectId)
        {
            var request = $"boreholemetadata/v1/boreholepixelsize/project/{projectId}";
            // Only the PixelSize field of the response is returned; the response type is otherwise
            // discarded.
            return (await _requestInterface.Request<PixelSizeResponse>(request)).PixelSize;
        }

        public async Task<double> GetBoreholePixelSize(string projectId, string boreholeId)
        {
            var request = $"boreholemetadata/v1/boreholepixelsize/project/{projectId}/borehole/{boreholeId}";
            // Same shape as the project lookup, with the borehole id added to the path.
            return (await _requestInterface.Request<PixelSizeResponse>(request)).PixelSize;
        }

        /// <summary>
        /// Errors are returned rather than thrown: null means the PUT succeeded, otherwise the
        /// caught exception, including a non-success status from EnsureSuccessStatusCode.
        /// </summary>
        public async Task<Exception> UpdateProjectPixelSize(string projectId, double pixelSize)
        {
            try
            {
                // The JSON body is built by hand, and InvariantCulture keeps a decimal point, so
                // 0.5 is sent as { "pixelSize": 0.5 } even where the current culture would write
                // "0,5".
                var request = $"boreholemetadata/v1/boreholepixelsize/project/{projectId}";
                (await _requestInterface.PutData(request, "{ \"pixelSize\": " + pixelSize.ToString(CultureInfo.InvariantCulture) + " }", null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// Same contract as the project-level update: null on success, the caught exception
        /// otherwise.
        /// </summary>
        public async Task<Exception> UpdateBoreholePixelSize(string projectId, string boreholeId, double pixelSize)
        {
            try
            {
                var request = $"boreholemetadata/v1/boreholepixelsize/project/{projectId}/borehole/{boreholeId}";
                (await _requestInterface.PutData(request, "{ \"pixelSize\": " + pixelSize.ToString(CultureInfo.InvariantCulture) + " }", null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// Goes to the clientresources service rather than boreholemetadata; returns null on
        /// success or the caught exception.
        /// </summary>
        public async Task<Exception> UpdateBoreholeIsInFeet(string projectId, string boreholeId, bool inFeet)
        {
            try
            {
                // bool.ToString gives "True" or "False", and lowering it makes valid JSON, so true
                // is sent as { "inFeet": true }.
                var request = $"clientresources/v1/project/{projectId}/borehole/{boreholeId}/units";
                (await _requestInterface.PutData(request, "{ \"inFeet\": " + inFeet.ToString().ToLower() + " }", null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }
        #endregion


        #region Annotation and Core Log Viewer Service interface
        public async Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupInstancesForProject(string projectId)
        {
            // Fetches instances across every group and borehole in the project, unlike the
            // per-group and per-borehole lookups below.
            var request = $"boreholemetadata/v1/annotation/project/{projectId}/annotationGroupInstances";

            return await _requestInterface.Request<IEnumerable<AnnotationGroupInstance>>(request);
        }

        public async Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupInstances(string projectId, string annotationGroupId)
        {
            // Narrows the project-wide instance list to a single annotation group.
            var request = $"boreholemetadata/v1/annotation/project/{projectId}/annotationGroups/{annotationGroupId}/instances";

            return await _requestInterface.Request<IEnumerable<AnnotationGroupInstance>>(request);
        }


        public async Task<IEnumerable<AnnotationGroupDefinition>> GetProjectAnnotationGroupDefinitions(string projectId)
        {
            // The list is read only after an import request has been posted for the same project.
            var request = $"boreholemetadata/v1/annotation/project/{projectId}/annotationGroups";
            try
            {
                   // The import POST runs before every list request; its result is unused and any
                   // failure is caught and ignored so the list is still fetched.
                   var center = await _requestInterface.Post<AnnotationGroupDefinition>($"boreholemetadata/v1/annotation/importCoreLogs/{projectId}", new AnnotationGroupDefinition());
            }
            catch (Exception e)
            {
            }
            return await _requestInterface.Request<IEnumerable<AnnotationGroupDefinition>>(request);
        }

        public async Task<AnnotationGroupDefinition> CreateAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition)
        {
            var request = $"boreholemetadata/v1/annotation/project/{annotationGroupDefinition.ProjectId}/annotationgroups";

            // The posted definition is sent as given; the server's reply is returned as the
            // created record.
            return await _requestInterface.Post<AnnotationGroupDefinition>(request, annotationGroupDefinition);
        }

        public async Task<AnnotationGroupDefinition> UpdateAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition)
        {
            var request = $"boreholemetadata/v1/annotation/project/{annotationGroupDefinition.ProjectId}/annotationgroups/{annotationGroupDefinition._id}";
            // Addresses the definition by its _id under the project taken from the same object.
            return await _requestInterface.Put<AnnotationGroupDefinition, AnnotationGroupDefinition>(request, annotationGroupDefinition);
        }

        /// <summary>
        /// Returns null when the DELETE succeeds, otherwise the caught exception, including a
        /// failed status.
        /// </summary>
        public async Task<Exception> DeleteAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition)
        {
            try
            {
                var request = $"boreholemetadata/v1/annotation/project/{annotationGroupDefinition.ProjectId}/{"annotationgroups"}/{annotationGroupDefinition._id}";
                (await _requestInterface.DeleteData(request, null, null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        public async Task<IEnumerable<AnnotationDefinition>> GetProjectAnnotationDefinitions(string projectId)
        {
            var request = $"boreholemetadata/v1/annotation/project/{projectId}/annotationdefinitions";

            return await _requestInterface.Request<IEnumerable<AnnotationDefinition>>(request);
        }

        public async Task<AnnotationDefinition> CreateAnnotationDefinition(AnnotationDefinition annotationDefinition)
        {
            var request = $"boreholemetadata/v1/annotation/project/{annotationDefinition.ProjectId}/annotationdefinitions";

            // A pattern with no colour gets a default HaveColour before posting; this sets the
            // field on the caller's object, not a copy.
            if (!string.IsNullOrWhiteSpace(annotationDefinition.Pattern) && annotationDefinition.PatternColour == null)
            {
                annotationDefinition.PatternColour = new General.Colour.HaveColour();
            }

            return await _requestInterface.Post<AnnotationDefinition>(request, annotationDefinition);
        }

        public async Task<AnnotationDefinition> UpdateAnnotationDefinition(AnnotationDefinition annotationDefinition)
        {
            var request = $"boreholemetadata/v1/annotation/project/{annotationDefinition.ProjectId}/annotationdefinitions/{annotationDefinition._id}";
            // Same defaulting as on create, so a definition with a pattern always carries a colour
            // when sent.
            if (!string.IsNullOrWhiteSpace(annotationDefinition.Pattern) && annotationDefinition.PatternColour == null)
            {
                annotationDefinition.PatternColour = new General.Colour.HaveColour();
            }
            return await _requestInterface.Put<AnnotationDefinition, AnnotationDefinition>(request, annotationDefinition);
        }

        /// <summary>
        /// Follows the null-or-exception contract used by the other annotation deletes.
        /// </summary>
        public async Task<Exception> DeleteAnnotationDefinition(AnnotationDefinition annotationDefinition)
        {
            try
            {
                var request = $"boreholemetadata/v1/annotation/project/{annotationDefinition.ProjectId}/annotationdefinitions/{annotationDefinition._id}";
                (await _requestInterface.DeleteData(request, null, null, true)).EnsureSuccessStatusCode();
                return null;
            } catch (Exception exception)
            {
                return exception;
            }
        }

        public async Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupsForBorehole(string projectId, string boreholeId)
        {
            // Lists the group instances attached to one borehole in the project.
            var request = $"boreholemetadata/v1/annotation/project/{projectId}/borehole/{boreholeId}/annotationgroups";

            return await _requestInterface.Request<IEnumerable<AnnotationGroupInstance>>(request);
        }

        public async Task<AnnotationGroupInstance> GetAnnotationCollection(AnnotationGroupInstanceRequest request)
        {
            // All three ids come from the request object; its VersionId is not used here.
            var endPoint = $"boreholemetadata/v1/annotation/project/{request.ProjectId}/borehole/{request.BoreholeId}/annotationgroups/{request.AnnotationGroupId}";

            return await _requestInterface.Request<AnnotationGroupInstance>(endPoint);
        }

        public async Task<AnnotationGroupInstance> CreateAnnotationCollection(AnnotationGroupInstance annotationGroup)
        {
            // The POST path has no group id; the group is identified by the body.
            var endPoint = $"boreholemetadata/v1/annotation/project/{annotationGroup.ProjectId}/borehole/{annotationGroup.BoreholeId}/annotationgroups";

            return await _requestInterface.Post<AnnotationGroupInstance>(endPoint, annotationGroup);
        }

        public async Task<AnnotationGroupInstance> UpdateAnnotationCollection(AnnotationGroupInstance annotationGroup)
        {
            var endPoint = $"boreholemetadata/v1/annotation/project/{annotationGroup.ProjectId}/borehole/{annotationGroup.BoreholeId}/annotationgroups/{annotationGroup.AnnotationGroupId}";

            return await _requestInterface.Put<AnnotationGroupInstance, AnnotationGroupInstance>(endPoint, annotationGroup);

        }

        /// <summary>
        /// Locking is a PUT to the lock sub-path with the full group instance as body; the matching
        /// unlock is a DELETE on the same path.
        /// </summary>
        public async Task<AnnotationGroupInstance> LockAnnotationCollection(AnnotationGroupInstance annotationGroup)
        {
            var endPoint = $"boreholemetadata/v1/annotation/project/{annotationGroup.ProjectId}/borehole/{annotationGroup.BoreholeId}/annotationgroups/{annotationGroup.AnnotationGroupId}/lock";
            return await _requestInterface.Put<AnnotationGroupInstance, AnnotationGroupInstance>(endPoint, annotationGroup);
        }

        /// <summary>
        /// Returns null once the lock is released, otherwise the caught exception.
        /// </summary>
        public async Task<Exception> UnlockAnnotationCollection(AnnotationGroupInstance annotationGroup)
        {
            try
            {
                var endPoint = $"boreholemetadata/v1/annotation/project/{annotationGroup.ProjectId}/borehole/{annotationGroup.BoreholeId}/annotationgroups/{annotationGroup.AnnotationGroupId}/lock";
                (await _requestInterface.DeleteData(endPoint, null, null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        /// <summary>
        /// Removes the group instance for one borehole; errors come back as the returned exception.
        /// </summary>
        public async Task<Exception> DeleteAnnotationCollection(AnnotationGroupInstance annotationGroup)
        {
            try
            {
                var endPoint = $"boreholemetadata/v1/annotation/project/{annotationGroup.ProjectId}/borehole/{annotationGroup.BoreholeId}/annotationgroups/{annotationGroup.AnnotationGroupId}";
                (await _requestInterface.DeleteData(endPoint, null, null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }

        public async Task<AnnotationGroupInstanceVersion> GetAnnotationsInstancesForCollection(AnnotationGroupInstanceRequest request)
        {
            // With no version id (null, empty or whitespace) the current instances are read and
            // wrapped in a version object that has only Annotations set.
            if (string.IsNullOrWhiteSpace(request.VersionId))
            {
                var endPoint = $"boreholemetadata/v1/annotation/project/{request.ProjectId}/borehole/{request.BoreholeId}/annotationgroups/{request.AnnotationGroupId}/instances";

                var annotations = await _requestInterface.Request<IEnumerable<AnnotationInstance>>(endPoint);
                return new AnnotationGroupInstanceVersion() { Annotations = annotations };

            }
            else
            {
                // With a version id the server's stored version is returned as is.
                var endPoint = $"boreholemetadata/v1/annotation/project/{request.ProjectId}/borehole/{request.BoreholeId}/annotationgroups/{request.AnnotationGroupId}/versions/{request.VersionId}";

                return await _requestInterface.Request<AnnotationGroupInstanceVersion>(endPoint);
            }
        }

        public async Task<AnnotationInstance> CreateAnnotationInstance(AnnotationInstance annotationInstance)
        {
            // The new instance is posted under its project, borehole and group, all read from the
            // instance itself.
            var endPoint = $"boreholemetadata/v1/annotation/project/{annotationInstance.ProjectId}/borehole/{annotationInstance.BoreholeId}/annotationgroups/{annotationInstance.AnnotationGroupId}/instances";

            return await _requestInterface.Post<AnnotationInstance>(endPoint, annotationInstance);
        }

        public async Task<AnnotationInstance> UpdateAnnotationInstance(AnnotationInstance annotationInstance)
        {
            // The instance's own _id selects the record to replace.
            var endPoint = $"boreholemetadata/v1/annotation/project/{annotationInstance.ProjectId}/borehole/{annotationInstance.BoreholeId}/annotationgroups/{annotationInstance.AnnotationGroupId}/instances/{annotationInstance._id}";

            return await _requestInterface.Put<AnnotationInstance, AnnotationInstance>(endPoint, annotationInstance);
        }

        public async Task<Exception> DeleteAnnotationInstance(AnnotationInstance annotationInstance)
        {
            try
            {
                // Same path as the update; null is returned on success, otherwise the caught
                // exception.
                var endPoint = $"boreholemetadata/v1/annotation/project/{annotationInstance.ProjectId}/borehole/{annotationInstance.BoreholeId}/annotationgroups/{annotationInstance.AnnotationGroupId}/instances/{annotationInstance._id}";
                (await _requestInterface.DeleteData(endPoint, null, null, true)).EnsureSuccessStatusCode();
                return null;
            }
            catch (Exception exception)
            {
                return exception;
            }
        }


        public async Task<AnnotationGroupPublishChangeResponse> PublishAnnotationGroupInstances(AnnotationGroupPublishChangeRequest request)
        {
            // Publish works on a group across the project, not per borehole; the generic arguments
            // are the response type, then the request type.
            var endPoint = $"boreholemetadata/v1/annotation/project/{request.ProjectId}/annotationgroups/{request.AnnotationGroupId}/publish";

            return await _requestInterface.Post<AnnotationGroupPublishChangeResponse, AnnotationGroupPublishChangeRequest>(endPoint, request);
        }

        public async Task<AnnotationGroupPublishChangeResponse> UnpublishAnnotationGroupInstances(AnnotationGroupPublishChangeRequest request)
        {
            // Mirrors publish with the unpublish sub-path and the same request and response types.
            var endPoint = $"boreholemetadata/v1/annotation/project/{request.ProjectId}/annotationgroups/{request.AnnotationGroupId}/unpublish";
            return await _requestInterface.Post<AnnotationGroupPublishChangeResponse, AnnotationGroupPublishChangeRequest>(endPoint, request);
        }
        #endregion
    }
}
