/*
 * Turns incoming requests into model objects, and copies or checks model properties. GetData picks
 * the reader from the request content type: JSON bodies are deserialized with Newtonsoft.Json,
 * while form and multipart requests are bound property by property, with uploaded files gathered
 * into a FormFileCollection. Map merges non-default values from one object onto another, and
 * Validate throws when a required string property is empty.
 */
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using PelvoNia.Web.TELLETIX.Utilities;
using System.Linq;
using PelvoNia.Web.TELLETIX.Attributes;
using System.ComponentModel.DataAnnotations.Schema;
using PelvoNia.Reflection;

namespace PelvoNia.Web.TELLETIX
{
    public class ModelActivity
    {
        /// <summary>
        /// Each file is copied fully into its own MemoryStream; a null or empty collection yields
        /// an empty FormFileCollection.
        /// </summary>
        public static FormFileCollection GetFileFromForm(IFormFileCollection files)
        {
            FormFileCollection fileCollections = new FormFileCollection();
            if (files != null)
            {
                if (files.Count > 0)
                {

                    foreach (IFormFile file in files)
                    {
                        var stream = new MemoryStream();
                        file.CopyTo(stream);

                        var formFile = GetFormFile(stream, file.Name, file.FileName, file.Length, file.ContentType);
                        fileCollections.Add(formFile);
                    }
                }
            }
            return fileCollections;
        }
        private static object GetJsonData(HttpRequest httpRequest, Type modelType)
        {
            // Buffering makes the body seekable, which the rewind below depends on.
            httpRequest.EnableBuffering();
            // The reader leaves the body open, so that it can be read again.
            using (var reader = new StreamReader(httpRequest.Body, Encoding.UTF8, leaveOpen: true))
            {
                // Read asynchronously, as the server refuses synchronous body reads.
                string bodyContent = reader.ReadToEndAsync().GetAwaiter().GetResult();
                // Rewinds so that later readers of the body start from the beginning.
                httpRequest.Body.Position = 0;
                return JsonConvert.DeserializeObject(bodyContent, modelType);
            }
        }
        public static object GetData(HttpRequest request, Type modelType)
        {
            // Matching uses Contains, so "application/json; charset=utf-8" takes the JSON path; a
            // non-empty type matching neither case returns null, and a missing one throws.
            if (!string.IsNullOrEmpty(request.ContentType))
            {
                if (request.ContentType.Contains(HttpContentType.Json))
                {
                    return GetJsonData(request, modelType);
                }
                else if (request.ContentType.Contains(HttpContentType.Form) || request.ContentType.Contains(HttpContentType.FileUpload))
                {
                    return GetFormData(request.Form, modelType, request.Cookies);
                }
            }
            else
            {
                throw new WebException("the request content type can not be retrieved", "");
            }
            return null;
        }
        private static object GetFormData(IFormCollection formCollections, Type modelType, IRequestCookieCollection cookiesCollection)
        {
            PropertyInfo[] properties = modelType.GetProperties();
            // The model type needs a public parameterless constructor.
            object ModelObject = Activator.CreateInstance(modelType);
            HashSet<string> boundNames = new HashSet<string>();
            if (ModelObject == null)
            {
                throw new WebException("the object instance can not be created. make the anonymous type parameterless : " + modelType.FullName, "");
            }
            foreach (PropertyInfo prop in properties)
            {
                // Every property of this type receives all uploaded files, whatever the property
                // is named.
                if (prop.PropertyType == typeof(FormFileCollection))
                {
                    var fileCollections = GetFileFromForm(formCollections.Files);
                    prop.SetValue(ModelObject, fileCollections);
                    continue;
                }
                // Form fields are matched by property name; several values under one key arrive
                // comma-joined, so "a" and "b" become "a,b" before conversion.
                var hasFormValue = formCollections.TryGetValue(prop.Name, out Microsoft.Extensions.Primitives.StringValues values);
                // boundNames keeps the first binding when GetProperties returns two properties
                // with one name, as a hiding property in a derived type can cause.
                if (hasFormValue && !boundNames.Contains(prop.Name))
                {
                    var value = Utilities.StringConverter.Convert(values.ToString(), prop.PropertyType);
                    prop.SetValue(ModelObject, value);
                    boundNames.Add(prop.Name);
                }
                // For ButtonRequest the cookie step runs after form binding, so the
                // _buttonRequestCookie cookie replaces any posted CookieData, and a missing cookie
                // gives an empty string.
                if (modelType == typeof(ButtonRequest) && prop.Name == "CookieData")
                {
                    string cookieKeyValue = cookiesCollection["_buttonRequestCookie"] ?? string.Empty;
                    prop.SetValue(ModelObject, cookieKeyValue);
                }
            }
            return ModelObject;
        }

        public static T GetFormData<T>(IFormCollection formCollections, IRequestCookieCollection cookiesCollection) where T : class
        {

            var model = GetFormData(formCollections, typeof(T),cookiesCollection);
            // The bound object is passed through RuntimeLoader.CopyRuntimeObject to produce the
            // typed result.
            return RuntimeLoader.CopyRuntimeObject<T>(model, false);
        }

        /// <summary>
        /// Copies each same-named property from newModel onto oldModel unless oldModel's property
        /// has IgnoreAttribute or the new value counts as default: new {Age = 0, Name = "x"} over
        /// old {Age = 30, Name = "y"} keeps Age 30 and sets Name to "x". Properties are looked up
        /// on the runtime types.
        /// </summary>
        public static T Map<T>(T newModel, T oldModel)
        {
            var newType = newModel.GetType();
            var oldType = oldModel.GetType();
            foreach (var property in newType.GetProperties())
            {
                var oldProperty = oldType.GetProperty(property.Name);
                if (oldProperty != null)
                {
                    if(_checkIgnoreAttribute(oldProperty))
                    {
                        continue;
                    }
                    var newValue = property.GetValue(newModel);
                    if (!DefaultValue._checkForDefaultValue(newValue))
                    {
                        oldProperty.SetValue(oldModel, newValue);
                    }
                }
            }
            return oldModel;
        }

        private static bool _checkIgnoreAttribute(PropertyInfo propertyInfo)
        {
            IgnoreAttribute ignoreAttribute = propertyInfo.GetCustomAttribute<IgnoreAttribute>();
            if(ignoreAttribute != null)
            {
                return true;
            }
            return false;
        }

        private static FormFile GetFormFile(MemoryStream stream, string fieldName, string fileName, long fileLength, string contentType)
        {
            FormFile formFile = new FormFile();
            formFile.FieldName = fieldName;
            formFile.FileName = fileName;
            formFile.Length = fileLength;
            // The extension keeps its dot and case: "photo.JPG" gives ".JPG", and a name without
            // one gives an empty string.
            formFile.Extension = System.IO.Path.GetExtension(fileName);
            formFile.ContentStream = stream;
            formFile.ContentType = contentType;
            return formFile;

        }

        /// <summary>
        /// Every string property without NullAttribute must be non-empty; otherwise an exception
        /// names the property.
        /// </summary>
        public static void Validate(object source)
        {
            Type type = source.GetType();
            var properties = type.GetProperties();
            foreach (var item in properties)
            {
                var nullAttribute = item.GetCustomAttribute<NullAttribute>();
                if (nullAttribute == null)
                {
                    if (item.PropertyType == typeof(string))
                    {
                        string value = item.GetValue(source)?.ToString();
                        if (string.IsNullOrEmpty(value))
                        {
                            throw new Exception(item.Name + " can not be null or empty");
                        }
                    }
                    else if (item.PropertyType == typeof(ValueType))
                    {
                        object value = item.GetValue(source);
                        decimal dValue = (decimal)value;
                        if (dValue == 0)
                        {
                            throw new WebException(item.Name + " can not be zero or default value","");
                        }
                    }
                }
            }
        }
    }
}
