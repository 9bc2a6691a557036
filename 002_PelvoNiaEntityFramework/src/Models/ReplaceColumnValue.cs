/*
 * Holds two string values that start as empty strings rather than null; Paging passes a list of
 * these to EntityHelper.GetColumnsAsString for inner-join column lists.
 */
namespace PelvoNia.EntityFramework.Models
{
    public class ReplaceColumnValue
    {
        private string _property1 = "";

        public string Property1
        {
            get { return _property1;}
            set { _property1= value;}
        }
        private string _property2 = "";

        public string Property2
        {
            get { return _property2;}
            set { _property2 = value;}
        }
    }
}
