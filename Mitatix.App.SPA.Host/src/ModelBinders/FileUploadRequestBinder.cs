/*
 * Builds a FileUploadRequest from a multipart request. Title and description are copied straight
 * from the form fields, the comma-separated tags field is split into a list, and the uploaded
 * files are copied into a list. CanBind limits this binder to exactly that type, not subclasses,
 * and Bind fills a FileUploadRequest that was passed in or creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitatix.App.SPA.Host.Models;
using Nancy;
using Nancy.ModelBinding;

namespace Mitatix.App.SPA.Host.ModelBinders
{
    public class FileUploadRequestBinder : IModelBinder
    {
        public object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration,
            params string[] blackList)
        {
            var request = instance as FileUploadRequest ?? new FileUploadRequest();

            dynamic form = context.Request.Form;
            request.Tags = GetTags(form["tags"]);
            request.Title = form["title"];
            request.Description = form["description"];
            request.Files = GetFiles(context);

            return request;
        }

        private IList<string> GetTags(dynamic field)
        {
            try
            {
                var tags = (string) field;

                if (tags == null)
                {
                    return null;
                }

                // Empty pieces are dropped but spaces are kept, so "a,,b" gives ["a","b"] while
                // "a, b" gives ["a"," b"].
                return tags.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
            }
            catch
            {
                return new List<string>();
            }
        }

        private IList<HttpFile> GetFiles(NancyContext context)
        {
            var files = context.Request.Files;

            if (files != null)
            {
                return files.ToList();
            }

            return new List<HttpFile>();
        }

        public bool CanBind(Type modelType)
        {
            return modelType == typeof(FileUploadRequest);
        }
    }
}
