/*
 * Defines the contract for Event services. Its members cover create, update, delete by id, lookup,
 * listing, status filtering, stats, search and paging. Inputs use the RequestModels Event, and
 * typed outputs use ResponseModels.Event.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IEvent
    {
        JsonResponse _add(ApiContext context, Event model);
        JsonResponse _update(ApiContext context, Event model);
        /// <summary>
        /// Takes the id as a string, matching _get, so any format check falls to the implementer.
        /// </summary>
        JsonResponse _delete(ApiContext context, string id);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// Filters by a status string and returns typed events rather than a JsonResponse.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.Event> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.Event> _getEvent(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Event> _getPaging(ApiContext context, string pageNumber);
    }
}
