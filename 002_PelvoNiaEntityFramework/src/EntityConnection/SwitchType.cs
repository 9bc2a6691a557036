/*
 * Operations accepted by EntityConnection.Switch: Insert filters columns, and the other three keep
 * all mapped ones.
 */
namespace PelvoNia.EntityFramework.EntityConnection
{
    public enum SwitchType
    {
      Insert, Create, Update, Delete
    }
}
