using Act.Framework.MutableEntities;
using System;
using System.Diagnostics;

namespace IxviVex.OneClickMerge
{

    /// <summary>
    /// Links a contact field to a related contact. Two instances count as equal when their labels
    /// match, whatever their relationship or descriptor.
    /// </summary>
    public class RelatedContactField
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string label;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string relationship;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MutableEntityFieldDescriptor fieldDescriptor;

        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                this.label = value;
            }
        }

        public string Relationship
        {
            get
            {
                return this.relationship;
            }

            set
            {
                this.relationship = value;
            }
        }

        public MutableEntityFieldDescriptor FieldDescriptor
        {
            get
            {
                return this.fieldDescriptor;
            }

            set
            {
                this.fieldDescriptor = value;
            }
        }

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
