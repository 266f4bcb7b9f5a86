using Act.Framework.MutableEntities;
using System;

namespace IxviVex.OneClickMerge
{

    /// <summary>
    /// Links a contact field to a related contact. Two instances count as equal when their labels
    /// match, whatever their relationship or descriptor.
    /// </summary>
    public class RelatedContactField
    {
        public string Label { get; set; }

        public string Relationship { get; set; }

        public MutableEntityFieldDescriptor FieldDescriptor { get; set; }

        public override string ToString()
        {
            // Returns null when no label has been set.
            return Label;
        }

        public override bool Equals(object obj)
        {
            // Subclasses of RelatedContactField pass this check too, so they can be compared by
            // label.
            if (obj != null && obj is RelatedContactField)
            {
                // Comparison is case-sensitive and ordinal. If only one of the two Labels is null,
                // the result is false.
                return string.Equals(Label, ((RelatedContactField)obj).Label);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Equal labels give equal hash codes, as Equals compares by label.
            return Label == null ? 0 : Label.GetHashCode();
        }
    }

}
