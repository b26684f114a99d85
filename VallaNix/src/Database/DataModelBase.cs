/*
 * Base for database models, holding only an optional integer Id.
 */
namespace VallaNix.Database
{
    public class DataModelBase
    {
        public int? Id { get; set; }

        public DataModelBase()
        {
        } 
    }
}
