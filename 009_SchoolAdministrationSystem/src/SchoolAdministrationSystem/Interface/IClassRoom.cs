/*
 * Defines the contract for services over ClassRoom records: add, lookup by id, listing, stats,
 * search and paging. Each member receives an ApiContext first, and typed reads return
 * ResponseModels.ClassRoom rather than the request model.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IClassRoom
    {
        JsonResponse _add(ApiContext context, ClassRoom model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.ClassRoom> _getClassRoom(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        /// <summary>
        /// Total returns a string, so callers needing a number must parse it.
        /// </summary>
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.ClassRoom> _getPaging(ApiContext context, string pageNumber);
    }
}
