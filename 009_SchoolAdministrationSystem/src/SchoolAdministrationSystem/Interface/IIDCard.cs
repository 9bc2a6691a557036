/*
 * Sets out the operations for IDCard services. These include add, update, delete by id, lookup,
 * listing, stats, search and paging. Writes use the RequestModels IDCard, typed reads return
 * ResponseModels.IDCard, and every call carries an ApiContext.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IIDCard
    {
        JsonResponse _add(ApiContext context, IDCard model);
        JsonResponse _update(ApiContext context, IDCard model);
        /// <summary>
        /// Identifies the record by a string id, the same form _get uses.
        /// </summary>
        JsonResponse _delete(ApiContext context, string id);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.IDCard> _getIDCard(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.IDCard> _getPaging(ApiContext context, string pageNumber);
    }
}
