using Act.Framework.MutableEntities;

namespace IxviVex.OneClickMerge
{
    /// <summary>
    /// One entry of the To or CC email field lists: the field's display name, its tick and the field.
    /// </summary>
    public class CheckedListItem
    {
        public string text { get; set; }

        public bool Selected { get; set; }

        public MutableEntityFieldDescriptor value { get; set; }
    }
}
