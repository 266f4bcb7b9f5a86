#pragma warning disable 1591

namespace IxviVex
{
	using System;
	using System.Net.Http;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	using Act.Shared;
	using Act.Shared.Collections;
	using Act.Framework;
	using Act.Framework.Activities;
	using Act.Framework.Comments;
	using Act.Framework.Companies;
	using Act.Framework.Contacts;
	using Act.Framework.Editors;
	using Act.Framework.Memberships;
	using Act.Framework.RecordLinks;
	using Act.Framework.Serialization;
	using Act.Framework.Settings;
	using Act.Framework.Users;
	using Act.Framework.Database;
	using Act.Framework.MutableEntities;
	using Act.Framework.Addresses;
	using Act.Framework.Lookups;
	using Act.Framework.Attachments;
	
	
	/// <summary>
	/// Interface to the collection of  Contact items.
	/// </summary>
	public class Contacts : MutableEntities
	{
    	public static string MenuURN = "urn:contactmanager:contact:menu";

    	public Contacts(ActLibrary actLibrary) : base(actLibrary, RecordType.Contacts)
		{
		}

		public ContactFieldDescriptor GetContactFieldDescriptor(string fieldName)
		{
			return (Act.Framework.Contacts.ContactFieldDescriptor)getFieldDescriptor(fieldName);
		}

		public ContactFieldDescriptor fdContactName { get { return GetContactFieldDescriptor("First Name Last Name"); } }
		public ContactFieldDescriptor fdCompanyName { get { return GetContactFieldDescriptor("Company Name"); } }
		public ContactFieldDescriptor fdEmail { get { return GetContactFieldDescriptor("Email"); } }



		public ContactFieldDescriptor GetSecondaryContactFieldDescriptor(string fieldName)
		{
			// The display name is compared ignoring case; when no secondary field matches, an
			// exception is thrown rather than null returned.
			foreach (ContactFieldDescriptor fd in actfwk.Contacts.GetSecondaryContactFieldDescriptors())
			{
				if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
				{
					return fd;
				}
			}

			throw new Exception(string.Format("Unable to find secondary field '{0}'.", fieldName));
		}


		public string Get_GivenNames(Contact c)
		{
			string GivenNames;

			if (string.IsNullOrWhiteSpace(c.FullName))
			{
				GivenNames = "";
			}
			else
			{
				// Get the last name out of the full name.
				bool bLastNameMissing = string.IsNullOrWhiteSpace(c.LastName);
				// A full name equal to the last name has no given names, so the result is empty
				// rather than the last name.
				bool bLastNameMatch = (c.FullName == c.LastName);

				// Like a deeply embedded comma, check to see if the last name matches, if so, 
				// we need to clear the given names.
				if (bLastNameMatch == true)
				{
					GivenNames = "";
				}
				// If there is a last name, then it is expected to be at the end, cut it off.
				else if (bLastNameMissing == false)
				{
					// Assumes the last name sits at the end of the full name and only cuts by its
					// length, without checking the text. For "Mary Ann Smith" with last name
					// "Smith" this gives "Mary Ann".
					GivenNames = c.FullName.Substring(0, c.FullName.Length - c.LastName.Length);
					GivenNames = GivenNames.Trim();
				}
				else
				{
					GivenNames = c.FullName;
				}
			}

			return GivenNames;
		}

		public string GetMiddleName(Contact c)
		{
			string MiddleNames = c.FullName;
			bool hasFullName = !string.IsNullOrEmpty(MiddleNames);
			bool hasFirstName = !string.IsNullOrEmpty(c.FirstName);
			string strMiddleNames;

			if (hasFullName == false)
			{
				return string.Empty;
			}

			//
			// Remove the first name.
			//
			
			if (hasFirstName == true)
			{
				// Cuts by the first name's length from the front, assuming the full name starts
				// with it. For "John Paul Smith" this leaves " Paul Smith". A first name longer
				// than the full name throws.
				MiddleNames = MiddleNames.Substring(c.FirstName.Length);
			}

			//
			// Remove the last name if it is included.
			//

			bool hasLastName = !string.IsNullOrEmpty(c.LastName);

			if (hasLastName == true)
			{	// IndexOf cannot be used because the last name
				// can match the first name.
				MiddleNames = MiddleNames.Substring(0,
											MiddleNames.Length - c.LastName.Length);
			}

			bool hasMiddleName = !string.IsNullOrEmpty(MiddleNames);

			if (hasMiddleName == true)
			{
				strMiddleNames = MiddleNames.Trim();
			}
			else
			{
				strMiddleNames = string.Empty;
			}

			return (strMiddleNames);
		}


		/// <summary>
		/// Generates the next ID to be used within the contact list (based on value) 
		/// padded with the padding character
		/// </summary>
		/// <param name="_FieldName">TextField to be used when lookup</param>
		/// <param name="_Default">Value used when no numeric value is found</param>
		/// <param name="_PaddingCount">Total length after padding</param>
		/// <param name="_PaddingCharacter">Character used for padding</param>
		/// <returns>string</returns>
		public string nextID(string _FieldName, int _Default, int _PaddingCount, char _PaddingCharacter)
		{
			ContactList contacts;
			int maxNumber = _Default;
			bool found = false;

			// Get all values, sorted by the last one
			contacts = actfwk.Contacts.GetContacts(new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Descending) });

			if (contacts != null && contacts.Count > 0)
			{
				foreach (Contact cont in contacts)
				{
					try
					{
						// Get String Field we are pulling the value
						string fieldValue = base.getField_String(cont, _FieldName, null, "");

						int parsedNumber;
						// Every value is compared, because the sort is on the field's stored text,
						// so "9" comes before "10"; non-numeric values are skipped.
						if (int.TryParse(fieldValue, out parsedNumber) && (!found || parsedNumber > maxNumber))
						{
							maxNumber = parsedNumber;
							found = true;
						}
					}
					catch
					{
						//If couldn't parsed, it's not our code, ignore
					}
				}
			}

			// Once got last validated used value, pick next one
			++maxNumber;

			// Return passed number with padding
			return maxNumber.ToString().PadLeft(_PaddingCount, _PaddingCharacter);
		}



		public Contact GetContact(Activity _Activity)
		{
			Contact retContact = null;

			// The activity's contacts are sorted by name, so the first by name is returned, or
			// null when there are none.
			ContactList contactList = actfwk.Activities.ActivityContactsAsContactList(_Activity, SortBy_ContactName);
			if (contactList != null)
			{
				if (contactList.Count > 0)
				{
					retContact = contactList[0];
				}
			}
			return retContact;
		}


	    /// <summary>
	    /// Returns a filterd contacts list
	    /// </summary>
	    /// <param name="searchField"></param>
	    /// <param name="searchValue"></param>
	    /// <param name="searchOperation"></param>
	    /// <param name="sortCriterias"></param>
	    /// <param name="includeUsers"></param>
	    /// <returns></returns>
	    public ContactList GetContacts(Act.Framework.Contacts.ContactFieldDescriptor searchField, object searchValue, 
								Act.Framework.Lookups.OperatorEnum searchOperation = OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{
			return actfwk.Lookups
							.LookupContactsReplace(new Criteria[] 
							{ 
								new Criteria(LogicalOperator.None, 0, 0, GetCriteriaColumn(searchField), searchOperation, searchValue)
							}, true, includeUsers)
							.GetContacts(sortCriterias);
		}

	    /// <summary>
	    /// Returns a filterd contacts list
	    /// </summary>
	    /// <param name="searchField"></param>
	    /// <param name="searchValues"></param>
	    /// <param name="searchOperation"></param>
	    /// <param name="sortCriterias"></param>
	    /// <param name="includeUsers"></param>
	    /// <returns></returns>
	    public ContactList GetContacts(Act.Framework.Contacts.ContactFieldDescriptor searchField, object[] searchValues,
								Act.Framework.Lookups.OperatorEnum searchOperation = OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{

			// Throws when searchValues is null; an empty array returns null rather than an empty
			// list.
			if (searchValues.Length > 0)
			{
				List<Criteria> nl = new List<Criteria>();
				CriteriaColumn criteriaCol = GetCriteriaColumn(searchField);
				for (int i = 0; i < searchValues.Length; i++)
				{
					object value = searchValues[i];
					nl.Add(new Criteria(LogicalOperator.Or, 0, 0, criteriaCol, searchOperation, value));
				}
				if (nl.Count > 0)
				{
					// Every criterion is built with Or, so the last one is reset to None to end
					// the chain; the result matches any one of the values.
					nl[nl.Count - 1].LogicalOperator = LogicalOperator.None;
				}
				return actfwk.Lookups.LookupContactsReplace(nl.ToArray(), true, includeUsers).GetContacts(sortCriterias);
			}
			else
			{
				// Return Blank..
				return null;
			}
		}

	    /// <summary>
	    /// Returns a filterd contact (first from list)
	    /// </summary>
	    /// <param name="searchField"></param>
	    /// <param name="searchValue"></param>
	    /// <param name="searchOperation"></param>
	    /// <param name="sortCriterias"></param>
	    /// <param name="includeUsers"></param>
	    /// <returns></returns>
	    public Contact GetContact(Act.Framework.Contacts.ContactFieldDescriptor searchField, object searchValue,
								Act.Framework.Lookups.OperatorEnum searchOperation = OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{
			ContactList contacts = GetContacts(searchField, searchValue, searchOperation, sortCriterias, includeUsers);

			if (contacts != null && contacts.Count > 0)
				return contacts[0];

			return null;
		}


	    public Contact GetContactBy_Id(Guid contactId)
	    {
	        // Returns the first match, or null when no contact has this ID.
	        ContactList cl = actfwk.Contacts.GetContactsByID(null, new Guid[] {contactId});
	        if (cl != null && cl.Count > 0)
	            return cl[0];
	        return null;
	    }


		public Contact GetContactBy_Id(string idStr)
		{
			// Throws FormatException when idStr is not a valid GUID, and ArgumentNullException on
			// null.
			return GetContactBy_Id(new Guid(idStr));
		}



		/// <summary>
		/// Looks up DbContact
		/// </summary>
		public ContactList lookupContacts(string fieldName, object fieldValue, Act.Framework.Lookups.OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
		{
			var fd = GetContactFieldDescriptor(fieldName);
			return lookupContacts(fd, fieldValue, operater, sortByFieldName);
		}



		/// <summary>
		/// Looks up DbContact
		/// </summary>
		public ContactList lookupContacts(ContactFieldDescriptor fd, object fieldValue, Act.Framework.Lookups.OperatorEnum operater = OperatorEnum.Equals, string sortByFieldName = null)
		{
			ContactList contacts = null;

			if (fd != null)
			{
				Criteria[] contactsCriteria = new Criteria[]
				{
					new Criteria( LogicalOperator.None, 0, 0,
						actfwk.Lookups.GetCriteriaColumn(fd),
						operater,
						fieldValue
					)
				};

				// A null sortByFieldName falls back to sorting by contact name ascending.
				SortCriteria[] sortList = (sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending) } : SortBy_ContactName);

				 // The lookup replaces the current lookup; the last argument includes user records
				 // in the result.
				 contacts = actfwk.Lookups.LookupContactsReplace(contactsCriteria, true, true).GetContacts(sortList);
			}
			return contacts;
		}




		/// <summary>
		/// Generates a DbContacts list with the field value within the date range
		/// </summary>
		public ContactList lookupContacts_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
		{
			var fd = GetContactFieldDescriptor(fieldName);
			return lookupContacts_DateRange(fd, fromDate, toDate, sortByFieldName);
		}


		/// <summary>
		/// Generates a DbContacts list with the field value within the date range
		/// </summary>
		public ContactList lookupContacts_DateRange(ContactFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
		{
			if (fd != null)
			{
				CriteriaColumn cc = actfwk.Lookups.GetCriteriaColumn(fd);
				Criteria[] lookupCriteria = null;


				if (fromDate != null && toDate == null)
				{
					// Only one criterion, so it carries None; the value is the "s" format, e.g.
					// 2020-01-31T00:00:00.
					lookupCriteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0, cc, OperatorEnum.GreaterThanEqualTo, fromDate.Value.ToString("s")) };
				}

				else if (fromDate == null && toDate != null)
				{
					lookupCriteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0, cc, OperatorEnum.LessThanEqualTo, toDate.Value.ToString("s")) };
				}

				else if (fromDate != null && toDate != null)
				{
					// Equal dates collapse to one Equals test on the "s" sortable string of
					// fromDate; any other range, even within one day, keeps both bounds.
					if (fromDate.Value == toDate.Value)
						lookupCriteria = new Criteria[] { new Criteria(LogicalOperator.None, 0, 0, cc, OperatorEnum.Equals, fromDate.Value.ToString("s")) };
					else
						lookupCriteria = new Criteria[] { new Criteria(LogicalOperator.And, 0, 0, cc, OperatorEnum.GreaterThanEqualTo, fromDate.Value.ToString("s")),
															new Criteria(LogicalOperator.None, 0, 0, cc, OperatorEnum.LessThanEqualTo, toDate.Value.ToString("s")) };
				}


				// With both dates null no criteria are built and the method returns null instead
				// of running a lookup.
				if (lookupCriteria != null)
				{
					SortCriteria[] sortList = (sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending) } : SortBy_ContactName);
					return actfwk.Lookups.LookupContactsReplace(lookupCriteria, true, true).GetContacts(sortList);
				}
			}
			return null;
		}




		/// <summary>
		/// Generates a DbContacts list matching both the company name and the contact name
		/// </summary>
		public ContactList lookupContactsBy_CompanyContact(string companyName, string contactName, string sortByFieldName = null)
		{
			ContactFieldDescriptor fdCompany = fdCompanyName;
			ContactFieldDescriptor fdCont = fdContactName;

			if (fdCompany != null && fdCont != null)
			{
				Criteria[] contactsCriteria = new Criteria[]
				{
					new Criteria( LogicalOperator.And,0, 0,
						 actfwk.Lookups.GetCriteriaColumn(fdCompany),
						 OperatorEnum.Equals,
						 companyName
					),
					new Criteria(	LogicalOperator.None,0, 0,
						 actfwk.Lookups.GetCriteriaColumn(fdCont),
						 OperatorEnum.Equals,
						 contactName
					)
				};

				SortCriteria[] sortList = (sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending) } : SortBy_ContactName);
				return actfwk.Lookups.LookupContactsReplace(contactsCriteria, true, true).GetContacts(sortList);
			}

			return null;
		}

		/// <summary>
		/// Generates a DbContacts list, includes contacts created after specified date
		/// </summary>
		public ContactList lookupContacts_CreatedAfter(System.DateTime createDate)
		{
			// Created-after lookups take no upper limit and are sorted oldest first by create
			// date.
			return lookupContacts_DateRange("MenuCreateDate", createDate, null, "MenuCreateDate");
		}


		/// <summary>
		/// Generates a DbContacts list, includes contacts edited after specified date
		/// </summary>
		public ContactList lookupContacts_EditedAfter(System.DateTime editDate)
		{
			return lookupContacts_DateRange("MenuModifyDate", editDate, null, "MenuModifyDate");
		}




		/// <summary>
		/// Each access builds a new array, so callers may change the result without affecting
		/// others.
		/// </summary>
		public SortCriteria[] SortBy_ContactName { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("Name", true), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_FirstNameSurname { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("First name", true), ListSortDirection.Ascending), new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("Last name", true), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_FirstName { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("First name", true), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_Company { get { return new SortCriteria[] { new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("Members Company", true), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_CreateDate { get { return new SortCriteria[] { new SortCriteria(getFieldDescriptor("MenuCreateDate"), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_EditDate { get { return new SortCriteria[] { new SortCriteria(getFieldDescriptor("MenuModifyDate"), ListSortDirection.Ascending) }; } }
		public SortCriteria[] SortBy_EditDate_Descending { get { return new SortCriteria[] { new SortCriteria(getFieldDescriptor("MenuModifyDate"), ListSortDirection.Descending) }; } }



		public Contact duplicateContact(Contact _Source)
		{
			Contact fdContact = actfwk.Contacts.CreateContact();
			ContactFieldDescriptor[] contFields = actfwk.Contacts.GetContactFieldDescriptors();

			foreach (ContactFieldDescriptor fd in contFields)
			{
				bool bIsPhoneNumber = false;
				Act.Framework.Phones.PhoneNumberFieldDescriptor pfd = null;
				// Read-only fields such as system dates and IDs are left to the framework for the
				// new record.
				if (fd.IsReadOnly)
				{
					// Ignore this one ...	
				}
				else if (fd.Name == "Name")
				{
					// Setting FullName lets the framework split it into the name parts rather than
					// copying each part.
					fdContact.FullName = _Source.FullName;
				}
				else
				{

					bIsPhoneNumber = fd.ACTFieldType == FieldDataType.PhoneNumber;

					// Phone numbers go through the phone field descriptor so their format is
					// copied; the general SetValue below still runs for them too.
					if (bIsPhoneNumber == true)
					{
						pfd = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(fd.Name);
						pfd.SetValue(fdContact, pfd.GetValue(_Source));
					}

					fd.SetValue(fdContact, fd.GetValue(_Source));

				}
			}

			// Copy Company to new contact
			if (_Source.CompanyID != Guid.Empty)
			{
				fdContact.SetCompanyLink(actfwk.Contacts.GetLinkedCompany(_Source));
			}

			// Accessors are read for the current user before the access type changes. The contact
			// is made private and saved before the accessors are set, so the record exists when
			// its rights are written.
			if (fdContact.IsLimitedAccess())
			{
				Accessor[] extraAccess = actfwk.Contacts.GetAccessors(new Guid[] { actfwk.CurrentUser.ID });
				fdContact.AccessType = AccessType.Private;
				fdContact.Update();
				actfwk.Contacts.SetAccessors(fdContact, extraAccess);
			}

            // This final Update saves the copied fields, and the company link, when access is not
            // limited.
            fdContact.Update();
			return fdContact;
		}


		public bool IsUserMyRecord(Contact CONTACT)
		{
			// Passing null asks for the contacts of all users; true means this contact is one of
			// the user records.
			ContactList users = actfwk.Contacts.GetContactsUsers(null);
			return users.Contains(CONTACT);
		}
    }
}
