namespace PelvoNia.Web.TELLETIX.Http;

/// <summary>
/// The envelope every route answers with. Status starts true, so a service that runs to its end
/// answers success unless it sets Status false.
/// </summary>
public class JsonResponse
{
    public bool Status { get; set; } = true;
    public string Message { get; set; }
    public object Data { get; set; }
    public string RedirectUrl { get; set; }
}

/// <summary>
/// The envelope of JsonResponseInvoker.Invoke(Func&lt;object&gt;).
/// </summary>
public class APIResponse
{
    public object Data { get; set; }
    public bool Status { get; set; }
    public string Message { get; set; }
}
