/*
 * Declares the SubjectCurr service for API handlers, covering add, update, lookup, search, stats
 * and paging with the request's ApiContext, but no delete.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface ISubjectCurr
{
    public JsonResponse _add(ApiContext context, RequestModels.SubjectCurr model);
    public JsonResponse _update(ApiContext context, RequestModels.SubjectCurr model);
    public JsonResponse _get(ApiContext context, string id);
    public JsonResponse _gets(ApiContext context);
    /// <summary>
    /// A caller going through ISubjectCurr that omits isDistinct passes true, because C# takes the
    /// default from the interface declaration rather than from the implementing class.
    /// </summary>
    public IEnumerable<SubjectCurr> _gets(ApiContext context, string status, bool isDistinct = true);
    public IEnumerable<SubjectCurr> _getSubjectCurr(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    public IEnumerable<int> Pagination(ApiContext context);
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<SubjectCurr> _getPaging(ApiContext context, string pageNumber);
}
