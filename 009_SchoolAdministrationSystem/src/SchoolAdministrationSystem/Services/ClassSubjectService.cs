/*
 * Serves the class-subject screen, which assigns a subject to a class along with a teacher. The
 * IClassSubject methods hold the logic and take an ApiContext that none of them reads. The route
 * methods below pass context.ApiContext and the posted values to those methods; only GetByStatus
 * and GetSubject fill the response object they are given, and the rest return a new one. Every
 * call opens a fresh SchoolContext. _gets, _getClassSubject, _paging and the Prev and Next routes
 * all read rows through _getPaging, ten to a page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.V3;
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.Data;
using SchoolAdministrationSystem.Interface;
using Route = PelvoNia.Web.TELLETIX.Route;

namespace SchoolAdministrationSystem.Services
{
    /// <summary>
    /// The ClassSubject screen's routes over IClassSubject. Each request resolves its own
    /// instance, and each call opens its own SchoolContext.
    /// </summary>
    [PelvoNia.Web.TELLETIX.Service]
    public class ClassSubjectService : IClassSubject
    {
        /// <summary>
        /// Rows per page for both Pagination and _getPaging; changing it moves which rows each page
        /// number shows.
        /// </summary>
        public const int PerPage = 10;
        /// <summary>
        /// Connection settings given to every SchoolContext.Open call in this class.
        /// </summary>
        private readonly DatabaseOptions options;

        public ClassSubjectService(DatabaseOptions options)
        {
            this.options = options;
        }

        #region IClassSubject

        /// <summary>
        /// Checks the required fields, confirms the class exists in ClassCurrs and that this
        /// subject is not yet assigned to it, then stores a new Active row.
        /// </summary>
        public JsonResponse _add(ApiContext context, RequestModels.ClassSubject model)
        {
            var response = new JsonResponse();
            // TeacherName is not required; a blank one is stored as posted.
            if (string.IsNullOrWhiteSpace(model.ClassID) || string.IsNullOrWhiteSpace(model.SubjectID) || string.IsNullOrWhiteSpace(model.Name) || string.IsNullOrWhiteSpace(model.TeacherID))
            {
                response.Status = false;
                response.Message = "class, subject and teacher are required";
                return response;
            }
            var db = SchoolContext.Open(options);
            string classID = model.ClassID, subjectID = model.SubjectID;
            // The class row must exist because its Name becomes the new row's ClassName.
            var classCurr = db.ClassCurrs.FirstOrDefault(x => x.ClassID == classID);
            if (classCurr == null)
            {
                response.Status = false;
                response.Message = "the class can not be found";
                return response;
            }
            // A subject can be assigned once per class, so a second assignment of the same
            // SubjectID fails even with a different teacher.
            if (db.ClassSubjects.FirstOrDefault(x => x.ClassID == classID && x.SubjectID == subjectID) != null)
            {
                response.Status = false;
                response.Message = "the subject is already assigned to this class";
                return response;
            }
            // The row is built field by field, so the id, ClassName, Status and CreatedAt come
            // from here and not from the request.
            var classSubject = new ResponseModels.ClassSubject
            {
                // A prefix keeps the id from being sent as a Guid parameter.
                Id = "CS" + Guid.NewGuid().ToString("N"),
                ClassID = classID,
                ClassName = classCurr.Name,
                SubjectID = subjectID,
                Name = model.Name,
                TeacherID = model.TeacherID,
                TeacherName = model.TeacherName,
                Status = "Active",
                CreatedAt = DateTime.Now
            };
            // Stored through the same context that ran the two checks above.
            db.ClassSubjects.Add(classSubject);
            response.Message = "the subject is assigned";
            response.Data = classSubject;
            return response;
        }

        /// <summary>
        /// Fields not posted keep their stored values: a blank TeacherID leaves both teacher fields
        /// as they are, and a blank Status keeps the current status.
        /// </summary>
        public JsonResponse _update(ApiContext context, RequestModels.ClassSubject model)
        {
            var response = new JsonResponse();
            var db = SchoolContext.Open(options);
            string id = model.Id;
            var classSubject = db.ClassSubjects.FirstOrDefault(x => x.Id == id);
            if (classSubject == null)
            {
                response.Status = false;
                response.Message = "the class subject can not be found";
                return response;
            }
            // The form posts the class and subject read-only; only the teacher and status change.
            if (!string.IsNullOrWhiteSpace(model.TeacherID))
            {
                // The name follows the id, so a TeacherID posted without a TeacherName clears the
                // stored name.
                classSubject.TeacherID = model.TeacherID;
                classSubject.TeacherName = model.TeacherName;
            }
            if (!string.IsNullOrWhiteSpace(model.Status))
            {
                classSubject.Status = model.Status;
            }
            db.ClassSubjects.Update(classSubject);
            response.Message = "the class subject is updated";
            response.Data = classSubject;
            return response;
        }

        /// <summary>
        /// Looks up one row by Id; a miss sets Status false with a message and leaves Data unset.
        /// </summary>
        public JsonResponse _get(ApiContext context, string id)
        {
            var response = new JsonResponse();
            var classSubject = SchoolContext.Open(options).ClassSubjects.FirstOrDefault(x => x.Id == id);
            if (classSubject == null)
            {
                response.Status = false;
                response.Message = "the class subject can not be found";
                return response;
            }
            response.Data = classSubject;
            return response;
        }

        /// <summary>
        /// Returns page 1 wrapped in a response, by way of _getClassSubject and _getPaging.
        /// </summary>
        public JsonResponse _gets(ApiContext context)
        {
            return new JsonResponse { Data = _getClassSubject(context) };
        }

        /// <summary>
        /// Exact status match with no paging, so every row with that status comes back.
        /// </summary>
        public IEnumerable<ResponseModels.ClassSubject> _gets(ApiContext context, string status)
        {
            return SchoolContext.Open(options).ClassSubjects.Where(x => x.Status == status);
        }

        /// <summary>
        /// The first page of the list, through the same path as any numbered page.
        /// </summary>
        public IEnumerable<ResponseModels.ClassSubject> _getClassSubject(ApiContext context)
        {
            return _getPaging(context, "1");
        }

        /// <summary>
        /// Counts only Active and Disabled, as decimals, for example {Active: 12, Disabled: 2};
        /// rows with another status fall in neither count.
        /// </summary>
        public JsonResponse _getstats(ApiContext context)
        {
            var classSubjects = SchoolContext.Open(options).ClassSubjects;
            var stats = new Dictionary<string, decimal>();
            foreach (var status in new[] { "Active", "Disabled" })
            {
                stats[status] = classSubjects.Count(x => x.Status == status);
            }
            return new JsonResponse { Data = stats };
        }

        public JsonResponse _search(ApiContext context, string value)
        {
            // Null becomes an empty string, so the Contains calls get a non-null argument.
            value = value?.Trim() ?? "";
            // A row matches on the subject name or the TeacherID, not the teacher's name; the
            // results are not paged.
            return new JsonResponse { Data = SchoolContext.Open(options).ClassSubjects.Where(x => x.Name.Contains(value) || x.TeacherID.Contains(value)) };
        }

        public string Total(ApiContext context)
        {
            // Counts rows of every status and returns the number as text.
            return SchoolContext.Open(options).ClassSubjects.Count().ToString();
        }

        /// <summary>
        /// GetPagination may return null, which becomes an empty sequence.
        /// </summary>
        public IEnumerable<int> Pagination(ApiContext context)
        {
            // At most 20 page links; the screen's Next link goes on from the last.
            return SchoolContext.Open(options).ClassSubjects.GetPagination(PerPage)?.Take(20) ?? Enumerable.Empty<int>();
        }

        public JsonResponse _paging(ApiContext context, string pageNumber)
        {
            return new JsonResponse { Data = _getPaging(context, pageNumber) };
        }

        public IEnumerable<ResponseModels.ClassSubject> _getPaging(ApiContext context, string pageNumber)
        {
            // Text that is not a page number gives the first page.
            if (!int.TryParse(pageNumber, out int page) || page < 1) page = 1;
            // Example: "abc", "0" and "-2" all read page 1.
            return SchoolContext.Open(options).ClassSubjects.GetPerPage(PerPage, page);
        }

        #endregion

        #region Routes

        /// <summary>
        /// Only Principal and Owner may assign; the response passed in is not used, because _add
        /// builds its own.
        /// </summary>
        [Route("/classsubject/add", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true, AccessRole = "Principal,Owner")]
        public JsonResponse Add(RequestModels.ClassSubject model, JsonResponse response, TELLETIXContext context)
        {
            return _add(context.ApiContext, model);
        }

        /// <summary>
        /// The same roles as add; the reply is the fresh response built by _update.
        /// </summary>
        [Route("/classsubject/update", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true, AccessRole = "Principal,Owner")]
        public JsonResponse Update(RequestModels.ClassSubject model, JsonResponse response, TELLETIXContext context)
        {
            return _update(context.ApiContext, model);
        }

        [Route("/classsubject/get", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Get(RequestModels.ClassSubject model, JsonResponse response, TELLETIXContext context)
        {
            // Only the posted Id is used from the model.
            return _get(context.ApiContext, model.Id);
        }

        [Route("/classsubject/getbystatus", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetByStatus(RequestModels.ClassSubject model, JsonResponse response, TELLETIXContext context)
        {
            // Unlike most routes here, this fills the response object it was given.
            response.Data = _gets(context.ApiContext, model.Status);
            return response;
        }

        [Route("/classsubject/search", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Search(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data may be null, and _search then treats it as an empty term.
            return _search(context.ApiContext, model.Data?.ToString());
        }

        [Route("/classsubject/getstats", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetStats(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            return _getstats(context.ApiContext);
        }

        [Route("/classsubject/paging", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Paging(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the chosen page number as text; _getPaging turns anything unreadable into
            // page 1.
            return _paging(context.ApiContext, model.Data?.ToString());
        }

        [Route("/classsubject/prev", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Prev(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the first page link shown; the page before it.
            int.TryParse(model.Data?.ToString(), out int page);
            // From link 5 this loads page 4; unreadable Data leaves page at 0, this asks for -1,
            // and _getPaging falls back to page 1.
            return _paging(context.ApiContext, (page - 1).ToString());
        }

        [Route("/classsubject/next", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse Next(ButtonRequest model, JsonResponse response, TELLETIXContext context)
        {
            // Data is the last page link shown; the page after it.
            int.TryParse(model.Data?.ToString(), out int page);
            // From link 20 this loads page 21; unreadable Data leaves page at 0 and loads page 1.
            return _paging(context.ApiContext, (page + 1).ToString());
        }

        /// <summary>
        /// Lists the subjects of the chosen class as options, with SubjectID as the value and Name
        /// as the text.
        /// </summary>
        [Route("/classsubject/getsubject", Method = RouteMethod.POST, EnableAntiforgery = true, EnableAuthorization = true)]
        public JsonResponse GetSubject(RequestModels.ClassSubject model, JsonResponse response, TELLETIXContext context)
        {
            string classID = model.ClassID;
            // Reads SubjectCurrs rather than ClassSubjects, so subjects already assigned to the
            // class are still offered, and _add then rejects them as duplicates.
            response.Data = SchoolContext.Open(options).SubjectCurrs.Where(x => x.ClassID == classID)
                .Select(x => new SelectOption { Name = x.Name, Value = x.SubjectID });
            return response;
        }

        #endregion
    }
}
