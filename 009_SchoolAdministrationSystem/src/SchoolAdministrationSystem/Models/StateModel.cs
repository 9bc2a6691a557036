/*
 * Holds one state name; AdmissionService.GetState builds one for each state of a country.
 */
namespace SchoolAdministrationSystem.Models
{
    public class StateModel
    {
        public string Name { get; set; }
    }
}
