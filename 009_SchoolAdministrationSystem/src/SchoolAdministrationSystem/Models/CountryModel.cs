namespace SchoolAdministrationSystem.Models
{
    /// <summary>
    /// A country of wwwroot/data/countries.json with the names of its states.
    /// </summary>
    public class CountryModel
    {
        public string Name { get; set; }
        public string[] States { get; set; }
    }
}
