/*
 * Declares the contract for Parent services, covering add, update, delete by id, lookup, listing,
 * stats, search and paging. Writes take the RequestModels Parent, and typed reads yield
 * ResponseModels.Parent.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IParent
    {
        JsonResponse _add(ApiContext context, Parent model);
        JsonResponse _update(ApiContext context, Parent model);
        JsonResponse _delete(ApiContext context, string id);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.Parent> _getParent(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        /// <summary>
        /// Total gives back a string, so callers must parse it before computing with it.
        /// </summary>
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Parent> _getPaging(ApiContext context, string pageNumber);
    }
}
