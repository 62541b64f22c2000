/*
 * Five settable strings: source and target field names plus relation table, field and return-field
 * names. There is no logic.
 */
namespace Library
{
    public class ImportFields
    {
        public string SourceField { get; set; }

        public string TargetField { get; set; }

        public string RelationTableName { get; set; }

        public string RelationFieldName { get; set; }

        public string RelationReturnFieldName { get; set; }

    }
}
