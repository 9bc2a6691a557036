namespace SchoolAdministrationSystem.Models
{
    /// <summary>
    /// The report card screen's model. The screen reads none of its members yet: the report card
    /// itself comes from the /performance routes.
    /// </summary>
    public class JsonReportCard { }
}
