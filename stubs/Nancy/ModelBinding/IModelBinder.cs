// Stand-in for Nancy's IModelBinder, written from its implementer in Mitatix.App.SPA.Host
// (FileUploadRequestBinder): a binder found in the loaded assemblies binds every type for which
// CanBind is true, ahead of the default binding.
using System;

namespace Nancy.ModelBinding
{
    public interface IModelBinder
    {
        object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration, params string[] blackList);

        bool CanBind(Type modelType);
    }
}
