/*
 * Serves the class-subject page: Index builds one ApiContext for this request, asks IClassSubject
 * for the total, paging data and rows, and adds the teacher and class lists from one opened
 * SchoolContext.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.V3;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.Data;
using SchoolAdministrationSystem.Interface;

namespace SchoolAdministrationSystem.Controllers
{
    [Authorize]
    public class ClassSubjectController : Controller
    {
        private readonly IClassSubject classSubject;
        private readonly DatabaseOptions options;

        public ClassSubjectController(IClassSubject classSubject, DatabaseOptions options)
        {
            this.classSubject = classSubject;
            this.options = options;
        }

        public IActionResult Index()
        {
            // The same context, named "classsubject", is handed to all three IClassSubject calls,
            // so they see the same request.
            var context = ApiContext.GetApiContext(HttpContext, "classsubject");
            // Opened once per request; SchoolContext's engine holds one connection, so the teacher
            // and class reads share it.
            var db = SchoolContext.Open(options);
            ViewData["Layout"] = "_Layout";
            ViewData["Total"] = classSubject.Total(context);
            ViewData["Paging"] = classSubject.Pagination(context);
            ViewData["Teacher"] = db.Teachers.ToIEnumerable();
            ViewData["ClassCurr"] = db.ClassCurrs.ToIEnumerable();
            return View(classSubject._getClassSubject(context));
        }
    }
}
