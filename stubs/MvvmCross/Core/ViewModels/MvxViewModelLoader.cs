// Stand-in for MvvmCross's view model loader (MvvmCross is not served by any registry here),
// written from Mitatix.App.Common's calls: loader.LoadViewModel(request, null). It constructs the requested type
// through the IoC (constructor injection, registered or not), then runs its lifecycle: every
// public method named Init, with its parameters filled from the request's parameters; then
// Start(); then Initialize(), whose task it does not wait for.
using System.Linq;
using System.Reflection;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request, MvxBundle savedState);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request, MvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);

            var initMethods = request.ViewModelType
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == "Init" && !m.IsGenericMethodDefinition);
            foreach (var init in initMethods)
            {
                var arguments = init.GetParameters()
                    .Select(p => MvxBundleConversion.ReadParameter(request.ParameterValues, p))
                    .ToArray();
                init.Invoke(viewModel, arguments);
            }

            viewModel.Start();
            viewModel.Initialize();
            return viewModel;
        }
    }
}
