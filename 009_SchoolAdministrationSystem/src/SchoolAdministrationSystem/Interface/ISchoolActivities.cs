/*
 * Declares the contract for SchoolActivities services. Changes go through _update only, and reads
 * cover lookup by id, listing, stats and paging. Typed reads return
 * ResponseModels.SchoolActivities.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface ISchoolActivities
    {
        JsonResponse _update(ApiContext context, SchoolActivities model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.SchoolActivities> _getSchoolActivities(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        /// <summary>
        /// Total returns a string, so callers needing a count-like number must parse it.
        /// </summary>
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.SchoolActivities> _getPaging(ApiContext context, string pageNumber);
    }
}
