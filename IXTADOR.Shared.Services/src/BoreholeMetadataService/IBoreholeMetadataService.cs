/*
 * Asynchronous contract for project and borehole metadata: pixel sizes and a feet flag, external
 * report collections, and annotations arranged as group definitions, annotation definitions, group
 * instances (collections) and annotation instances. Reads take project and borehole ids. Create
 * and update calls return the stored object, while several updates and deletes return
 * Task<Exception>, so a caller must inspect the returned value as well as await it. Collections
 * can also be locked, unlocked, published and unpublished.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using IXTADOR.Shared.Services.BoreholeMetadataService.DataTransferObjects;

namespace IXTADOR.Shared.Services.BoreholeMetadataService
{
    public interface IBoreholeMetadataService
    {
        /// <summary>
        /// Pixel size exists at two levels, project-wide here and per borehole in
        /// GetBoreholePixelSize, and each level has its own update.
        /// </summary>
        Task<double> GetProjectPixelSize(string projectId);

        Task<double> GetBoreholePixelSize(string projectId, string boreholeId);

        Task<Exception> UpdateProjectPixelSize(string projectId, double pixelSize);

        Task<Exception> UpdateBoreholePixelSize(string projectId, string boreholeId, double pixelSize);

        /// <summary>
        /// Sets the feet flag for one borehole; like the pixel-size updates, it returns an
        /// Exception value as its result.
        /// </summary>
        Task<Exception> UpdateBoreholeIsInFeet(string projectId, string boreholeId, bool inFeet);

        Task<IEnumerable<ExternalReportCollection>> GetExternalReportTypes(string projectId);

        Task<ExternalReportCollection> CreateExternalReportCollection(ExternalReportCollection externalReportType);

        Task<ExternalReportCollection> UpdateExternalReportCollection(ExternalReportCollection externalReportType);

        Task RenameExternalReport(ExternalReportCollection externalReportType);

        /// <summary>
        /// Attaches one report collection to many boreholes in a single call.
        /// </summary>
        Task AddBoreholeReport(ExternalReportCollection externalReportType, IEnumerable<string> boreholeIds);

        Task DeleteExternalReportCollection(ExternalReportCollection externalReportType);

        /// <summary>
        /// Acts on a single borehole, whereas DeleteExternalReportCollection takes no borehole id.
        /// </summary>
        Task DeleteExternalReport(ExternalReportCollection externalReportType, string boreholeId);

        Task MigrateExternalReports();

        Task<IEnumerable<AnnotationGroupDefinition>> GetProjectAnnotationGroupDefinitions(string projectId);

        Task<AnnotationGroupDefinition> CreateAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition);

        Task<AnnotationGroupDefinition> UpdateAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition);

        Task<Exception> DeleteAnnotationGroupDefinition(AnnotationGroupDefinition annotationGroupDefinition);

        Task<IEnumerable<AnnotationDefinition>> GetProjectAnnotationDefinitions(string projectId);

        Task<AnnotationDefinition> CreateAnnotationDefinition(AnnotationDefinition annotationDefinition);

        Task<AnnotationDefinition> UpdateAnnotationDefinition(AnnotationDefinition annotationDefinition);

        Task<Exception> DeleteAnnotationDefinition(AnnotationDefinition annotationDefinition);

        Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupInstances(string projectId, string annotationGroupId);

        /// <summary>
        /// Project-wide variant of GetAnnotationGroupInstances, without the group id filter.
        /// </summary>
        Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupInstancesForProject(string projectId);

        Task<IEnumerable<AnnotationGroupInstance>> GetAnnotationGroupsForBorehole(string projectId, string boreholeId);

        /// <summary>
        /// Looks up one collection from a request object rather than from plain ids;
        /// GetAnnotationsInstancesForCollection takes the same request type but returns a version.
        /// </summary>
        Task<AnnotationGroupInstance> GetAnnotationCollection(AnnotationGroupInstanceRequest collectionRequest);

        Task<AnnotationGroupInstance> CreateAnnotationCollection(AnnotationGroupInstance annotationCollection);

        Task<AnnotationGroupInstance> UpdateAnnotationCollection(AnnotationGroupInstance annotationInstance);

        /// <summary>
        /// Lock returns the group instance, while UnlockAnnotationCollection returns an Exception,
        /// so callers handle the two results differently.
        /// </summary>
        Task<AnnotationGroupInstance> LockAnnotationCollection(AnnotationGroupInstance annotationGroupInstance);

        Task<Exception> UnlockAnnotationCollection(AnnotationGroupInstance annotationGroupInstance);

        Task<Exception> DeleteAnnotationCollection(AnnotationGroupInstance annotationInstance);

        Task<AnnotationGroupInstanceVersion> GetAnnotationsInstancesForCollection(AnnotationGroupInstanceRequest collectionRequest);

        Task<AnnotationInstance> CreateAnnotationInstance(AnnotationInstance annotationInstance);

        Task<AnnotationInstance> UpdateAnnotationInstance(AnnotationInstance annotationInstance);

        Task<Exception> DeleteAnnotationInstance(AnnotationInstance annotationInstance);

        /// <summary>
        /// Publish and unpublish share the same request and response types.
        /// </summary>
        Task<AnnotationGroupPublishChangeResponse> PublishAnnotationGroupInstances(AnnotationGroupPublishChangeRequest request);

        Task<AnnotationGroupPublishChangeResponse> UnpublishAnnotationGroupInstances(AnnotationGroupPublishChangeRequest request);
    }
}
