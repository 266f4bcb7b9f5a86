namespace IxviVex
{
    /// <summary>
    /// Record type names used by scripts, and the accessor name prefixes ("&lt;AccessorType&gt;: ").
    /// </summary>
    public static class ScriptFunctions
    {
        public const string RTNAMES_COMPANY = "Company";
        public const string RTNAMES_CONTACTS = "Contact";
        public const string RTNAMES_GROUP = "Group";
        public const string RTNAMES_OPPORTUNITY = "Opportunity";

        public const string TEAM_PREFIX = "Team: ";
        public const string USER_PREFIX = "User: ";
    }

    public enum TimeUnits
    {
        SECONDS,
        MINUTES,
        HOURS,
        DAYS,
        WEEKS,
        MONTHS,
        YEARS
    }
}
