// Stand-in for MvvmCross's application base and app start (MvvmCross is not served by any
// registry here), written from MitatixMvxApp: it overrides Initialize, scans CreatableTypes() and
// CreatableTypes(assembly), and calls RegisterNavigationServiceAppStart<T>(). The start runs the
// app by resolving IMvxAppStart and calling Start(), which navigates to T.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxAppStart
    {
        void Start();
    }

    public class MvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>The creatable classes of this application's own assembly.</summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return CreatableTypes(GetType().Assembly);
        }

        /// <summary>The assembly's classes that are neither abstract nor open generic and have a public constructor.</summary>
        protected IEnumerable<Type> CreatableTypes(Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        /// <summary>Registers an IMvxAppStart that navigates to TViewModel.</summary>
        protected void RegisterNavigationServiceAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.LazyConstructAndRegisterSingleton<IMvxAppStart>(
                () => new MvxNavigationServiceAppStart(Mvx.Resolve<IMvxNavigationService>(), typeof(TViewModel)));
        }

        private sealed class MvxNavigationServiceAppStart : IMvxAppStart
        {
            private readonly IMvxNavigationService _navigationService;
            private readonly Type _viewModelType;

            public MvxNavigationServiceAppStart(IMvxNavigationService navigationService, Type viewModelType)
            {
                _navigationService = navigationService;
                _viewModelType = viewModelType;
            }

            public void Start()
            {
                _navigationService.Navigate(new MvxViewModelRequest(_viewModelType, null, null));
            }
        }
    }
}
