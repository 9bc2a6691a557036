/*
 * Runs caller code and turns its outcome into a response object instead of an exception. Invoke
 * and JsonInvoke put a delegate's result in Data with Status true, or its exception message with
 * Status false. Invoke<T> first binds the posted form and cookies into a T through ModelActivity,
 * then lets the action fill the JsonResponse it is given.
 */
using PelvoNia.Web.TELLETIX.Http;
using Microsoft.AspNetCore.Http;
using System;

namespace PelvoNia.Web.TELLETIX
{
    public class JsonResponseInvoker
    {
        public static APIResponse Invoke(Func<object> func)
        {
            APIResponse apiResponse = new APIResponse();

            try
            {
                apiResponse.Data = func.Invoke();
                apiResponse.Status = true;
            }
            catch (Exception ex)
            {
                // Data keeps its default on failure; only Message and Status carry the outcome.
                apiResponse.Message = ex.Message;
                apiResponse.Status = false;
            }
            return apiResponse;
        }

        public static JsonResponse JsonInvoke(Func<object> func)
        {
            JsonResponse jsonResponse = new JsonResponse();

            try
            {
                jsonResponse.Data = func.Invoke();
                jsonResponse.Status = true;
            }
            catch (Exception ex)
            {
                jsonResponse.Message = ex.Message;
                jsonResponse.Status = false;
            }
            return jsonResponse;
        }
        public static JsonResponse Invoke<T>(Action<T, JsonResponse, object> action, IFormCollection formCollection,IRequestCookieCollection cookieCollection, object parameter) where T : class
        {
            JsonResponse jsonResponse = new JsonResponse();

            try
            {
                jsonResponse = GetResponse<T>(action, formCollection, cookieCollection, parameter);
            }
            catch (Exception ex)
            {
                jsonResponse.Message = ex.Message;
                jsonResponse.Status = false;
                jsonResponse.RedirectUrl = "";
            }
            return jsonResponse;
        }
        private static JsonResponse GetResponse<T>(Action<T, JsonResponse, object> action, IFormCollection formCollection, IRequestCookieCollection cookieCollection, object parameter)
            where T : class
        {
            JsonResponse jsonResponse = new JsonResponse();
            try
            {
                lock (new object())
                {
                    var entity = ModelActivity.GetFormData<T>(formCollection, cookieCollection);
                    action.Invoke(entity, jsonResponse, parameter);
                }
                // The action can report failure only by throwing, because Status is set to true
                // after it returns and overrides any value it set.
                jsonResponse.Status = true;
            }
            catch (Exception ex)
            {

                jsonResponse.Message = ex.Message;
                jsonResponse.Status = false;
                // Clears any redirect the action set before failing, so a failed response carries
                // an empty RedirectUrl.
                jsonResponse.RedirectUrl = "";
            }
            return jsonResponse;
        }
    }
}
