// Stand-in for Nancy's this.Bind<T>() and this.Bind(), written from their callers in
// Mitatix.App.SPA.Host. A model binder whose CanBind accepts the type binds it (with no existing
// instance). Otherwise a JSON body (a content type naming json) is deserialized into the type, and
// any other body makes a new instance whose writable properties take the form fields of the same
// name (ignoring case), converted as route values are. Bind() gives a dynamic value that binds to
// the type it is assigned or cast to.
using System;
using System.Dynamic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Nancy.ModelBinding
{
    public static class ModuleBindingExtensions
    {
        public static TModel Bind<TModel>(this NancyModule module)
        {
            return (TModel)Bind(module.Context, typeof(TModel));
        }

        public static dynamic Bind(this NancyModule module)
        {
            return new DynamicBinding(module.Context);
        }

        private static object Bind(NancyContext context, Type modelType)
        {
            var binder = context.ModelBinders.FirstOrDefault(b => b.CanBind(modelType));
            if (binder != null)
            {
                return binder.Bind(context, modelType, null, new BindingConfig());
            }

            var request = context.Request;
            if (request.ContentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(request.Body), modelType) ?? Activator.CreateInstance(modelType);
            }

            var model = Activator.CreateInstance(modelType);
            foreach (var property in modelType.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                if (request.FormFields.TryGetValue(property.Name, out var value))
                {
                    property.SetValue(model, DynamicDictionaryValue.ConvertTo(value, property.PropertyType));
                }
            }

            return model;
        }

        private sealed class DynamicBinding : DynamicObject
        {
            private readonly NancyContext _context;

            internal DynamicBinding(NancyContext context)
            {
                _context = context;
            }

            public override bool TryConvert(ConvertBinder binder, out object result)
            {
                result = Bind(_context, binder.Type);
                return true;
            }
        }
    }
}
