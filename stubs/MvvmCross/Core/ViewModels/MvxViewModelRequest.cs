// Stand-in for MvvmCross's view model requests (MvvmCross is not served by any registry here),
// written from Mitatix.App.Common's forms: new MvxViewModelRequest(type), (type, parameters, presentation) and
// new MvxViewModelRequest<T>(), (parameters) and (parameters, presentation), with bundles or null.
// The parameters reach the view model's Init methods; presentation values are taken but, with no
// views to present, nothing reads them.
using System;
using System.Collections.Generic;

namespace MvvmCross.Core.ViewModels
{
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, MvxBundle parameterBundle = null, MvxBundle presentationBundle = null)
        {
            ViewModelType = viewModelType;
            ParameterValues = (parameterBundle ?? new MvxBundle()).Data;
        }

        public Type ViewModelType { get; }

        /// <summary>What the view model's Init methods receive.</summary>
        public IDictionary<string, string> ParameterValues { get; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest(MvxBundle parameterBundle = null, MvxBundle presentationBundle = null)
            : base(typeof(TViewModel), parameterBundle, presentationBundle)
        {
        }
    }
}
