/*
 * Serves the admission screen: POST routes add, change the status of, remove, fetch, filter and
 * count admission rows, while Total, Pagination and Page feed the list view. Every call opens a
 * fresh SchoolContext from the injected DatabaseOptions, so the service keeps nothing between
 * calls. Listing is ten rows a page, and Paging, Prev and Next all go through Page, which turns
 * unreadable or below-one page numbers into page 1. GetState reads the countries file on each call
 * and returns the states of the chosen country.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.V3;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.Data;
using SchoolAdministrationSystem.Models;
using Route = PelvoNia.Web.TELLETIX.Route;

namespace SchoolAdministrationSystem.Services
{
    /// <summary>
    /// The Admission screen's routes. Each request resolves its own instance, and each call opens
    /// its own SchoolContext.
    /// </summary>
    [PelvoNia.Web.TELLETIX.Service]
    public class AdmissionService
    {
        /// <summary>
        /// Rows per page for both Pagination and Page; changing it moves which rows every page
        /// number shows.
        /// </summary>
        public const int PerPage = 10;
        /// <summary>
        /// Connection settings given to every SchoolContext.Open call in this class.
        /// </summary>
        private readonly DatabaseOptions options;

        public AdmissionService(DatabaseOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// The countries and their states, read from wwwroot/data/countries.json in the working
        /// directory.
        /// </summary>
        public static IEnumerable<CountryModel> Countries()
        {
            // Resolved against the process working directory, so where the process starts decides
            // which file is read.
            string path = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "data", "countries.json");
            // Read and parsed on every call; a missing file or malformed JSON throws out of
            // GetState. No serializer options are passed, so JSON property names must match Name
            // and States with the same casing.
            return JsonSerializer.Deserialize<List<CountryModel>>(File.ReadAllText(path));
        }

        public string Total()
        {
            // Counts rows of every status and returns the number as text for the view.
            return SchoolContext.Open(options).Admissions.Count().ToString();
        }

        /// <summary>
        /// GetPagination may return null, which becomes an empty sequence so the view can loop over
        /// the result without a null check.
        /// </summary>
        public IEnumerable<int> Pagination()
        {
            // At most 20 page links; the screen's Next link goes on from the last.
            return SchoolContext.Open(options).Admissions.GetPagination(PerPage)?.Take(20) ?? Enumerable.Empty<int>();
        }

        /// <summary>
        /// Text that is not a page number gives the first page.
        /// </summary>
        public IEnumerable<ResponseModels.Admission> Page(string pageNumber)
        {
            // Example: "abc", "0" and "-3" all read page 1, so a Prev from page 1, which asks for
            // page 0, lands back on page 1.
            if (!int.TryParse(pageNumber, out int page) || page < 1) page = 1;
            return SchoolContext.Open(options).Admissions.GetPerPage(PerPage, page);
        }

        /// <summary>
        /// Returns the name of a required text field that is null, empty or whitespace, or null
        /// when all are filled. DateOfBirth is not here because it is a DateTime, which Add checks
        /// on its own.
        /// </summary>
        private static string Missing(RequestModels.Admission model)
        {
            var fields = new Dictionary<string, string>
            {
                ["ClassID"] = model.ClassID, ["ClassName"] = model.ClassName, ["FullName"] = model.FullName,
                ["EmailAddress"] = model.EmailAddress, ["PhoneNumber"] = model.PhoneNumber, ["Gender"] = model.Gender,
                ["EnrollmentType"] = model.EnrollmentType, ["Disability"] = model.Disability, ["Country"] = model.Country, ["State"] = model.State
            };
            // When no field is blank, FirstOrDefault gives a default pair whose Key is null, and
            // that null is how "nothing missing" is reported.
            return fields.FirstOrDefault(x => string.IsNullOrWhiteSpace(x.Value)).Key;
        }

        /// <summary>
        /// Only the SR, Principal and Owner roles may add, and the post must carry the antiforgery
        /// token.
        /// </summary>
        [Route("/admission/add", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true, AccessRole = "SR,Principal,Owner")]
        public JsonResponse Add(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string missing = Missing(model);
            // The text fields are checked before the date, so with both a blank name and no date
            // the message names the text field.
            if (missing != null || model.DateOfBirth == default)
            {
                response.Status = false;
                // Example: a blank EmailAddress gives "EmailAddress is required"; with all text
                // filled but no date, "DateOfBirth is required".
                response.Message = (missing ?? "DateOfBirth") + " is required";
                return response;
            }
            // The row is built field by field, so a posted AdmissionID or Status cannot replace
            // the generated id or the Pending status.
            var admission = new ResponseModels.Admission
            {
                // A prefix keeps the id from being sent as a Guid parameter.
                AdmissionID = "ADM" + Guid.NewGuid().ToString("N"),
                ClassID = model.ClassID,
                ClassName = model.ClassName,
                FullName = model.FullName,
                EmailAddress = model.EmailAddress,
                PhoneNumber = model.PhoneNumber,
                DateOfBirth = model.DateOfBirth,
                Gender = model.Gender,
                EnrollmentType = model.EnrollmentType,
                Status = "Pending",
                Disability = model.Disability,
                Country = model.Country,
                State = model.State,
                CreatedAt = DateTime.Now
            };
            SchoolContext.Open(options).Admissions.Add(admission);
            response.Message = "the admission is applied for";
            // The reply carries the stored row, including its generated AdmissionID.
            response.Data = admission;
            return response;
        }

        [Route("/admission/update", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true, AccessRole = "SR,Principal,Owner")]
        public JsonResponse Update(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            // The lookup and the update go through the same context and table.
            var db = SchoolContext.Open(options);
            string admissionID = model.AdmissionID;
            var admission = db.Admissions.FirstOrDefault(x => x.AdmissionID == admissionID);
            // The missing row is checked first, so an unknown id is reported even when Status is
            // also blank.
            if (admission == null || string.IsNullOrWhiteSpace(model.Status))
            {
                response.Status = false;
                response.Message = admission == null ? "the admission can not be found" : "Status is required";
                return response;
            }
            // The form shows the applicant read-only; only the status changes.
            admission.Status = model.Status;
            db.Admissions.Update(admission);
            response.Message = "the admission is updated";
            response.Data = admission;
            return response;
        }

        [Route("/admission/delete", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true, AccessRole = "SR,Principal,Owner")]
        public JsonResponse Delete(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            var db = SchoolContext.Open(options);
            string admissionID = model.AdmissionID;
            var admission = db.Admissions.FirstOrDefault(x => x.AdmissionID == admissionID);
            if (admission == null)
            {
                response.Status = false;
                response.Message = "the admission can not be found";
                return response;
            }
            // Removes the row found above; on success the reply carries no data.
            db.Admissions.Remove(admission);
            response.Message = "the admission is removed";
            return response;
        }

        /// <summary>
        /// Authorization stays on but no role list is given, unlike add, update and delete, which
        /// name their roles.
        /// </summary>
        [Route("/admission/get", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Get(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string admissionID = model.AdmissionID;
            // Data is null when no row has the id, and the check below turns that into a failure
            // reply.
            response.Data = SchoolContext.Open(options).Admissions.FirstOrDefault(x => x.AdmissionID == admissionID);
            if (response.Data == null)
            {
                response.Status = false;
                response.Message = "the admission can not be found";
            }
            return response;
        }

        [Route("/admission/search", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Search(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Missing Data becomes an empty string rather than null, so the Contains calls below
            // get a non-null argument.
            string value = model.Data?.ToString().Trim() ?? "";
            // A row matches when either its name or its email contains the term; the results are
            // not paged.
            response.Data = SchoolContext.Open(options).Admissions.Where(x => x.FullName.Contains(value) || x.EmailAddress.Contains(value));
            return response;
        }

        [Route("/admission/getbystate", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetByState(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string state = model.State;
            // Exact match on the posted state, without trimming or case folding here; the results
            // are not paged.
            response.Data = SchoolContext.Open(options).Admissions.Where(x => x.State == state);
            return response;
        }

        [Route("/admission/getbyenrollmenttype", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetByEnrollmentType(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string enrollmentType = model.EnrollmentType;
            response.Data = SchoolContext.Open(options).Admissions.Where(x => x.EnrollmentType == enrollmentType);
            return response;
        }

        [Route("/admission/getbystatus", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetByStatus(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string status = model.Status;
            response.Data = SchoolContext.Open(options).Admissions.Where(x => x.Status == status);
            return response;
        }

        [Route("/admission/getbydisability", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetByDisability(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            string disability = model.Disability;
            response.Data = SchoolContext.Open(options).Admissions.Where(x => x.Disability == disability);
            return response;
        }

        [Route("/admission/getstats", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetStats(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            var admissions = SchoolContext.Open(options).Admissions;
            // Counts are stored as decimals, for example {Pending: 3, Rejected: 1, Accepted: 5}.
            var stats = new Dictionary<string, decimal>();
            // Only these three statuses are counted, so the three values need not add up to Total
            // when other statuses exist.
            foreach (var status in new[] { "Pending", "Rejected", "Accepted" })
            {
                stats[status] = admissions.Count(x => x.Status == status);
            }
            response.Data = stats;
            return response;
        }

        [Route("/admission/paging", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Paging(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the chosen page number as text; Page turns anything unreadable into page 1.
            response.Data = Page(model.Data?.ToString());
            return response;
        }

        [Route("/admission/prev", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Prev(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the first page link shown; the page before it.
            int.TryParse(model.Data?.ToString(), out int page);
            // From link 3 this loads page 2. If Data is not a number, TryParse leaves page at 0,
            // this asks for -1, and Page falls back to page 1.
            response.Data = Page((page - 1).ToString());
            return response;
        }

        [Route("/admission/next", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Next(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the last page link shown; the page after it.
            int.TryParse(model.Data?.ToString(), out int page);
            // From link 20 this loads page 21; unreadable Data leaves page at 0 and loads page 1.
            response.Data = Page((page + 1).ToString());
            return response;
        }

        [Route("/admission/getstate", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetState(RequestModels.Admission model, JsonResponse response, TELLETIXContext context)
        {
            // Exact, case-sensitive match on the country name, against a fresh read of the file.
            var country = Countries().FirstOrDefault(x => x.Name == model.Country);
            // An unknown country gives an empty list instead of null, so Data always holds a
            // sequence.
            response.Data = country?.States.Select(x => new StateModel { Name = x }) ?? Enumerable.Empty<StateModel>();
            return response;
        }
    }
}
