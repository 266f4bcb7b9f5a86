using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Associations;
using Act.Framework.Contacts;
using System.Windows;

namespace IxviVex
{
    /// <summary>
    /// Lookups over a contact's associations, matching the role text stored in the association's
    /// Field_3.
    /// </summary>
    public class Relationships
    {
        private readonly ActLibrary ac;

        public Relationships(ActLibrary actLibrary)
        {
            ac = actLibrary;
        }

        public bool relationshipExists(Contact _Contact, string _Role)
        {
            AssociationManager _A = ac.actfwk.Associations.GetAssociationManager(_Contact, _Contact);/* Fetches the Association Manager for the input entity. The input entity is used to ascertain both sides of the association collection. */
            // Only associations where the input contact takes part are returned, and each loop
            // below reads the role from Field_3.
            Association[] collection = _A.GetAssociations(_Contact);/* Fetches the Associations belonging to the input Entity */
            foreach (Association c in collection)
            {
                string role = c.Fields[StandardField.Field_3] as string;
                // Exact, case-sensitive match; a null role matches an association whose Field_3 is
                // null or not a string.
                if (role == _Role)
                {
                    return true;
                }
            }
            return false;

        }



        public Association[] getRelatedContacts(Act.Framework.Contacts.Contact _Contact)
        {
            AssociationManager manager = ac.actfwk.Associations.GetAssociationManager(_Contact, _Contact);

            return manager.GetAssociations(_Contact);

        }

        /// <summary>
        /// Returns the first association whose role contains the text, so "Manager" also matches
        /// "Assistant Manager". The result is null when nothing matches or EntityTwo is not a
        /// Contact.
        /// </summary>
        public Contact getRelatedContact(Contact _Contact, string _Role2)
        {
            AssociationManager _A = ac.actfwk.Associations.GetAssociationManager(_Contact, _Contact);/* Fetches the Association Manager for the input entity. The input entity is used to ascertain both sides of the association collection. */
            Association[] _As = _A.GetAssociations(_Contact);/* Fetches the Associations for an input entity. */
            Contact _ret = null;
            {
                foreach (Association a in _As)
                {
                    // Any error while reading one association is swallowed so the remaining
                    // associations are still checked.
                    try
                    {
                        if (a.Fields[StandardField.Field_3] != null)
                        {
                            if (a.Fields[StandardField.Field_3].ToString().Contains(_Role2))
                            {
                                // EntityTwo is taken as the related party, assuming the input
                                // contact sits on side one.
                                _ret = a.EntityTwo as Contact;
                                break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return _ret;
        }

        public List<Contact> getRelatedContacts(Contact _Contact, string _Role2)
        {
            List<Contact> _ret = new List<Contact>();
            {
                AssociationManager _A = ac.actfwk.Associations.GetAssociationManager(_Contact, _Contact);/* Fetches the Association Manager for the input entity. The input entity is used to ascertain both sides of the association collection. */
                Association[] _As = _A.GetAssociations(_Contact);/* Fetches the Associations for an input entity. */
                foreach (Association a in _As)
                {
                    if (a.Fields[StandardField.Field_3] != null)
                    {
                        // Accepts an exact role or one in parentheses. For example, role "Spouse"
                        // matches "Spouse", "Partner (Spouse" and "Spouse)", but not "Ex-Spouse".
                        if (a.Fields[StandardField.Field_3].ToString() == _Role2 || ( a.Fields[StandardField.Field_3].ToString().Contains( "("+_Role2 ) ))
                        {
                            // A null is added when EntityTwo is not a Contact, so the list may
                            // hold nulls.
                            _ret.Add(a.EntityTwo as Contact);
                        }
                        else if (a.Fields[StandardField.Field_3].ToString().Contains(_Role2 + ")"))
                        {
                            _ret.Add(a.EntityTwo as Contact);
                        }
                    }
                }
            }
            return _ret;
        }

        public List<Association> getRelationships(Contact _Contact, string _Role2)
        {
            List<Association> _ret = new List<Association>();
            {
                AssociationManager _A = ac.actfwk.Associations.GetAssociationManager(_Contact, _Contact);/* Fetches the Association Manager for the input entity. The input entity is used to ascertain both sides of the association collection. */
                Association[] _As = _A.GetAssociations(_Contact);/* Fetches the Associations for an input entity. */
                foreach (Association a in _As)
                {
                    if (a.Fields[StandardField.Field_3] != null)
                    {
                        // Uses the same role matching as getRelatedContacts, but keeps the whole
                        // association.
                        if (a.Fields[StandardField.Field_3].ToString() == _Role2 || (a.Fields[StandardField.Field_3].ToString().Contains("(" + _Role2)))
                        {
                            _ret.Add(a);
                        }
                        else if (a.Fields[StandardField.Field_3].ToString().Contains(_Role2 + ")"))
                        {
                            _ret.Add(a);
                        }
                    }
                }
            }
            return _ret;

        }
    }
}
