/*
 * Declares the submission service for API handlers: add, update, delete, lookup, search, stats and
 * paging, each given the request's ApiContext.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface ISubmission
{
    public JsonResponse _add(ApiContext context, RequestModels.Submission model);
    public JsonResponse _update(ApiContext context, RequestModels.Submission model);
    public JsonResponse _delete(ApiContext context, string id);
    public JsonResponse _get(ApiContext context, string id);
    /// <summary>
    /// Unlike the other services here, there is no status-filtered _gets overload; _getSubmission
    /// is the listing that returns entities.
    /// </summary>
    public JsonResponse _gets(ApiContext context);
    public IEnumerable<Submission> _getSubmission(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    public IEnumerable<int> Pagination(ApiContext context);
    /// <summary>
    /// pageNumber is a string, so parsing and out-of-range pages are left to implementations.
    /// </summary>
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<Submission> _getPaging(ApiContext context, string pageNumber);
}
