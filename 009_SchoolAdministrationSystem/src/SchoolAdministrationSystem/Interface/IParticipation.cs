/*
 * Sets out the contract for Participation services: add, lookup by id, listing, stats, search and
 * paging. Every member receives an ApiContext first, and typed reads return
 * ResponseModels.Participation.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IParticipation
    {
        JsonResponse _add(ApiContext context, Participation model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.Participation> _getParticipation(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// pageNumber is passed as a string; the implementer converts and bounds it.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Participation> _getPaging(ApiContext context, string pageNumber);
    }
}
