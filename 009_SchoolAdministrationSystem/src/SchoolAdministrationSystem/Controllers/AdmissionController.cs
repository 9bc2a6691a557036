/*
 * Serves the admission page. Index fills ViewData with the admission total, paging data, the class
 * list, and the countries with their states, then renders the first page of admissions in the
 * shared layout.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using PelvoNia.EntityFramework;
using PelvoNia.EntityFramework.V3;
using SchoolAdministrationSystem.Data;
using SchoolAdministrationSystem.Models;
using SchoolAdministrationSystem.Services;

namespace SchoolAdministrationSystem.Controllers
{
    [Authorize]
    public class AdmissionController : Controller
    {
        private readonly AdmissionService admission;
        private readonly DatabaseOptions options;

        public AdmissionController(AdmissionService admission, DatabaseOptions options)
        {
            this.admission = admission;
            this.options = options;
        }

        public IActionResult Index()
        {
            // The country list is read once and used for both the Country and the State entries.
            var countries = AdmissionService.Countries();
            ViewData["Layout"] = "_Layout";
            ViewData["Total"] = admission.Total();
            ViewData["Paging"] = admission.Pagination();
            // Open creates the school tables the first time a connection string is used in this
            // process.
            ViewData["ClassCurr"] = SchoolContext.Open(options).ClassCurrs.ToIEnumerable();
            ViewData["Country"] = countries;
            // States from every country are flattened into one list holding names only, so a name
            // found in two countries appears twice.
            ViewData["State"] = countries.SelectMany(x => x.States).Select(x => new StateModel { Name = x });
            // The page is passed as the string "1".
            return View(admission.Page("1"));
        }
    }
}
