namespace PelvoNia.EntityFramework.Models
{
    /// <summary>
    /// Image encoding of a column. No member is read yet, so only the default value exists.
    /// </summary>
    public enum ImageEncode
    {
    }
}
