/*
 * Wraps company records for lookup, creation and ID numbering. A single-field or list-of-values
 * lookup builds criteria against one field descriptor, runs them through the framework's
 * replace-style company lookup, and sorts ascending by company name unless another field is named.
 * Single-record getters return the first match or null instead of throwing. nextID scans stored
 * values to produce the next padded number, and new_Company creates and saves a record in one
 * call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Act.Shared;
using Act.Framework;
using Act.Framework.ContactRoles;
using Act.Framework.Coordinator;
using Act.Framework.Companies;
using Act.Framework.Employees;
using Act.Framework.Employers;
using Act.Framework.Events;
using Act.Framework.Ledger;
using Act.Framework.Tables;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Shared.Licensing;
using Act.Shared.Collections;
using Act.UI;

using Act.Framework.MutableEntities;

namespace IxviVex
{
	public class Companies : MutableEntities
	{
		public static string MenuURN;

		/// <summary>
		/// Runs once before the type is first used, so MenuURN is set before any code reads it.
		/// </summary>
		static Companies()
		{
			MenuURN = "urn:clarksnut-com:itemContainer:menu:act.framework:menuBar:com.clarksnut.ui.menu:menuBar:9165073b-00de-4298-bdd0-6147850040dc:$|12774";
		}

		public Companies(ActLibrary actLibrary) : base(actLibrary, RecordType.Companies)
		{
		}

		public CompanyFieldDescriptor getCompanyFieldDescriptor(string fieldName)
		{
			return (CompanyFieldDescriptor)getFieldDescriptor(fieldName);
		}

		public CompanyFieldDescriptor fdCompanyName
		{
			get { return (CompanyFieldDescriptor)getFieldDescriptor("com.clarksnut.framework:field:Company.Name:be4660fe-3bd2-43d9-be8b-84ff9e50a9ce"); }
		}

		/// <summary>
		/// Returns one more than the largest integer found in the field across all companies,
		/// left-padded. For example, values "9", "10" and "abc" give 10, so the result is "11", or
		/// "00011" with padding 5 and '0'. If no value parses, the result is defaultValue + 1.
		/// PadLeft never truncates, so longer numbers come back whole.
		/// </summary>
		public string nextID(string fieldName, int defaultValue, int paddingCount, char paddingCharacter)
		{
			// The sort is on the field's stored text, where "9" comes before "10", so every entry
			// that parses as an integer is compared; entries that fail to parse are skipped.
			CompanyList list = actfwk.Companies.GetCompanies(new SortCriteria[] { new SortCriteria(ac.Companies.getCompanyFieldDescriptor(fieldName), System.ComponentModel.ListSortDirection.Descending), }) as CompanyList;
			int id = defaultValue;
			bool found = false;
			if (list != null && list.Count > 0)
			{
				foreach (Company c in list)
				{
					try
					{
						var s = ac.Companies.getField_String(c, fieldName);

						int parsed;
						// The first value that parses replaces defaultValue even when it is
						// smaller, so defaultValue is only a fallback and never a floor.
						if (int.TryParse(s, out parsed) && (!found || parsed > id)) { id = parsed; found = true; }
					}
					catch { }
				}
			}

			id = id + 1;
			return id.ToString().PadLeft(paddingCount, paddingCharacter);
		}

		/// <summary>
		/// A string that is not a valid Guid throws here, before the guarded lookup below.
		/// </summary>
		public Company getCompanyBy_Id(string idStr)
		{
			return getCompanyBy_Id(new Guid(idStr));
		}

		public Company getCompanyBy_Id(Guid id)
		{
			try
			{
				// An empty result makes the index below throw, and the catch turns that into null,
				// as it does for any other failure.
				CompanyList lst = actfwk.Companies.GetCompaniesByID(null, new Guid[] { id });
				return lst[0];
			}
			catch { return null; }
		}

		public Company getCompany(string companyName)
		{
			// No sort is passed, so with several companies sharing the name, which one is first
			// depends on the lookup's own order.
			CompanyList list = actfwk.Lookups.LookupCompaniesReplace(companyName, OperatorEnum.Equal, fdCompanyName).GetCompanies() as CompanyList;

			if (list != null && list.Count > 0) return list[0];
			return null;

		}

		public Company getCompany(CompanyFieldDescriptor fd, string fieldValue)
		{
			CompanyList list = actfwk.Lookups.LookupCompaniesReplace(fieldValue, OperatorEnum.Equal, fd).GetCompanies() as CompanyList;
			if (list != null && list.Count > 0) return list[0];
			return null;
		}

		public Company getLinkedCompany(Contact c)
		{
			// A contact with no company has an empty CompanyID, so this returns null without
			// running a query.
			if (c.CompanyID == Guid.Empty) return null;

			var list = actfwk.Companies.GetCompaniesByID(SortBy_CompanyName, new Guid[] { c.CompanyID }) as CompanyList;

			if (list != null && list.Count > 0) return list[0];
			return null;
		}

		public CompanyList lookupCompanies(string fieldName, string fieldValue, OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
		{
			return lookupCompanies(getCompanyFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
		}

		public CompanyList lookupCompanies(CompanyFieldDescriptor fd, string fieldValue, OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
		{
			// With no sort field named, results sort ascending by company name; otherwise they
			// sort ascending by the named field.
			SortCriteria[] sort = sortByFieldName == null ? SortBy_CompanyName : new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending), };
			return actfwk.Lookups.LookupCompaniesReplace(fieldValue, operater, fd).GetCompanies(sort) as CompanyList;
		}

		/// <summary>
		/// Matches companies whose field meets the operator against any of the values. Returns null
		/// for an unknown field, a field with no criteria column, or an empty value array.
		/// </summary>
		public CompanyList getCompanies(string fieldName, string[] fieldValues, OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
		{
			CompanyFieldDescriptor fd = getCompanyFieldDescriptor(fieldName);

			if (fd != null)
			{
				CriteriaColumn col = actfwk.Lookups.GetCriteriaColumn(fd);

				if (col != null)
				{
					var criteria = new List<Criteria>();

					int i;

					string f;

					for (i = 0; i < fieldValues.Length; i++)
					{
						f = fieldValues[i];

						// Every criterion is first joined with Or; the last one is reset below so
						// the chain ends. For example, ["A","B"] gives A Or, B None.
						criteria.Add(new Criteria(Act.Framework.Lookups.LogicalOperator.Or, 0, 0, col, operater, f));
					}

					if (criteria.Count <= 0) { return null; }

					criteria[criteria.Count - 1].LogicalOperator = Act.Framework.Lookups.LogicalOperator.None;
						
					var sort = sortByFieldName == null ? SortBy_CompanyName : new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending), };
					return actfwk.Lookups.LookupCompaniesReplace(criteria.ToArray()).GetCompanies(sort) as CompanyList;
				}
			}

			return null;
		}

		public CompanyList lookupCompanies_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
		{
			return lookupCompanies_DateRange(getCompanyFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);
		}

		public CompanyList lookupCompanies_DateRange(CompanyFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
		{
			if (fd != null)
			{
				CriteriaColumn col = actfwk.Lookups.GetCriteriaColumn(fd);

				Criteria[] criteria = null;

				// Dates are passed as text from DateTime.ToString, which follows the current
				// culture's format. Only fromDate gives >=, and only toDate gives <=. With neither
				// date set, criteria stays null and the method returns null.
				if (fromDate != null && !toDate.HasValue) criteria = new Criteria[] { new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, col, OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString()), };
				else if (!fromDate.HasValue && toDate != null) criteria = new Criteria[] { new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, col, OperatorEnum.LessThanOrEqual, toDate.Value.ToString()), };
				else if (fromDate != null && toDate != null)
				{
					// Equal dates become a single Equal on fromDate; any other range, even within
					// one day, keeps both bounds.
					if (fromDate.Value == toDate.Value) criteria = new Criteria[] { new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, col, OperatorEnum.Equal, fromDate.Value.ToString()), };
					else criteria = new Criteria[] { new Criteria(Act.Framework.Lookups.LogicalOperator.And, 0, 0, col, OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString()), new Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, col, OperatorEnum.LessThanOrEqual, toDate.Value.ToString()), };
				}

				if (criteria != null)
				{
					SortCriteria[] sort = sortByFieldName == null ? SortBy_CompanyName : new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending), };
					return actfwk.Lookups.LookupCompaniesReplace(criteria).GetCompanies(sort);
				}
			}
			return null;
		}

		public CompanyList getCompanies_EditedAfter(DateTime editDate)
		{
			// Inclusive: a company edited exactly at editDate is included. Results sort by the
			// field named "Edit Date".
			return lookupCompanies_DateRange(getCompanyFieldDescriptor("com.clarksnut.framework:field:Company.EditDate:c20b7cc8-98de-45f8-8603-a2aef184a8a3"), editDate, null, "Edit Date");
		}

		public Company new_Company(string _CompanyName)
		{
			// Name must be set before Update, which saves the new record.
			Company o = actfwk.Companies.CreateCompany() as Company;
			o.Name = _CompanyName;
			o.Update();

			return o;
		}

		/// <summary>
		/// Builds a new array on each read, so callers can change it without affecting later calls.
		/// </summary>
		public SortCriteria[] SortBy_CompanyName
		{
			get
			{
				CompanyFieldDescriptor fd = this.fdCompanyName;
				return new SortCriteria[] { new SortCriteria(fd, System.ComponentModel.ListSortDirection.Ascending), };
			}
		}

		public SortCriteria[] SortBy_CreateDate
		{
			get
			{
				return new SortCriteria[] { new SortCriteria(getFieldDescriptor("com.clarksnut.framework:field:Company.CreateDate:f77cb21b-71ac-4874-a8f6-4bfc69bbc7f5"), System.ComponentModel.ListSortDirection.Ascending), };
			}
		}




	}
}
