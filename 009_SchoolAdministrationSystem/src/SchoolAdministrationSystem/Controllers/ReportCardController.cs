/*
 * Renders the report card page in the shared layout with an empty JsonReportCard; no data is
 * loaded here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SchoolAdministrationSystem.Models;

namespace SchoolAdministrationSystem.Controllers
{
    [Authorize]
    public class ReportCardController : Controller
    {
        public IActionResult Index()
        {
            ViewData["Layout"] = "_Layout";
            return View(new JsonReportCard());
        }
    }
}
