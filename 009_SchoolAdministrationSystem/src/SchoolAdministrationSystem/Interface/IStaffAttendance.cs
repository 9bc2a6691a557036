/*
 * Declares the attendance service used by API handlers, with every call receiving the request's
 * ApiContext. Records are added, fetched, searched, counted and paged. The listing and paging
 * operations come both as a JsonResponse and as StaffAttendance entities.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface IStaffAttendance
{
    /// <summary>
    /// The interface offers adding attendance records but no update or delete.
    /// </summary>
    public JsonResponse _add(ApiContext context, SchoolAdministrationSystem.RequestModels.StaffAttendance model);
    public JsonResponse _get(ApiContext context, string id);
    public JsonResponse _gets(ApiContext context);
    public IEnumerable<StaffAttendance> _gets(ApiContext context, string status);
    public IEnumerable<StaffAttendance> _getStaffAttendance(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    public IEnumerable<int> Pagination(ApiContext context);
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<StaffAttendance> _getPaging(ApiContext context, string pageNumber);
}
