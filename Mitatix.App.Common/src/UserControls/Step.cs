/*
 * Provides one step of a multi-step wizard that carries a shared context object from step to step.
 * Steps are chained with SetNextStep, which also gives the following step its back link and button
 * text. HandleNext, HandleBack and HandleJump all follow the same order: call BeforeNavigateAway,
 * check that a target exists and, for next and jump, that it accepts the context. Then they hand
 * the context over through Input, call OnNavigateAway and finally run the navigation action
 * supplied by the caller. Each navigation button is shown only while its text is non-null.
 */
namespace Mitatix.App.Common.UserControls
{
    using System;
    using System.Linq.Expressions;
    using Mitatix.App.Common.Redux;
    using Mitatix.App.Common.ViewModels;
    using Mitatix.App.Common.Components;
    using Mitatix.App.Common.Interfaces.Components;

    public abstract class Step<TState, TContext> : MvxComponent<TState>, IStep
        where TState : IAppState
    {
        /// <summary>
        /// The back link is never set directly; it is only filled in when the previous step calls
        /// SetNextStep on it.
        /// </summary>
        private Step<TState, TContext>  _nextStep;
        private Step<TState, TContext>  _backStep;
        private Action<TContext>        _doneCallback;
        private TContext                _context;
        private bool                    _isBusy;

        /// <summary>
        /// All three texts start as null, so ShowNext, ShowBack and ShowDone are false until a link
        /// or done callback is set.
        /// </summary>
        private string _nextText;
        private string _backText;
        private string _doneText;
        private bool _isSelected;

        public Step(IStore<TState> store) : base(store)
        {
        }

        public abstract string Label { get; }

        public abstract int Index { get; }

        /// <summary>
        /// Called on the target step just before navigation with the leaving step's context; the
        /// Context setter raises no change notification when the new value Equals the current one.
        /// </summary>
        public virtual void Input(TContext result)
        {
            this.Context = result;
        }

        /// <summary>
        /// With the default text ShowDone becomes true; passing a null doneText stores the callback
        /// but keeps the done button hidden.
        /// </summary>
        public void SetDoneCallback(Action<TContext> doneCallback, string doneText = "DONE")
        {
            this.DoneCallback = doneCallback;
            this.DoneText = doneText;
        }

        /// <summary>
        /// Links both directions at once: after a.SetNextStep(b), a.NextStep is b, b.BackStep is a,
        /// a shows "NEXT" and b shows "BACK".
        /// </summary>
        public void SetNextStep(Step<TState, TContext> step)
        {
            this.NextStep = step;
            step.SetBackStep(this);
            this.NextText = "NEXT";
        }

        /// <summary>
        /// Private, so a back link can only come from the previous step's SetNextStep.
        /// </summary>
        private void SetBackStep(Step<TState, TContext> step)
        {
            this.BackStep = step;
            this.BackText = "BACK";
        }

        /// <summary>
        /// The setters of these link and context properties are private and raise a change
        /// notification only when the new value differs by Equals.
        /// </summary>
        protected Step<TState, TContext> NextStep
        {
            get => this._nextStep;
            private set
            {
                if (Equals(this._nextStep, value))
                {
                    return;
                }

                this._nextStep = value;
                this.RaisePropertyChanged(() => this.NextStep);
            }
        }

        protected Step<TState, TContext> BackStep
        {
            get => this._backStep;
            private set
            {
                if (Equals(this._backStep, value))
                {
                    return;
                }

                this._backStep = value;
                this.RaisePropertyChanged(() => this.BackStep);
            }
        }

        protected Action<TContext> DoneCallback
        {
            get => this._doneCallback;
            private set
            {
                if (Equals(this._doneCallback, value))
                {
                    return;
                }

                this._doneCallback = value;
                this.RaisePropertyChanged(() => this.DoneCallback);
            }
        }

        protected TContext Context
        {
            get => this._context;
            private set
            {
                if (Equals(this._context, value))
                {
                    return;
                }

                this._context = value;
                this.RaisePropertyChanged(() => this.Context);
            }
        }

        public virtual bool IsBusy
        {
            get => this._isBusy;
            set
            {
                if (this._isBusy == value)
                {
                    return;
                }

                this._isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        /// <summary>
        /// Called only after the target step has accepted and received the context, and before the
        /// navigation action runs.
        /// </summary>
        public virtual void OnNavigateAway()
        {
            // Do nothing by default
        }


        /// <summary>
        /// Called at the start of every next, back and jump attempt, even when the attempt is then
        /// refused.
        /// </summary>
        public virtual void BeforeNavigateAway()
        {
            // Do nothing by default
        }

        /// <summary>
        /// A missing next step makes the null-conditional yield null, which is not equal to true,
        /// so nothing beyond BeforeNavigateAway happens.
        /// </summary>
        public void HandleNext(Action next)
        {
            this.BeforeNavigateAway();

            if (this.NextStep?.CanActivate(this.Context) == true)
            {
                this.NextStep.Input(this.Context);
                this.OnNavigateAway();
                next.Invoke();
            }
        }

        /// <summary>
        /// Unlike HandleNext, going back does not ask CanActivate; any existing back step receives
        /// the context.
        /// </summary>
        public virtual void HandleBack(Action back)
        {
            this.BeforeNavigateAway();

            if (this.BackStep != null)
            {
                this.BackStep.Input(this.Context);
                this.OnNavigateAway();
                back.Invoke();
            }
        }

        /// <summary>
        /// Does not call BeforeNavigateAway; with no callback set, the call is a no-op.
        /// </summary>
        public virtual void HandleDone()
        {
            this.DoneCallback?.Invoke(this.Context);
        }

        /// <summary>
        /// Checks recursively back along the chain: for A→B→C, C.CanActivate(ctx) asks B, which
        /// asks A; A has no back step and returns true unless overridden, so a step is reachable
        /// only if every earlier step accepts the context.
        /// </summary>
        public virtual bool CanActivate(TContext result)
        {
            return (this.BackStep == null || this.BackStep.CanActivate(result));
        }

        public void HandleJump(Action<IStep> jump, IStep istep)
        {
            this.BeforeNavigateAway();

            // Implemented due to the nuget service was using an Istep instead of a Step<T, U>
            var nstepCan = istep as Step<TState, TContext>;
            // An IStep that is not a Step with the same type arguments casts to null, and the jump
            // is skipped.
            if (nstepCan?.CanActivate(this.Context) == true)
            {
                nstepCan.Input(this.Context);
                this.OnNavigateAway();
                jump.Invoke(nstepCan);
            }
        }

        /// <summary>
        /// Derived from the texts, which is why each text setter raises the matching Show property
        /// as well.
        /// </summary>
        public bool ShowNext => this.NextText != null;
        public bool ShowBack => this.BackText != null;
        public bool ShowDone => this.DoneText != null;

        /// <summary>
        /// Subclasses can rename the button or set null to hide it; the ordinal comparison skips
        /// notifications when the text is unchanged.
        /// </summary>
        public string NextText
        {
            get => this._nextText;
            protected set
            {
                if (string.Equals(this._nextText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._nextText = value;
                this.RaisePropertyChanged(() => this.ShowNext);
                this.RaisePropertyChanged(() => this.NextText);
            }
        }

        public string BackText
        {
            get => this._backText;
            protected set
            {
                if (string.Equals(this._backText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._backText = value;
                this.RaisePropertyChanged(() => this.ShowBack);
                this.RaisePropertyChanged(() => this.BackText);
            }
        }

        public string DoneText
        {
            get => this._doneText;
            protected set
            {
                if (string.Equals(this._doneText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._doneText = value;
                this.RaisePropertyChanged(() => this.ShowDone);
                this.RaisePropertyChanged(() => this.DoneText);
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            set
            {
                if (this._isSelected == value)
                {
                    return;
                }

                this._isSelected = value;
                this.RaisePropertyChanged(() => this.IsSelected);
            }
        }
    }
}
