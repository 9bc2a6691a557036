/*
 * Defines the contract for LessonPlan services. Request models come in through _add and _update,
 * and results leave either wrapped in JsonResponse or as typed ResponseModels.LessonPlan
 * sequences, including a status-filtered list and a single page.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface ILessonPlan
    {
        JsonResponse _add(ApiContext context, LessonPlan model);
        JsonResponse _update(ApiContext context, LessonPlan model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// This overload adds a status filter and returns typed items. It is permitted because its
        /// parameters differ from the parameterless-id _gets above it.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.LessonPlan> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.LessonPlan> _getLessonPlan(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.LessonPlan> _getPaging(ApiContext context, string pageNumber);
    }
}
