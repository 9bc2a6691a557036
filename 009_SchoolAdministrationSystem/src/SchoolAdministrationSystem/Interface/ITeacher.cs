/*
 * Declares the teacher service for API handlers with the same operations as the staff contract:
 * update, delete, lookup, search, stats and paging, each given the request's ApiContext, with no
 * add call.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface ITeacher
{
    public JsonResponse _update(ApiContext context, RequestModels.Teacher model);
    public JsonResponse _delete(ApiContext context, string id);
    public JsonResponse _get(ApiContext context, string id);
    public JsonResponse _gets(ApiContext context);
    /// <summary>
    /// The status overload returns Teacher entities instead of a JsonResponse, so callers can
    /// filter or combine them before replying.
    /// </summary>
    public IEnumerable<Teacher> _gets(ApiContext context, string status);
    public IEnumerable<Teacher> _getTeacher(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    public IEnumerable<int> Pagination(ApiContext context);
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<Teacher> _getPaging(ApiContext context, string pageNumber);
}
