/*
 * Adapts a TinyIoC container into the IServiceProvider that GraphQL uses to build resolvers, and
 * defines the field resolvers for the MitaTix schema. Query resolvers list the available commands
 * from the root, and from a Box source report its masking lock and its project's mask-editing
 * permissions. Mutation resolvers log telemetry events enriched with project, borehole and box
 * names, and apply QAQC overrides to a product, releasing the box's masking lock when an override
 * finishes a masking step. They also save box mask templates. Mutations report failures of their
 * service calls as an output object with Success, Status and StatusText, while the lock and
 * permission queries return null on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GraphQL;
using GraphQL.Types;
using Mitatix.App.Common.Components.ProjectFinder.Project;
using Mitatix.App.Common.Services.WebApp;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Common;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Mutation;
using Mitatix.App.SPA.Host.Modules.GraphQLModules.Query;
using Mitatix.App.SPA.Host.Services;
using IXTADOR.Shared.Services;
using Nancy.TinyIoc;
using IXTADOR.Shared.Services.ProductOverride;
using IXTADOR.Shared.Services.Locks;
using IXTADOR.Shared.Services.Telemetries;
using IXTADOR.Shared.Services.Quality;
using IXTADOR.Shared.Services.ClientResources.DataTransferObjects;
using Box = Mitatix.App.SPA.Host.Modules.GraphQLModules.Query.Box;
using Sensor = IXTADOR.Shared.Services.Sensor;

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    /// <summary>
    /// Every lookup, typed or through IServiceProvider, goes to the single container passed to the
    /// constructor.
    /// </summary>
    public class DependencyResolver : IServiceProvider
    {
        private TinyIoCContainer _container;

        public DependencyResolver(TinyIoCContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Casts the non-generic result, so an object from the container that is not a T throws
        /// InvalidCastException here.
        /// </summary>
        public T Resolve<T>()
        {
            return (T) Resolve(typeof(T));
        }

        /// <summary>
        /// GraphQL also asks for services it can do without: the container throws for a type it
        /// cannot resolve, where GraphQL expects null.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            try { return Resolve(serviceType); } catch (InvalidOperationException) { return null; }
        }

        /// <summary>
        /// Exceptions from the container propagate from here; only GetService turns
        /// InvalidOperationException into null, and other exception types still escape it.
        /// </summary>
        public object Resolve(Type type)
        {
            return _container.Resolve(type);
        }
    }
}

namespace Mitatix.App.SPA.Host.Modules.GraphQLModules.Resolvers
{
    public class CommandResolver : IResolver<ResolveFieldContext<MitaTixRoot>, Task<IEnumerable<Command>>>
    {
        public async Task<IEnumerable<Command>> Resolve(ResolveFieldContext<MitaTixRoot> context)
        {
            // The result is the key set of the static CommandModule.AvailableCommands map, copied
            // to a list; the field context is not consulted.
            var commands = CommandModule.AvailableCommands.Commands.Keys.ToList();

            return commands;
        }
    }

    public class LockResolver : IResolver<ResolveFieldContext<Box>, Task<Lock>>
    {
        private readonly ILockRetriever _lockRetriever;

        public LockResolver(ILockRetriever lockRetriever)
        {
            _lockRetriever = lockRetriever;
        }
        
        public async Task<Lock> Resolve(ResolveFieldContext<Box> context)
        {
            var box = context.Source;
            // CancellationToken.None is used instead of the request's token, so cancelling the
            // GraphQL request does not stop reading the lock data.
            var cancellationToken = CancellationToken.None;

            try
            {
                var boxMaskLock = await _lockRetriever.GetMaskingLock(box.Id);
                var maskLock = await boxMaskLock.GetLockData(cancellationToken);

                var resultLock = new Lock();
                // The "s" format gives "yyyy-MM-ddTHH:mm:ss" with no zone and no fractional
                // seconds, so "Z" is appended after converting to UTC; a local 10:30:15 at UTC+2
                // becomes "...T08:30:15Z".
                resultLock.Expires = maskLock.LockExpireTime.ToUniversalTime().ToString("s") + "Z";
                resultLock.Owner = maskLock.LockedBy;

                return resultLock;
            }
            catch (Exception ex)
            {
                // Any exception from getting or reading the lock makes the field null rather than
                // a GraphQL error.
                return null;
            }
            
        }
    }

    public class ProjectPermissionsResolver : IResolver<ResolveFieldContext<Box>, Task<ProjectPermissions>>
    {
        private readonly IProjectResolver _projectResolver;

        public ProjectPermissionsResolver(IProjectResolver projectResolver)
        {
            _projectResolver = projectResolver;
        }

        public async Task<ProjectPermissions> Resolve(ResolveFieldContext<Box> context)
        {
            var box = context.Source;

            try
            {
                var projectState = _projectResolver.GetProjectState(box.ProjectId);

                var permissionSet = projectState?.PermissionSet;

                // A missing project state or permission set yields all four flags false, which
                // differs from the null returned when the lookup itself throws.
                if (permissionSet == null)
                {
                    return new ProjectPermissions()
                    {
                        CanEditBoxMask = false,
                        CanEditCoreMask = false,
                        CanEditQAQCBoxMask = false,
                        CanEditQAQCCoreMask = false
                    };
                }

                return new ProjectPermissions()
                {
                    CanEditBoxMask = permissionSet.CanEditBoxMask,
                    CanEditCoreMask = permissionSet.CanEditCoreMask,
                    CanEditQAQCBoxMask = permissionSet.CanEditQAQCBoxMask,
                    CanEditQAQCCoreMask = permissionSet.CanEditQAQCCoreMask
                };
            }
            catch
            {
                //If the ProjectState cannot be retrieved, just return null; not going to return any server errors like 500 due to the chance to break E-log. 
                return null;
            }
        }
    }

    public class LogTelemetricEventResolver : IResolver<ResolveFieldContext<MitaTixMutationRoot>,
        Task<LogEventOutput>>
    {
        private readonly ITelemetricService _telemetricService;
        private readonly IBoxResolver _boxResolver;
        private readonly IBoreholeResolver _boreholeResolver;
        private readonly IProjectResolver _projectResolver;

        /// <summary>
        /// One instance per resolver, returned both for filtered events and for events logged
        /// without error.
        /// </summary>
        private LogEventOutput Success = new LogEventOutput()
            {Success = true, Status = 204, StatusText = "No Content"};

        /// <summary>
        /// Matched by exact, case-sensitive string comparison; events named here are acknowledged
        /// as successful without any lookups or logging.
        /// </summary>
        private static readonly string[] DoNotLogEvents = new string[]
        {
            "Mouse Down", "Mouse Move", "Mouse Up", "Mouse Wheel", "Mouse Click",
            "Mouse Double Click", "Mouse Enter", "Mouse Leave", "Mouse Hover",
            "Mouse Out", "Mouse Over", "Mouse Wheel", "Mouse Wheel Down"
        };

        public LogTelemetricEventResolver(ITelemetricService telemetricService, IBoxResolver boxResolver,
            IBoreholeResolver boreholeResolver, IProjectResolver projectResolver)
        {
            _telemetricService = telemetricService;
            _boxResolver = boxResolver;
            _boreholeResolver = boreholeResolver;
            _projectResolver = projectResolver;
        }

        public async Task<LogEventOutput> Resolve(ResolveFieldContext<MitaTixMutationRoot> context)
        {
            try
            {
                // If the telemetricEvent argument is absent, input is null and reading input.Name
                // throws NullReferenceException, which the handler below reports as 404.
                var input = context.GetArgument<TelemetricEventInput>("telemetricEvent");

                if (DoNotLogEvents.Contains(input.Name))
                {
                    return Success;
                }

                var boxId = context.GetArgument<string>("boxId");

                var properties = new Dictionary<string, IComparable>();

                if (input.Properties != null)
                {
                    foreach (var property in input.Properties)
                    {
                        if (property.Value is string)
                        {
                            if (double.TryParse(property.Value as string, out var valueResult))
                            {
                                properties.Add(property.Key, valueResult);
                            }
                            else
                            {
                                properties.Add(property.Key, property.Value as string);
                            }
                        }
                        else
                        {
                            properties.Add(property.Key, Convert.ToDouble(property.Value));
                        }
                    }
                }

                // Box and borehole are found independently from boxId, while the project is found
                // only through the borehole's id, so a missing borehole also means no project.
                var box = _boxResolver.GetBoxState(boxId);
                var bh = _boreholeResolver.GetBoreholeStateForBoxId(boxId);

                ProjectState project = null;

                if (bh != null)
                {
                    project = _projectResolver.GetProjectStateForBoreholeId(bh._id);
                }

                // Any missing piece is raised as NullReferenceException so that the handler below
                // maps it to 404.
                if (project == null || bh == null || box == null)
                {
                    throw new NullReferenceException($"Unable to find the Box");
                }

                // Dictionary.Add throws ArgumentException if the client already sent a property
                // named Project, Borehole, Box or Core Length, and that is reported as 500.
                properties.Add("Project", project.Name);
                properties.Add("Borehole", bh.Name);
                properties.Add("Box", box.Name);

                if (box.BoxStart.HasValue && box.BoxEnd.HasValue)
                {
                    // The length is the absolute difference, so start 12.0 and end 10.5 give 1.5.
                    // It is added only when both ends are known.
                    var coreLength = Math.Abs(box.BoxEnd.Value - box.BoxStart.Value);
                    properties.Add("Core Length", coreLength);
                }

                // Success is returned only after this call returns without throwing.
                _telemetricService.StartEvent(input.Name, properties);
            }
            catch (NullReferenceException ex)
            {
                return new LogEventOutput()
                    {Success = false, Status = 404, StatusText = "Not Found", Exception = ex.Message};
            }
            catch (Exception ex)
            {
                return new LogEventOutput()
                    {Success = false, Status = 500, StatusText = "Internal Server Error", Exception = ex.Message};
            }

            return Success;
        }
    }

    public class OverrideResolver : IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<OverrideOutput>>
    {
        private readonly IProductOverride _productOverride;
        private readonly ILockRetriever _lockRetriever;
        private readonly IQaqcStateUpdateService _qaqcStateOverrideService;

        private OverrideOutput Success = new OverrideOutput()
            {Success = true, Status = 204, StatusText = "No Content"};

        public OverrideResolver(IProductOverride productOverride, ILockRetriever lockRetriever, IQaqcStateUpdateService qaqcStateOverrideService)
        {
            _productOverride = productOverride;
            _lockRetriever = lockRetriever;
            _qaqcStateOverrideService = qaqcStateOverrideService;
        }

        public async Task<OverrideOutput> Resolve(ResolveFieldContext<MitaTixMutationRoot> context)
        {
            // BoxMask takes precedence: if both masks are supplied only the box mask is applied,
            // and if neither is supplied the output has Success false and no status.
            var input = context.GetArgument<OverrideInput>("override");
            var boxId = context.GetArgument<string>("boxId");
            var sensorId = context.GetArgument<int>("sensorId");
            var productId = context.GetArgument<int>("productId");

            if (input.BoxMask != null)
            {
                return await HandleBoxMaskOverride(boxId, sensorId, productId, input.BoxMask, context.CancellationToken);
            }

            if (input.CoreMask != null)
            {
                return await HandleCoreMaskOverride(boxId, sensorId, productId, input.CoreMask, context.CancellationToken);
            }

            return new OverrideOutput() { Success = false };
        }

        private Task<OverrideOutput> HandleCoreMaskOverride(string boxId, int sensorId, int productId, MaskInput coreMask, CancellationToken cancellationToken)
        {
            // All four core QA fields are copied and boxMaskQAQC stays null, so whether the lock
            // is released depends on the whole combination the client sent.
            var qaqc = new OverrideQaqcDataObject()
            {
                coreMaskQAQC = coreMask.QualityAssurance.PassQAQC,
                coreMaskComplete = coreMask.QualityAssurance.Complete,
                coreMaskRejected = coreMask.QualityAssurance.Reject,
                coreMaskRejectedReason = coreMask.QualityAssurance.RejectReason
            };

            return CallOverride(boxId, sensorId, productId, qaqc, cancellationToken);
        }

        private Task<OverrideOutput> HandleBoxMaskOverride(string boxId, int sensorId, int productId, MaskInput boxMask, CancellationToken cancellationToken)
        {
            // Only boxMaskQAQC is set and every core field stays null, which is the shape
            // IsCompletingBoxMasking requires.
            var qaqc = new OverrideQaqcDataObject()
            {
                boxMaskQAQC = boxMask.QualityAssurance.PassQAQC,
            };

            return CallOverride(boxId, sensorId, productId, qaqc, cancellationToken);
        }

        /// <summary>
        /// Completing means Complete is true with QAQC not passed (null or false). For example,
        /// core input {PassQAQC true, Complete true} matches none of the four predicates, so the
        /// lock is kept.
        /// </summary>
        private bool IsCompletingCoreMasking(OverrideQaqcDataObject overrideObject) => overrideObject.coreMaskComplete == true && (overrideObject.coreMaskQAQC == null || overrideObject.coreMaskQAQC == false);

        /// <summary>
        /// Rejecting means Reject is true with QAQC not passed; the reject reason does not affect
        /// the result.
        /// </summary>
        private bool IsRejectingCoreMasking(OverrideQaqcDataObject overrideObject) => overrideObject.coreMaskRejected == true && (overrideObject.coreMaskQAQC == null || overrideObject.coreMaskQAQC == false);

        /// <summary>
        /// Only reachable from the box-mask path, since the core-mask path never sets boxMaskQAQC.
        /// </summary>
        private bool IsCompletingBoxMasking(OverrideQaqcDataObject overrideObject) => overrideObject.boxMaskQAQC == true && overrideObject.coreMaskComplete == null && overrideObject.coreMaskQAQC == null && overrideObject.coreMaskRejected == null && overrideObject.coreMaskRejectedReason == null;

        /// <summary>
        /// Passing requires PassQAQC true and Complete, Reject and RejectReason all null in the
        /// core input; a passing override that also sets Complete keeps the lock.
        /// </summary>
        private bool IsPassingCoreMasking(OverrideQaqcDataObject overrideObject) => overrideObject.boxMaskQAQC == null && overrideObject.coreMaskComplete == null && overrideObject.coreMaskQAQC == true && overrideObject.coreMaskRejected == null && overrideObject.coreMaskRejectedReason == null;

        private async Task<OverrideOutput> CallOverride(string boxId, int sensorId, int productId,
            OverrideQaqcDataObject overrideObject, CancellationToken cancellationToken)
        {
            try
            {
                // The order is override first, then lock release, then QAQC state update. If the
                // override throws, neither of the later steps runs. If the release throws, the
                // override has already been applied but the state update is skipped.
                await _productOverride.OverrideProduct(
                    boxId, (Sensor) sensorId, productId, overrideObject,
                    cancellationToken
                );

                if (IsCompletingCoreMasking(overrideObject) ||
                    IsRejectingCoreMasking(overrideObject) ||
                    IsCompletingBoxMasking(overrideObject) ||
                    IsPassingCoreMasking(overrideObject))
                {
                    var maskingLock = await _lockRetriever.GetMaskingLock(boxId);
                    await maskingLock.ReleaseLock(cancellationToken);
                }

                _qaqcStateOverrideService.UpdateQaqcState(boxId, (Sensor)sensorId, overrideObject);
            }
            catch (HttpNotFound ex)
            {
                // The exception message doubles as the status text, and the stack trace is
                // returned to the client in the output.
                return new OverrideOutput()
                    {Success = false, Exception = ex.Message, StackTrace = ex.StackTrace, Status = 404, StatusText = ex.Message};
            }
            catch (HttpFailureResponse ex)
            {
                // The status comes from the failure's own code rather than a fixed value.
                return new OverrideOutput()
                {
                    Success = false, 
                    Exception = ex.Message, 
                    StackTrace = ex.StackTrace,
                    Status = (int)ex.Code,
                    StatusText = "Not Found"
                };
            }
            catch (Exception ex)
            {
                return new OverrideOutput()
                {
                    Success = false,
                    Exception = ex.Message,
                    StackTrace = ex.StackTrace,
                    Status = 500,
                    StatusText = "Internal Server Error"
                };
            }

            return Success;
        }
    }

    public class SaveTemplateResolver : IResolver<ResolveFieldContext<MitaTixMutationRoot>, Task<SaveTemplateOutput>>
    {
        private readonly ITemplateService<BoxMaskTemplate> _templateService;

        private SaveTemplateOutput Success = new SaveTemplateOutput()
        { Success = true, Status = 204, StatusText = "No Content" };

        public SaveTemplateResolver(ITemplateService<BoxMaskTemplate> templateService)
        {
            _templateService = templateService;
        }

        public async Task<SaveTemplateOutput> Resolve(ResolveFieldContext<MitaTixMutationRoot> context)
        {
            try
            {
                // The arguments are read inside the try, so a failure while converting any of them
                // is returned in the output instead of reaching GraphQL.
                var boxMaskTemplate = context.GetArgument<BoxMaskTemplate>("boxMask");
                var sensorId = context.GetArgument<int>("sensorId");
                var boxId = context.GetArgument<string>("boxId");
                var boreholeId = context.GetArgument<string>("boreholeId");
                var projectId = context.GetArgument<string>("projectId");

                _templateService.SaveTemplate((Sensor)sensorId, boxId, boreholeId, projectId, boxMaskTemplate);
            }
            catch (Exception ex)
            {
                return new SaveTemplateOutput() { Exception = ex.Message, Success = false, Status = 503, StatusText = "Internal Server Error" };
            }

            return Success;
        }
    }
}
