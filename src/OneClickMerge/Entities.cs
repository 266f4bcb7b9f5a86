namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// Record type codes as MergingRecords.primaryRecordType gives them, and the opportunity name
    /// field's display name.
    /// </summary>
    public static class Entities
    {
        public const string ENTITY_CONTACT = "af";
        public const string ENTITY_COMPANY = "ag";
        public const string ENTITY_GROUP = "ah";
        public const string ENTITY_OPPORTUNITY = "ai";

        public const string FIELD_OPPORTUNITY_NAME = "Opportunity Name";
    }
}
