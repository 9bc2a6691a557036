namespace PelvoNia.Reflection
{
    /// <summary>
    /// A property for ClassBuilder: its name, type and value.
    /// </summary>
    public class Property
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
    }
}
