/*
 * Checks that the invoker wraps a delegate's return value, or the message of what it throws, in a
 * response with a status flag. Its model overload first binds a form to a typed model and then
 * calls the delegate, and the controller extension binds the current request's form the same way.
 * One case also checks that binding a JSON body leaves the body readable from the start.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Http;
using Xunit;

namespace Backend.Tests.Web
{
    public class JsonResponseTests
    {
        public class AdmissionForm
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        /// <summary>
        /// Only the age text varies: "12" binds, while "twelve" cannot convert to the int Age.
        /// </summary>
        private static FormCollection Form(string age) =>
            new(new Dictionary<string, StringValues> { ["Name"] = "Ann", ["Age"] = age });

        [Fact]
        public void InvokeWrapsResultOrExceptionMessage()
        {
            var success = JsonResponseInvoker.Invoke(() => 5);
            // The exception does not escape; its message becomes the response message and Data
            // stays null.
            var failure = JsonResponseInvoker.Invoke(() => throw new InvalidOperationException("boom"));
            var jsonFailure = JsonResponseInvoker.JsonInvoke(() => throw new InvalidOperationException("bang"));

            Assert.True(success.Status);
            Assert.Equal(5, success.Data);
            Assert.Equal((false, "boom", null), (failure.Status, failure.Message, failure.Data));
            Assert.Equal((false, "bang"), (jsonFailure.Status, jsonFailure.Message));
            Assert.Equal(7, JsonResponseInvoker.JsonInvoke(() => 7).Data);
        }

        [Fact]
        public void InvokeBindsTheFormToTheModelAndReportsFailures()
        {
            // The delegate fills in the response it is given, and the trailing argument arrives as
            // its third parameter.
            var bound = JsonResponseInvoker.Invoke<AdmissionForm>((model, response, parameter) => response.Data = $"{model.Name} {model.Age} {parameter}", Form("12"), null, "p");
            var failed = JsonResponseInvoker.Invoke<AdmissionForm>((model, response, parameter) => throw new InvalidOperationException("full"), Form("12"), null, null);
            // The delegate does nothing, so the false status can only come from the failed
            // conversion.
            var unbindable = JsonResponseInvoker.Invoke<AdmissionForm>((model, response, parameter) => { }, Form("twelve"), null, null);

            Assert.Equal((true, "Ann 12 p"), (bound.Status, bound.Data));
            Assert.Equal((false, "full", ""), (failed.Status, failed.Message, failed.RedirectUrl));
            Assert.False(unbindable.Status);
        }

        [Fact]
        public void AJsonBodyBindsToTheModelAndCanBeReadAgain()
        {
            const string json = "{\"Name\":\"Ann\",\"Age\":12}";
            var context = new DefaultHttpContext();
            context.Request.ContentType = "application/json";
            context.Request.Body = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));

            var model = Assert.IsType<AdmissionForm>(ModelActivity.GetData(context.Request, typeof(AdmissionForm)));

            Assert.Equal(("Ann", 12), (model.Name, model.Age));
            // A new reader must still see the whole JSON, so binding has to leave the stream at
            // its start.
            Assert.Equal(json, new System.IO.StreamReader(context.Request.Body).ReadToEnd());
        }

        [Fact]
        public void ControllerJsonResponseBindsTheRequestForm()
        {
            var context = new DefaultHttpContext();
            context.Request.ContentType = "application/x-www-form-urlencoded";
            context.Request.Form = Form("12");
            var controller = new MicsController { ControllerContext = new ControllerContext { HttpContext = context } };

            // Age 12 plus one yields 13, which shows the form was bound.
            var result = Assert.IsType<JsonResult>(controller.JsonResponse<AdmissionForm>((model, response, parameter) => response.Data = model.Age + 1));

            var response = Assert.IsType<JsonResponse>(result.Value);
            Assert.Equal((true, 13), (response.Status, response.Data));
        }
    }
}
