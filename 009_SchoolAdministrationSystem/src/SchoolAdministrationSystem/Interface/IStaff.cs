/*
 * Declares the operations a staff service offers to API handlers, each taking the ApiContext of
 * the current request. Updates, deletes, lookups, search and stats return JsonResponse. Status
 * filtering, full listing and paging also have forms that return staff entities directly.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface IStaff
{
    public JsonResponse _update(ApiContext context, RequestModels.Staff model);
    public JsonResponse _delete(ApiContext context, string id);
    public JsonResponse _get(ApiContext context, string id);
    public JsonResponse _gets(ApiContext context);
    /// <summary>
    /// Overloads _gets by parameter count and returns entities instead of JSON.
    /// </summary>
    public IEnumerable<Staff> _gets(ApiContext context, string status);
    public IEnumerable<Staff> _getStaff(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    public IEnumerable<int> Pagination(ApiContext context);
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<Staff> _getPaging(ApiContext context, string pageNumber);
}
