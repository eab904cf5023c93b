/*
 * Checks that each read or write model sends exactly one request to the service, with the method
 * and path it is expected to use. Calls pairs each expected request line with a delegate that
 * builds one model over the client it is handed and calls one method on it. The theory runs each
 * pair against a new loopback service that answers 200, then compares the single recorded request
 * with the expected line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXTADOR.Shared.Services;
using IXTADOR.Shared.Services.Classification;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.Report;
using IXTADOR.Shared.Services.Workspace;
using Xunit;

namespace Mitatix.Tests.SharedServices
{
    /// <summary>
    /// The service addresses the read and write models ask for, as the service receives them.
    /// </summary>
    public class UrlResolverTests
    {
        /// <summary>
        /// Each row is { "METHOD /path", delegate }; the delegate only receives the client when the
        /// theory runs, so every row builds its model against that run's own loopback.
        /// </summary>
        public static IEnumerable<object[]> Calls()
        {
            object[] Call(string expected, Func<IMicroServiceRequestInterface, Task> call) => new object[] { expected, call };

            yield return Call("GET /minerallookup/v1/mineralClassification/projectId/p1/boreholeId/b1",
                c => new MicroServiceClassificationReadModel(c).GetClassification("p1", "b1"));
            // The expected path carries Sensor.Swir as "sensor/2" and the library file type 593 as
            // it was passed.
            yield return Call("DELETE /minerallookup/v1/mineralClassificationProduct/projectId/p1/boreholeId/b1/sensor/2/libraryFileTypeId/593",
                c => new MicroServiceClassificationWriteModel(c).DeleteDownStreamProducts("p1", "b1", Sensor.Swir, 593));
            yield return Call("POST /boreholemetadata/v1/lock/mineral/project/p1/generate",
                c => new MicroServiceClassificationProductModel(c).StartProjectMineralProductGeneration("p1"));
            yield return Call("GET /filemanagement/v1/reportInterval/projectId/p1/boreholeId/b1/all-intervals",
                c => new MicroServiceReportIntervalReadModel(c).GetReportIntervalSettings("p1", "b1"));
            yield return Call("GET /boreholemetadata/v1/availability/report/projectId/p1",
                c => new MicroServiceReportAvailabilityReadModel(c).ForProject("p1"));
            yield return Call("GET /clientresources/v1/project/p1/workspace/",
                c => new MicroserviceWorkspaceReadModel(c).GetWorkspaces("p1"));
            // The quality call has two steps, GetBoreholeQAQC and then GetQAQCMetaData on its
            // result, yet Single() below allows only one recorded request, so the expected line
            // must be the only request the whole chain sends.
            yield return Call("GET /boxmetadata/v1/borehole/b1/qaqc/box",
                async c => await (await new RemoteQualityStore(c).GetBoreholeQAQC("p1", "b1", CancellationToken.None)).GetQAQCMetaData(CancellationToken.None));
        }

        [Theory]
        [MemberData(nameof(Calls))]
        public async Task EachModelAsksForItsResource(string expected, Func<IMicroServiceRequestInterface, Task> call)
        {
            using (var service = new Loopback())
            {
                // POST rows get a one-element array as the body and every other row gets an empty
                // array, both with status 200.
                service.Reply(200, expected.StartsWith("POST") ? "[\"started\"]" : "[]");

                await call(service.Client());

                // Single() fails if the model sent no request or more than one; Item1 is the
                // "METHOD /path" text checked against the row.
                Assert.Equal(expected, service.Requests.Single().Item1);
            }
        }
    }
}
