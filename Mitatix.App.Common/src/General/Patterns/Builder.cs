using System;

namespace Mitatix.App.Common.General.Patterns
{
    /// <summary>
    /// Builder is a creational pattern that allows you to construct complex objects step by step.
    /// 
    /// <see cref="TOut"/> is the object to be built.
    /// <see cref="TState"/> is used to keep track of the intermediate result during the build process, 
    /// defaults to <see cref="BuilderState{TOut}"/> (decoupled from <see cref="TOut"/>).
    /// </summary>
    public abstract class Builder<TOut, TState>
        where TState : BuilderState<TOut>, new()
    {
        /// <summary>
        /// One state instance lives for the builder's lifetime, so calling Build twice reuses and
        /// may reapply steps to the same state.
        /// </summary>
        protected TState _state = new TState();
        protected Action[] _buildSteps;

        private bool _skipValidation;
        
        protected Builder() { }

        /// <summary>
        /// Defines the build orchestration, basically build steps will be executed in the order they are 
        /// defined by this method.
        /// </summary>
        protected abstract void DetermineBuildSteps();

        /// <summary>
        /// Validates the current build state, pre-conditions and post-conditions should be done here.
        /// Exceptions are thrown if the state is invalid.
        /// </summary>
        protected abstract void BeforeBuildStateValidation();

        /// <summary>
        /// Allows arbitrary changes to the build state, should not be removed in sub classes.
        /// </summary>
        /// <param name="stateSetter"> The callback to be invoked with the build state, not null. </param>
        /// <returns></returns>
        public Builder<TOut, TState> WithState(Action<TState> stateSetter)
        {
            // Just let the stateSetter throws NRE if it pass null :+1: 
            stateSetter(_state);
            return this;
        }

        /// <summary>
        /// Turns off only BeforeBuildStateValidation; setup and all build steps still run.
        /// </summary>
        public Builder<TOut, TState> SkipValidation()
        {
            this._skipValidation = true;
            return this;
        }
        
        /// <summary>
        /// Executes the build process, do the build orchestration first, then execute the build steps.
        /// 
        /// In most cases, just leave this method as is, do not override this method.
        /// </summary>
        /// <returns> <see cref="TOut"/> The built object. </returns>
        public TOut Build()
        {
            // Validation runs before BeforeBuildSetup and DetermineBuildSteps, so it sees only the
            // state set through WithState.
            if (!_skipValidation) { BeforeBuildStateValidation();}
            BeforeBuildSetup();
            DetermineBuildSteps(); // impl specific
            // DetermineBuildSteps must assign _buildSteps, otherwise this loop throws on null.
            foreach (Action buildStep in _buildSteps)
            {
                try
                {
                    buildStep();
                }
                catch(Exception e)
                {
                    // The default handler rethrows wrapped, which stops the remaining steps; an
                    // override that swallows the exception lets the later steps go on.
                    HandleBuildStepException(e);
                }
            }
            return _state.Result;
        }
        
        /// <summary>
        /// Called before .Build() is called. Over write to change any aspect of the builder
        /// </summary>
        protected virtual void BeforeBuildSetup(){}

        /// <summary>
        /// Basic 'handling' of a build step exception. Over write to handle any exceptions thrown
        /// </summary>
        protected virtual void HandleBuildStepException(Exception ex)
        {
            // The inner exception is kept so the original stack trace survives the wrap.
            throw new BuilderException("An error occurred during the build process: " + ex.Message, ex);

        }
    }
    

    /// <summary>
    /// Build state which keep track of the build product result.
    /// <see cref="TOut"/>" is the build product type. 
    /// </summary>
    public abstract class BuilderState<TOut>
    {
        public TOut Result { get; set; }
        
        protected BuilderState() { }
    }
    
    public class BuilderException : Exception
    {
        public BuilderException(string message) : base(message) { }
        
        public BuilderException(string message, Exception innerException) : base(message, innerException) { }

    }
}
