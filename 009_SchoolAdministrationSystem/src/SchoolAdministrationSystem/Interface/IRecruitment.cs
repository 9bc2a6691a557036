/*
 * Defines the operations for Recruitment services. These include create, update, delete by id,
 * lookup, a full listing, a status-filtered listing, stats, search and paging. Inputs are
 * RequestModels Recruitment instances, and typed outputs are ResponseModels.Recruitment sequences.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IRecruitment
    {
        JsonResponse _add(ApiContext context, Recruitment model);
        JsonResponse _update(ApiContext context, Recruitment model);
        JsonResponse _delete(ApiContext context, string id);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// Filters by a status string and returns typed records. It shares the _gets name only
        /// because its parameters differ.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.Recruitment> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.Recruitment> _getRecruitment(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Recruitment> _getPaging(ApiContext context, string pageNumber);
    }
}
