/*
 * Declares the contract for ExamResult services: add, update, lookup by id, listing, stats, search
 * and paging. Every member takes an ApiContext first. Typed reads return ResponseModels.ExamResult
 * instead of the request model.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IExamResult
    {
        JsonResponse _add(ApiContext context, ExamResult model);
        JsonResponse _update(ApiContext context, ExamResult model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.ExamResult> _getExamResult(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        /// <summary>
        /// Total returns a string rather than a number, so callers that need arithmetic must
        /// convert it.
        /// </summary>
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.ExamResult> _getPaging(ApiContext context, string pageNumber);
    }
}
