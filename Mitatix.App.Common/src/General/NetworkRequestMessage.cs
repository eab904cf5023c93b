using Mitatix.App.Common.Components.ProjectFinder.Project.Messages;
using Mitatix.App.Common.Components.ProjectFinder.Project.Mosaic.Messages;
using Mitatix.App.Common.Redux;
using System;
using System.Collections.Generic;

namespace Mitatix.App.Common.General
{
    /// <summary>
    /// The common launcher/starter of a request.
    /// </summary>
    public abstract class StartedMessage : Message
    {
        /// <summary>
        /// Constructs a new instance of a started request message.
        /// </summary>
        /// <param name="messageType"></param>
        public StartedMessage(string messageType) : base(messageType)
        { }
    }

    /// <summary>
    /// The common failure object of a request.
    /// </summary>
    public abstract class FailureMessage : Message
    {
        /// <summary>
        /// Constructs a new instance of a failure request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="exception"></param>
        public FailureMessage(string messageType, Exception exception) : base(messageType)
        {
            // The exception may be null; nothing here checks it, and Failure stores whatever is
            // given.
            Exception = exception;
        }

        /// <summary>
        /// The exception associated with the request failure.
        /// </summary>
        public Exception Exception { get; }
    }

    /// <summary>
    /// The message containing several failures that occurred in a request.
    /// </summary>
    public abstract class PartialFailureMessage : Message
    {
        /// <summary>
        /// Constructs a new instance of a partial failure request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="exceptions"></param>
        public PartialFailureMessage(string messageType, Dictionary<object, Exception> exceptions) : base(messageType)
        {
            // The dictionary is held by reference; NetworkItem.PartialFailure copies it when
            // building a state.
            Exceptions = exceptions;
        }

        /// <summary>
        /// The exceptions associated with the request failure.
        /// </summary>
        public Dictionary<object, Exception> Exceptions { get; }
    }

    /// <summary>
    /// The common succeeded request message.
    /// </summary>
    public abstract class SuccessMessage<T> : Message
    {
        /// <summary>
        /// Constructs a new instance of a succeeded request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="obj"></param>
        public SuccessMessage(string messageType, T obj) : base(messageType)
        {
            // Object may be the default of T; Success stores it as the new state's object without
            // checks.
            Object = obj;
        }

        /// <summary>
        /// The result of the succeeded reqeust.
        /// </summary>
        public T Object { get; }
    }

    /// <summary>
    /// The started message that applies globally.
    /// </summary>
    public class GlobalStartedMessage : Message
    {
        /// <summary>
        /// Constructs a new instance of a started global request message.
        /// </summary>
        /// <param name="messageType"></param>
        public GlobalStartedMessage(string messageType) : base(messageType)
        { }
    }

    /// <summary>
    /// The failed message that applies globally.
    /// </summary>
    public class GlobalFailureMessage : FailureMessage
    {
        /// <summary>
        /// Constructs a new instance of a failure global request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="exception"></param>
        public GlobalFailureMessage(string messageType, Exception exception) : base(messageType, exception)
        { }
    }

    /// <summary>
    /// The succeeded message that applies globally.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GlobalSuccessMessage<T> : SuccessMessage<T>
    {
        /// <summary>
        /// Constructs a new instance of a succeded global request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="obj"></param>
        public GlobalSuccessMessage(string messageType, T obj) : base(messageType, obj)
        { }
    }

    /// <summary>
    /// The started message that applies per project.
    /// </summary>
    public class ProjectStartedMessage : Message, IProjectSpecific
    {
        /// <summary>
        /// Constructs a new instance of a started project specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        public ProjectStartedMessage(string messageType, string projectId) : base(messageType)
        {
            // Project id is not validated; a null or empty id is carried through as given.
            ProjectId = projectId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }
    }

    /// <summary>
    /// The failed message that applies per project.
    /// </summary>
    public class ProjectFailureMessage : FailureMessage, IProjectSpecific
    {
        /// <summary>
        /// Constructs a new instance of a failed project specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        /// <param name="exception"></param>
        public ProjectFailureMessage(string messageType, string projectId, Exception exception) : base(messageType, exception)
        {
            // The project id lets a per-project handler route this failure to that project's
            // state.
            ProjectId = projectId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }
    }

    /// <summary>
    /// The succeeded message that applies per project.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ProjectSuccessMessage<T> : SuccessMessage<T>, IProjectSpecific
    {
        /// <summary>
        /// Constructs a new instance of a succeded project specific request message.
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="obj"></param>
        public ProjectSuccessMessage(string messageType, string projectId, T obj) : base(messageType, obj)
        {
            // The project id lets a per-project handler store the result against that project's
            // state.
            ProjectId = projectId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }
    }

    /// <summary>
    /// The partial failed message that applies per project.
    /// </summary>
    public class ProjectPartialFailureMessage : PartialFailureMessage, IProjectSpecific
    {
        /// <summary>
        /// Constructs a new instance of a partially failed project specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        /// <param name="exceptions"></param>
        public ProjectPartialFailureMessage(string messageType, string projectId, Dictionary<object, Exception> exceptions) : base(messageType, exceptions)
        {
            // Exceptions are keyed by object, so the keys identify whichever sub-requests the
            // sender chose.
            ProjectId = projectId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }
    }

    /// <summary>
    /// The started message that applies per borehole.
    /// </summary>
    public class BoreholeStartedMessage : Message, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// Constructs a new instance of a started borehole (and project) specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        /// <param name="boreholeId"></param>
        public BoreholeStartedMessage(string messageType, string projectId, string boreholeId) : base(messageType)
        {
            // A borehole message carries both ids because it implements both IProjectSpecific and
            // IBoreholeSpecific.
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id the request is associated with.
        /// </summary>
        public string BoreholeId { get; }
    }

    /// <summary>
    /// The failed message that applies per borehole.
    /// </summary>
    public class BoreholeFailureMessage : FailureMessage, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// Constructs a new instance of a failed borehole (and project) specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        /// <param name="boreholeId"></param>
        /// <param name="exception"></param>
        public BoreholeFailureMessage(string messageType, string projectId, string boreholeId, Exception exception) : base(messageType, exception)
        {
            // Both ids are needed to locate the borehole's state inside its project.
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>
        public string ProjectId { get; }

        /// <summary>
        /// The borehole id the request is associated with.
        /// </summary>
        public string BoreholeId { get; }
    }

    /// <summary>
    /// The succeeded message that applies per borehole.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BoreholeSuccessMessage<T> : SuccessMessage<T>, IProjectSpecific, IBoreholeSpecific
    {
        /// <summary>
        /// Constructs a new instance of a succeeded borehole (and project) specific request message.
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="projectId"></param>
        /// <param name="boreholeId"></param>
        /// <param name="obj"></param>
        public BoreholeSuccessMessage(string messageType, string projectId, string boreholeId, T obj) : base(messageType, obj)
        {
            // Both ids identify where the borehole result is stored; neither is validated here.
            ProjectId = projectId;
            BoreholeId = boreholeId;
        }

        /// <summary>
        /// The project id the request is associated with. (Typically a UWI).
        /// </summary>

        public string ProjectId { get; }

        /// <summary>
        /// The borehole id the request is associated with.
        /// </summary>
        public string BoreholeId { get; }
    }
}
