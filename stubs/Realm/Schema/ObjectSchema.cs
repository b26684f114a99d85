// Stand-in for Realm .NET's Realms.Schema.ObjectSchema: the schema of a managed object's class.
namespace Realms.Schema
{
    public class ObjectSchema
    {
        internal ObjectSchema()
        {
        }
    }
}
