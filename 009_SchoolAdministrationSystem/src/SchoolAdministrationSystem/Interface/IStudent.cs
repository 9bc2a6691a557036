/*
 * Declares the student service called by API handlers, covering create, update, delete, lookup,
 * search, stats and paging, each given the current ApiContext. Input uses RequestModels.Student,
 * while results typed as Student come through the ResponseModels import.
 */
using System.Collections.Generic;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.ResponseModels;

namespace SchoolAdministrationSystem.Interface;

public interface IStudent
{
    public JsonResponse _add(ApiContext context, RequestModels.Student model);
    public JsonResponse _update(ApiContext context, RequestModels.Student model);
    public JsonResponse _delete(ApiContext context, string id);
    public JsonResponse _get(ApiContext context, string id);
    public JsonResponse _gets(ApiContext context);
    public IEnumerable<Student> _gets(ApiContext context, string status);
    public IEnumerable<Student> _getStudent(ApiContext context);
    public JsonResponse _getstats(ApiContext context);
    public JsonResponse _search(ApiContext context, string value);
    public string Total(ApiContext context);
    /// <summary>
    /// Pagination yields ints, whereas Total returns a string.
    /// </summary>
    public IEnumerable<int> Pagination(ApiContext context);
    public JsonResponse _paging(ApiContext context, string pageNumber);
    public IEnumerable<Student> _getPaging(ApiContext context, string pageNumber);
}
