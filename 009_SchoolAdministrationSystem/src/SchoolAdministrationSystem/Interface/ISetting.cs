/*
 * Defines the contract for Setting services: add, update, delete by id, lookup, listing, stats,
 * search and paging. Writes use the RequestModels Setting, typed reads return
 * ResponseModels.Setting, and every call takes an ApiContext.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface ISetting
    {
        JsonResponse _add(ApiContext context, Setting model);
        JsonResponse _update(ApiContext context, Setting model);
        JsonResponse _delete(ApiContext context, string id);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.Setting> _getSetting(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// The page number arrives as a string, so parsing and bounds checks belong to the
        /// implementer.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Setting> _getPaging(ApiContext context, string pageNumber);
    }
}
