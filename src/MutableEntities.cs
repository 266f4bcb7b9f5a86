using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

using Act.Framework;
using Act.Framework.Addresses;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Data;
using Act.Framework.Database;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Phones;
using Act.Framework.PickLists;
using Act.Framework.Users;
using Act.Framework.UserInterface;
using Act.Framework.Groups;
using Act.Framework.CustomEntities;
using Act.Framework.Data.ByField;
using Act.Framework.Teams;
using Act.Framework.Data.ValuesByDate;


namespace IxviVex
{
	public partial class MutableEntities
	{
		internal ActLibrary ac;
		internal ActFramework actfwk;
        List<string> TrueValues;
        
		public RecordType recordType { get; private set; }

		public MutableEntities(ActLibrary actlibrary) : this(actlibrary, RecordType.Contacts)
		{
		}

		public MutableEntities(ActLibrary actlibrary, RecordType rt)
		{
			ac = actlibrary;
			recordType = rt;
			actfwk = ac.actfwk;
			this.TrueValues = new List<string>() { "true", "Yes", "1", "t", "y", "s", "si"};
		}


        public CriteriaColumn GetCriteriaColumn(string fieldName)
        {
            return GetCriteriaColumn(getFieldDescriptor(fieldName));
        }

        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field)
		{
			return actfwk.Lookups.GetCriteriaColumn(field);
		}

        /// <summary>
        /// Returns the display names of every field of this record type, sorted, with blank names
        /// skipped. Duplicate display names are kept.
        /// </summary>
        public List<string> GetFieldNames()
        {
            var FDs = getFieldDescriptors(recordType);
            List<string> fieldNames = new List<string>();

            foreach (var fd in FDs)
            {
                if (!string.IsNullOrWhiteSpace(fd.DisplayName))
                    fieldNames.Add(fd.DisplayName);
            }

            if (fieldNames.Count > 0)
                fieldNames.Sort();

            return fieldNames;
        }


		public MutableEntityFieldDescriptor getFieldDescriptor(MutableEntity ExampleRecord, string fieldName)
		{
			//get the correct field descriptor based on the type of the incoming entity, 

			MutableEntityFieldDescriptor fd;

			// OpportunityProduct is tested before Opportunity, so if one type derives from the
			// other the more specific match still wins; keep this order when adding cases.
			if (ExampleRecord is Contact)
				fd = getFieldDescriptor(RecordType.Contacts, fieldName);
			else if (ExampleRecord is Group)
				fd = getFieldDescriptor(RecordType.Groups, fieldName);
			else if (ExampleRecord is Company)
				fd = getFieldDescriptor(RecordType.Companies, fieldName);
			else if (ExampleRecord is OpportunityProduct)
				fd = getFieldDescriptor(RecordType.OpportunityProduct, fieldName);
			else if (ExampleRecord is Opportunity)
				fd = getFieldDescriptor(RecordType.Opportunities, fieldName);
			else
				throw new Exception("Unexpected Database in getFieldDescriptor(ExampleRecord, fieldName) " + $"ExampleRecord Type: {(ExampleRecord == null ? "<null>" : ExampleRecord.GetType().ToString())}, FieldName: {fieldName}");

			return fd;
		}
        

		public MutableEntityFieldDescriptor getFieldDescriptor(string recordTypeName, string fieldName)
		{
			RecordType rt = GetRecordType(recordTypeName);

			return getFieldDescriptor(rt, fieldName);
		}


        /// <summary>
        /// Maps the script record-type names to RecordType. Any unknown name, including null, falls
        /// back to Contacts rather than failing.
        /// </summary>
        public RecordType GetRecordType(string recordTypeName)
        {
            RecordType retval;
            
			if (recordTypeName == ScriptFunctions.RTNAMES_COMPANY)
            {
                retval = RecordType.Companies;
			}
            else if (recordTypeName == ScriptFunctions.RTNAMES_CONTACTS)
            {
                retval = RecordType.Contacts;
			}
			else if (recordTypeName == ScriptFunctions.RTNAMES_GROUP)
            {
                retval = RecordType.Groups;
			}
			else if (recordTypeName == ScriptFunctions.RTNAMES_OPPORTUNITY)
            {
                retval = RecordType.Opportunities;
			}
            else
            {
                retval = RecordType.Contacts;
			}

            return retval;
        }


        public MutableEntityFieldDescriptor getFieldDescriptor(RecordType rt, string fieldName)
		{
			bool isColumnName;
            MutableEntityFieldDescriptor fd = null;

			// A backslash marks an internal column name only when the character at index 1 is
			// uppercase; any other name, with or without a backslash, is treated as a display
			// name. A name shorter than two characters that contains a backslash throws
			// IndexOutOfRangeException here, before the try block.
			if (fieldName.IndexOf("\\") > -1)
				isColumnName = char.IsUpper(fieldName[1]);
            else
				isColumnName = false;

			// Lookup failures by name are swallowed so the slower scan below still runs; a
			// descriptor is only returned from here when the framework found one.
			try
			{
				switch (rt)
				{
					case RecordType.Contacts:
						{
							if (isColumnName)
								fd = actfwk.Contacts.GetContactFieldDescriptor(fieldName, FieldNameType.Column);
							else
								fd = actfwk.Contacts.GetContactFieldDescriptor("Contact." + fieldName, FieldNameType.Display);
							break;
						}
					case RecordType.Companies:
						{
							if (isColumnName)
								fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.Column);
							else
								fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.Display);
							break;
						}
					case RecordType.Groups:
						{
							if (isColumnName)
								fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.Column);
							else
								fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.Display);
							break;
						}
					case RecordType.Opportunities:
						{
							if (isColumnName)
								fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.Column);
							else
								fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.Display);
							break;
						}
					case RecordType.OpportunityProduct:
						{
							if (isColumnName)
								fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.Column);
							else
								fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.Display);
							break;
						}
				}
			}
			catch
			{
			}

			if (fd != null)
				return fd;

            MutableEntityFieldDescriptor[] fdArray = getFieldDescriptors(rt);
			if (fdArray == null)
				throw new NullReferenceException("No field descriptors are available.");

			// Fallback scan compares display names without regard to case, so "first name" matches
			// "First Name". The first match in descriptor order wins.
			foreach (var x in fdArray)
			{
				if (x != null && fieldName.Equals(x.DisplayName, StringComparison.InvariantCultureIgnoreCase))
					return x;
			}

			throw new Exception(string.Format("Could not find the {0} field '{1}'.", rt, fieldName));
		}
        

		public MutableEntityFieldDescriptor getFieldDescriptor(string fieldName)
		{
			return getFieldDescriptor(recordType, fieldName);
		}

		public PhoneNumberFieldDescriptor getPhoneNumberFieldDescriptor(MutableEntityFieldDescriptor fd)
		{
			// The phone descriptor is found by the "Table.Column" name built from the field
			// descriptor.
			return actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(string.Format("{0}.{1}", fd.TableName, fd.ColumnName));
		}

		/// <summary>
		/// Returns the AddressTemplateID column plus every field whose virtual type is the given
		/// template, for this instance's record type. Fields whose names throw while being read are
		/// skipped, not reported.
		/// </summary>
		public FieldDescriptor[] getAddressFields(AddressTemplate addressTemplate)
		{
			var retList = new List<FieldDescriptor>();
			var FDs = actfwk.Fields.GetFields(this.recordType);

			foreach (FieldDescriptor f in FDs)
			{
				try
				{
					//Check if its the address table ID field
					bool isAddressTemplateID = f.ColumnName.EndsWith(".AddressTemplateID");

					bool retrieveField = isAddressTemplateID || f.VirtualTypeID == addressTemplate.ID;

					if (retrieveField)
						retList.Add(f);
				}
				catch
				{
					//Do nothing.  Guards against corrupted field names in the FieldList
				}
			}

			return retList.ToArray();
		}

		/// <summary>
		/// Same selection as the overload above, but for the given entity type instead of this
		/// instance's record type.
		/// </summary>
		public FieldDescriptor[] getAddressFields(RecordType entityType, AddressTemplate addressTemplate)
		{
			var retList = new List<FieldDescriptor>();
			var FDs = actfwk.Fields.GetFields(entityType);

			foreach (FieldDescriptor f in FDs)
			{
				try
				{
					//Check if its the address table ID field
					bool isAddressTemplateID = f.ColumnName.EndsWith(".AddressTemplateID");

					bool retrieveField = isAddressTemplateID || f.VirtualTypeID == addressTemplate.ID;

					if (retrieveField)
						retList.Add(f);
				}
				catch
				{
					//Do nothing.  Guards against corrupted field names in the FieldList
				}
			}

			return retList.ToArray();
		}

		/// <summary>
		/// Returns null for record types with no case below; callers that loop over the result must
		/// check for null.
		/// </summary>
		private MutableEntityFieldDescriptor[] getFieldDescriptors(RecordType type)
		{
			MutableEntityFieldDescriptor[] retVal;

			switch (type)
			{
				case RecordType.Companies:
					{
						retVal = actfwk.Companies.GetCompanyFieldDescriptors();
						break;
					}
				case RecordType.Contacts:
					{
						retVal = actfwk.Contacts.GetContactFieldDescriptors();
						break;
					}
				case RecordType.Groups:
					{
						retVal = actfwk.Groups.GetGroupFieldDescriptors();
						break;
					}
				case RecordType.Opportunities:
					{
						retVal = actfwk.Opportunities.GetMutableEntityFieldDescriptors();
						break;
					}
				case RecordType.OpportunityProduct:
					{
						retVal = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
						break;
					}
				default:
					{
						retVal = null;
						break;
					}
			}

			return retVal;
		}

		public MutableEntityFieldDescriptor[] getFieldDescriptors(FieldDataType[] fieldDataTypes)
		{
			MutableEntityFieldDescriptor[] retVal;

			switch (this.recordType)
			{
				case RecordType.Companies:
					{
						retVal = actfwk.Companies.GetCompanyFieldDescriptors(fieldDataTypes);
						break;
					}
				case RecordType.Contacts:
					{
						retVal = actfwk.Contacts.GetContactFieldDescriptors(fieldDataTypes);
						break;
					}
				case RecordType.Groups:
					{
						retVal = actfwk.Groups.GetGroupFieldDescriptors(fieldDataTypes);
						break;
					}
				case RecordType.Opportunities:
					{
						retVal = actfwk.Opportunities.GetOpportunityFieldDescriptors(fieldDataTypes);
						break;
					}
				case RecordType.OpportunityProduct:
					{
						retVal = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors(fieldDataTypes);
						break;
					}
				default:
					{
						retVal = null;
						break;
					}
			}

			return retVal;
		}


		/// <summary>
		/// Returns null for unsupported record types. check_AllPrimaryFieldsHaveValues does not
		/// check for this and would throw on it.
		/// </summary>
		public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors()
		{
			switch (this.recordType)
			{
				case RecordType.Companies:
					{
						return actfwk.Companies.GetPrimaryFieldDescriptors();
						
					}
				case RecordType.Contacts:
					{
						return actfwk.Contacts.GetPrimaryFieldDescriptors();
						
					}
				case RecordType.Groups:
					{
						return actfwk.Groups.GetPrimaryFieldDescriptors();
					}
				case RecordType.Opportunities:
					{
						return actfwk.Opportunities.GetPrimaryFieldDescriptors();
					}
				case RecordType.OpportunityProduct:
					{
						return actfwk.Products.OpportunityProductManager.GetPrimaryFieldDescriptors();
					}
				default:
					{
						return null;
					}
			}
		}


		/// <summary>
		/// Returns the first contact field whose column name starts with the given text, ignoring
		/// case, so a short prefix can match an unintended field. Throws when nothing matches or no
		/// descriptors exist.
		/// </summary>
		public ContactFieldDescriptor getFieldDescriptor_ColumnName_StartsWith(string columnName)
		{
			var CustomContactFields = this.getFieldDescriptors(RecordType.Contacts);
			ContactFieldDescriptor fd = null;

			bool found = false;

			for (int i = 0; i < (CustomContactFields == null ? 0 : CustomContactFields.Length); i++)
			{
				// The cast assumes every contact descriptor is a ContactFieldDescriptor.
				fd = (ContactFieldDescriptor)CustomContactFields[i];
				found = fd.ColumnName.StartsWith(columnName, StringComparison.InvariantCultureIgnoreCase);
				if (found)
					break;
			} //next

			if (!found)
				throw new Exception(string.Format("Could not find User-Defined Contact Field '{0}'.  Consider adding a field with this internal name.", columnName));

			return fd;
		}

		/// <summary>
		/// Any exception during lookup, including a field that is missing, counts as "does not
		/// exist".
		/// </summary>
		public bool FieldExists(string fieldName)
		{
			bool exists;
			try
			{
				exists = this.getFieldDescriptor(fieldName) != null;
			}
			catch (Exception)
			{
				exists = false;
			}

			return exists;
		}

		#region read/get methods ==================================

		public object getField(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			return fd.GetValue(entity);
		}

		public object getField(MutableEntity entity, string fieldName)
		{
			var field = getFieldDescriptor(entity, fieldName);
			return field.GetValue(entity);
		}

		public bool getField_Bool(MutableEntity entity, string fieldName)
		{
			return getField_Bool(entity, getFieldDescriptor(entity, fieldName));
		}

		/// <summary>
		/// Reads a field as a yes/no value. A null entity or descriptor, a null value, DBNull or an
		/// unhandled type all give false.
		/// </summary>
		public bool getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			if (fd == null || entity == null)
				return false;

			bool retVal = false;
			var fieldValue = getField(entity, fd);
			bool isBool = fieldValue is bool;
			bool isString = fieldValue is string;
			bool isDecimal = fieldValue is decimal;
			bool isInt = fieldValue is int;

			if (fieldValue != null && fieldValue != DBNull.Value)
			{
				if (isBool)
				{
					retVal = (bool)fieldValue;
				}
				else if (isString)
                {
					bool boolResult;
					// bool.TryParse handles "true" and "false" in any case. Other text must match
					// a TrueValues entry ignoring case, so "Yes", "yes" and "YES" are true.
					if (bool.TryParse(fieldValue.ToString(), out boolResult))
						retVal = boolResult;
					else
						retVal = TrueValues.Contains((string)fieldValue, StringComparer.OrdinalIgnoreCase);
                }
				else if (isInt) {
					// Only positive numbers count as true: 1 gives true, while 0 and -1 give
					// false.
					retVal = (int)fieldValue > 0;
				} else if (isDecimal) {
					retVal = (decimal)fieldValue > 0;
				}
			}
			else
				retVal = false;

			return retVal;
		}

		public string getField_Bool(MutableEntity entity, string fieldName, string trueValue, string falseValue)
		{
			return getField_Bool(entity, fieldName) ? trueValue : falseValue;
		}

		public string getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd, string trueValue, string falseValue)
		{
			return getField_Bool(entity, fd) ? trueValue : falseValue;
		}

		public DateTime getField_DateTime(MutableEntity entity, string fieldName)
		{
			return getField_DateTime(entity, getFieldDescriptor(fieldName));
		}

		/// <summary>
		/// Returns DateTime.MinValue when the value is missing, is not a date, or is text that
		/// DateTime.TryParse cannot read under the current culture.
		/// </summary>
		public DateTime getField_DateTime(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			object fieldValue;
			if (fd != null && entity != null)
			{
				fieldValue = getField(entity, fd);
				if (fieldValue != null)
				{
					if (fieldValue.GetType() != typeof(string))
					{
						if (fieldValue is DateTime)
							return (DateTime)fieldValue;
					}
					else
					{
						DateTime date;
						if (DateTime.TryParse(fieldValue.ToString(), out date))
							return date;
					}
				}
			}
			return DateTime.MinValue;
		}

		public DateTime? getField_DateTimeN(MutableEntity entity, string fieldName)
		{
			return getField_DateTimeN(entity, getFieldDescriptor(fieldName));
		}

		/// <summary>
		/// Maps the DateTime.MinValue sentinel to null, so a value stored as MinValue cannot be
		/// told apart from a missing one.
		/// </summary>
		public DateTime? getField_DateTimeN(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			DateTime dtVal = getField_DateTime(entity, fd);
			if (dtVal == DateTime.MinValue)
				return null;
			else
				return dtVal;
		}

		public decimal getField_Decimal(MutableEntity entity, string fieldName)
		{
			return getField_Decimal(entity, getFieldDescriptor(entity, fieldName));
		}

		/// <summary>
		/// Missing or unreadable values read as 0.
		/// </summary>
		public decimal getField_Decimal(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			decimal? retVal;

			retVal = getField_DecimalN(entity, fd);

			decimal retNonNull;

				if (retVal == null)
					retNonNull = 0;
				else
					retNonNull = retVal.Value;

			return retNonNull;
		}

		public decimal? getField_DecimalN(MutableEntity entity, string fieldName)
		{
			var fd = getFieldDescriptor(entity, fieldName);

			return getField_DecimalN(entity, fd);
		}

		/// <summary>
		/// Accepts decimal, int or text. Text is parsed under the current culture, so "1,5" and
		/// "1.5" can give different results on different machines. Anything else gives null.
		/// </summary>
		public decimal? getField_DecimalN(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			if (fd != null && entity != null)
			{
				var val = fd.GetValue(entity);
				if (val != null)
				{
					if (val is decimal)
						return (decimal?)val;
					else if (val is int)
						return (decimal?)((int)val);
					else if (val is string)
					{
						decimal dVal;
						if (decimal.TryParse((string)val, out dVal))
							return dVal;
					}
				}
			}

			return null;
		}

		public Guid getField_Guid(MutableEntity entity, string fieldName, string stringFormat = null)
		{
			Guid retVal;
			// The name "Manager", in any case, returns the record manager's ID instead of reading
			// a field.
			if (fieldName.Equals("Manager", StringComparison.CurrentCultureIgnoreCase))
				retVal = entity.RecordManagerID;
			else
				retVal = getField_Guid(entity, getFieldDescriptor(fieldName), stringFormat);

			return retVal;
		}

		/// <summary>
		/// Any value that is not text in a form Guid accepts gives Guid.Empty instead of throwing.
		/// </summary>
		public Guid getField_Guid(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
		{
			Guid retVal;
			string strVal;
            if (fd == null || entity == null)
                retVal = Guid.Empty;
            else
            {
                strVal = getField_StringN(entity, fd, stringFormat);
                if (strVal == null)
                    retVal = Guid.Empty;
                else
                {
                    try
                    {
                        retVal = new Guid(strVal);
                    }
                    catch
                    {
                        retVal = Guid.Empty;
                    }
                }
            }

			return retVal;
		}

		public int getField_Int(MutableEntity entity, string fieldName)
		{
			return getField_Int(entity, getFieldDescriptor(fieldName));
		}

		public int getField_Int(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
            int? retVal;
            int retNonNull;

			retVal = getField_IntN(entity, fd);

			if (retVal.HasValue)
				retNonNull = retVal.Value;
			else
				retNonNull = 0;

			return retNonNull;
		}

		public int? getField_IntN(MutableEntity entity, string fieldName)
		{
			return getField_IntN(entity, getFieldDescriptor(fieldName));
		}

		/// <summary>
		/// Decimals are rounded by Convert.ToInt32, which uses banker's rounding: 2.5 gives 2 and
		/// 3.5 gives 4. Values outside the int range throw OverflowException.
		/// </summary>
		public int? getField_IntN(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
            if (fd != null && entity != null)
			{
				var val = fd.GetValue(entity);

                if (val != null)
				{
                    if (val is int)
						return (int?)val;
					else if (val is decimal)
						return Convert.ToInt32((decimal)val);
					else if (val is string)
					{
						int iVal;

						if (int.TryParse((string)val, out iVal))
							return iVal;
					}
				}
            }

			return null;
		}


		public PhoneNumber getField_Phone(MutableEntity entity, string fieldName)
		{
			return getField_Phone(entity, getFieldDescriptor(fieldName));
		}

		public PhoneNumber getField_Phone(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			PhoneNumberFieldDescriptor phoneNumberFD;
			PhoneNumber phoneNumber;

			if (fd != null && entity != null)
			{
				phoneNumberFD = getPhoneNumberFieldDescriptor(fd);
				if (phoneNumberFD == null)
					phoneNumber = null;
				else
				{
					phoneNumber = (PhoneNumber)phoneNumberFD.GetValue(entity);
				}

				return phoneNumber;
			}
			else
				return null;
		}
        

		public string getField_String(MutableEntity entity, string fieldName, string stringFormat = null, string emptyValue = "")
		{
			// "ID", in any case, returns the entity's own ID instead of looking up a field.
			if (fieldName.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
			{
				return entity.ID.ToString();
			}

			return getField_String(entity, getFieldDescriptor(entity, fieldName), stringFormat, emptyValue);
		}

		/// <summary>
		/// Blank or whitespace results are replaced with emptyValue, so callers cannot tell a
		/// missing field from a blank one.
		/// </summary>
		public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null, string emptyValue = "")
		{
			string s;

			if (fd != null)
				s = getField_StringN(entity, fd, stringFormat);
			else
				s = null;

			if (string.IsNullOrWhiteSpace(s))
				s = emptyValue;

			return s;
		}

		public string getField_StringN(MutableEntity entity, string fieldName, string stringFormat = null)
		{
			return getField_StringN(entity, getFieldDescriptor(fieldName), stringFormat);
		}

		/// <summary>
		/// Turns a field value into text. Currency always uses the current culture's "C" format and
		/// ignores stringFormat. Dates equal to DateTime.MinValue become an empty string.
		/// </summary>
		public string getField_StringN(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
		{

			bool formatSpecified;

			formatSpecified = !string.IsNullOrWhiteSpace(stringFormat);

			object value;
			if (fd != null && entity != null)
			{
				string s;
				value = getField(entity, fd);
				if (value == null)
					return null;
				else
				{
					decimal decval;
					DateTime dtval;
					if (value is string)
					{
						return (string)value;
					}
					else if (value is decimal)
					{
						decval = (decimal)value;
						if (fd.ACTFieldType == FieldDataType.Currency)
						{
							s = decval.ToString("C");
						}
						else if (formatSpecified)
						{
							s = decval.ToString(stringFormat);
						}
						else
						{
							s = value.ToString();
						}
						return s;
					}
					else if (value is int)
					{
						return ((int)value).ToString();
					}
					else if (value is DateTime)
					{
						dtval = (DateTime)value;
						if (dtval == DateTime.MinValue)
						{
							return string.Empty;
						}
						else
						{
							if (formatSpecified)
								s = dtval.ToString(stringFormat);
							else
							{
								// With no format given, a DateTime field uses "g" (date and short
								// time), a Time field shows only the time, and anything else shows
								// the short date.
								bool hasDate = fd.ACTFieldType == FieldDataType.DateTime;
								bool hasTime = fd.ACTFieldType == FieldDataType.Time;
								if (hasDate) {
									s = dtval.ToString("g");
								} else if (hasTime) {
									s = dtval.ToShortTimeString();
								} else {
                                    s = dtval.ToShortDateString();
								}
							}
							return s;
						}
					}
					else
						return value.ToString();
				}
			}
			else
				return null;
		}


		public string getField_StringHTML(MutableEntity entity, string fieldName, string stringFormat = null)
		{
			return getField_StringHTML(entity, getFieldDescriptor(fieldName), stringFormat);
		}

		public string getField_StringHTML(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
		{
            string s;
			s = getField_StringN(entity, fd, stringFormat);

			if (!string.IsNullOrEmpty(s))
			{
				// Newline conversion and backslash handling are either/or: text that has newlines
				// skips the backslash replacement.
				if (s.Contains(Environment.NewLine))
					s = s.Replace(Environment.NewLine, "<br />");
				else if (s.Contains("\\"))
					s = s.Replace("\\", @"\");
			}

			return s;
		}

		public string getField_String(MutableEntity entity, string fieldName, bool returnListDescription)
		{
			return getField_String(entity, getFieldDescriptor(fieldName), returnListDescription);
		}

		/// <summary>
		/// When asked, swaps a stored pick-list value for that item's description. If there is no
		/// item or the description is blank, the stored value is kept.
		/// </summary>
		public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, bool returnListDescription)
		{
            string s;
            bool hasDropDown;
			PickList pickList;
			bool foundPickListEntry;
        	PickListItem pickListEntry;

			s = getField_String(entity, fd, null, "");

            if (returnListDescription && !string.IsNullOrWhiteSpace(s))
            {
                pickList = (PickList)actfwk.PickLists.GetPickList(fd);
                hasDropDown = pickList != null;
                if (hasDropDown)
                {
                    pickListEntry = pickList.Items.FindByStringValue(s, true);
                    foundPickListEntry = pickListEntry != null && !string.IsNullOrWhiteSpace(pickListEntry.Description);
                    if (foundPickListEntry)
                        s = pickListEntry.Description;
                }
            }

            return s;
		}

		public string getField_String_ToUpper(MutableEntity entity, string fieldName)
		{
			return getField_String_ToUpper(entity, getFieldDescriptor(fieldName));
		}

		public string getField_String_ToUpper(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			string s1;
			string s2;
			s1 = getField_String(entity, fd, null, "");
			if (!string.IsNullOrEmpty(s1))
			{
				s2 = s1.ToUpper();
			}
			else
			{
				s2 = string.Empty;
			}
			return s2;
		}

		public string getField_String_ToLower(MutableEntity entity, string fieldName)
		{
			return getField_String_ToLower(entity, getFieldDescriptor(fieldName));
		}

		public string getField_String_ToLower(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			string s1;
			string s2;
			s1 = getField_String(entity, fd, null, "");
			if (!string.IsNullOrEmpty(s1))
			{
				s2 = s1.ToLower();
			}
			else
			{
				s2 = string.Empty;
			}

			return s2;
		}

		public string getField_String_ToInitialCaps(MutableEntity entity, string fieldName)
		{
			return getField_String_ToInitialCaps(entity, getFieldDescriptor(fieldName));
		}

		public string getField_String_ToInitialCaps(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			string s1;
			string s2;
			s1 = getField_String(entity, fd, null, "");
			if (!string.IsNullOrEmpty(s1))
			{
				s2 = ActLibrary.ToInitialCaps(s1);
			}
			else
			{
				s2 = string.Empty;
			}

			return s2;
		}

		public List<string> getField_MultiSelect(MutableEntity entity, string fieldName)
		{
			MutableEntityFieldDescriptor fd = getFieldDescriptor(fieldName);
		    return getField_MultiSelect(entity, fd);    
         
          }


		public List<string> getField_MultiSelect(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			List<string> retVal;
			string fieldValue = getField_String(entity, fd);

			if (!string.IsNullOrWhiteSpace(fieldValue))
			{
				// Splits multi-select values on ';', drops empty parts and trims each part, so "a;
				// b;;c" gives ["a","b","c"].
				retVal = new List<string>(fieldValue.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
				if (retVal.Count > 0) {
					for (int i = 0; i < retVal.Count; i++)
                        retVal[i] = retVal[i].Trim();
				}
			} else {
                retVal = new List<string>();
			}
			
			return retVal;
		}

        /// <summary>
        /// Each address part is read in its own try block, so a field that is missing for this
        /// record type is skipped and the other parts are still added. The order of the parts here
        /// sets the order in the output.
        /// </summary>
        public string GetSingleLineAddress(MutableEntity entity, string addressFieldPrefix, out string countryName,
                                        bool includeCountry = false, char lineSeparator = ',', bool includeBlankValues = false)
        {
            System.Text.StringBuilder addressBuilder = new System.Text.StringBuilder();
            string retVal;

            // A prefix such as "Business" becomes "Business." so the field names below resolve as
            // "Business.ADDRESS_1" and so on.
            if (!string.IsNullOrWhiteSpace(addressFieldPrefix))
                addressFieldPrefix = string.Concat(addressFieldPrefix, ".");

            try
			{
				bool hasContents;
                string cityOrCompanyName;
                cityOrCompanyName = getField_String(entity, string.Concat(addressFieldPrefix, "CITY_OR_COMPANY_NAME"));
                hasContents = !string.IsNullOrWhiteSpace(cityOrCompanyName) || includeBlankValues;
                if (hasContents)
                {
                    addressBuilder.Append(cityOrCompanyName);
                    addressBuilder.Append(lineSeparator);
                }
            }
            catch{ }

            try
			{
                string address1 = getField_String(entity, string.Concat(addressFieldPrefix, "ADDRESS_1"));
                if (!string.IsNullOrWhiteSpace(address1) || includeBlankValues)
                {
                    addressBuilder.Append(address1);
                    addressBuilder.Append(lineSeparator);
                }
			}
            catch { }
			
            try
			{
                string address2 = getField_String(entity, (string.Concat(addressFieldPrefix, "ADDRESS_2")));
                if (!string.IsNullOrWhiteSpace(address2) || includeBlankValues)
                {
                    addressBuilder.Append(address2);
                    addressBuilder.Append(lineSeparator);
                }
            }
            catch{ }

            // Tries both spellings of the second-line field. If reading the first spelling throws,
            // the first address line is read instead.
            try
			{
                string address2 = null;
                bool tryAgain;
                try
				{
                    address2 = getField_String(entity, (string.Concat(addressFieldPrefix, "ADDRESS_LINE_2")));
                    tryAgain = string.IsNullOrEmpty(address2);
                    if (tryAgain)
                    {
                        try
                        {
                            address2 = getField_String(entity, (string.Concat(addressFieldPrefix, "ADDRESS_LINE2"))); //Try the other name of the second address line
                        }
                        catch { }
                    }
                }
				catch
                {
                    //if all else fails, try the first address line
                    address2 = getField_String(entity, (string.Concat(addressFieldPrefix, "ADDRESS_LINE_1")));
				}

                if (!string.IsNullOrWhiteSpace(address2) || includeBlankValues)
                {
                    addressBuilder.Append(address2);
                    addressBuilder.Append(lineSeparator);
                }
			}
            catch { }

            try
			{
                string district = getField_String(entity, string.Concat(addressFieldPrefix, "DISTRICT"));
                bool hasContents = !string.IsNullOrWhiteSpace(district) || includeBlankValues;
                if (hasContents)
                {
                    addressBuilder.Append(district);
                    addressBuilder.Append(lineSeparator);
                }
            }
            catch{ }
            
            try
			{
                string cityStateZip = getField_String(entity, string.Concat(addressFieldPrefix, "CITYSTATEZIP"));
                bool hasContents = !string.IsNullOrWhiteSpace(cityStateZip) || includeBlankValues;
                if (hasContents)
                {
                    addressBuilder.Append(cityStateZip);
                    addressBuilder.Append(lineSeparator);
                }
            }
            catch{ }

            // countryName is always returned, even when includeCountry is false, so callers can
            // use it separately.
            countryName = "";
            try
			{
                countryName = getField_String(entity, (string.Concat(addressFieldPrefix, "COUNTRY")));

                bool hasContents;
                hasContents = !string.IsNullOrWhiteSpace(countryName) || includeBlankValues;
                if (hasContents && includeCountry)
                {
                    addressBuilder.Append(countryName);
                    addressBuilder.Append(lineSeparator);
                }
            }
            catch{ }

            // Blank values are kept only on request. Otherwise trailing separators are trimmed:
            // "12 Main St,Springfield," becomes "12 Main St,Springfield".
            if (includeBlankValues)
                retVal = addressBuilder.ToString();
            else
                retVal = addressBuilder.ToString().TrimEnd(lineSeparator);

            return retVal;
        }

		/// <summary>
		/// If no user matches the logon, the record manager is left unchanged.
		/// </summary>
		public void setRecordManager(MutableEntity entity, string userLogon)
		{
			var authorUS = actfwk.Users.GetUser(userLogon);
			if (authorUS != null)
			{
				entity.SetRecordManager(authorUS);
			}
		}


		#endregion

		#region write methods ==================================


		/// <summary>
		/// Stage and Status on opportunities are set through their typed properties. A value of the
		/// wrong type is silently ignored.
		/// </summary>
		public void setField(MutableEntity entity, string fieldName, object value, string formatString = null)
		{
            bool isOpportunity;

            isOpportunity = entity is Opportunity;

            if (isOpportunity && fieldName == "Stage")
            {
                if (value is Stage)
                    ((Opportunity)entity).Stage = (Stage)value;
            }
            else if (isOpportunity && fieldName == "Status")
            {
                if (value is OpportunityStatus)
                    ((Opportunity)entity).Status = (OpportunityStatus)value;
            }
            else if (fieldName == "Manager" && value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                setRecordManager(entity, value.ToString());
            }
            else
            {
                setField(entity, getFieldDescriptor(entity, fieldName), value, formatString);
            }
        }

		/// <summary>
		/// Writes the value through the field descriptor; with a format string, a formattable value
		/// is written as that text.
		/// </summary>
		public void setField(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
		{
			fd.SetValue(entity, formatString != null && value is IFormattable formattable ? formattable.ToString(formatString, null) : value);
		}
		
		/// <summary>
		/// Sets a field with a value, and does not save the value if the value is blank. This should only be used on Entity types that allow blank values.
		/// </summary>
		public bool setField_IfValueNotBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
		{
			bool updated;

			if (value != null && !string.IsNullOrWhiteSpace(value.ToString()))
				updated = setField_IfDifferent(entity, this.getFieldDescriptor(fieldName), value, formatString);
			else
				updated = false;

			return updated;
		}

		/// <summary>
		/// Sets a field with a value, and does not save the value if the value is blank. This should only be used on Entity types that allow blank values.
		/// </summary>
		public bool setField_IfValueNotBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value)
		{
			bool hasValue;
			bool notBlank;
			bool updated;

			hasValue = value != null;
			notBlank = hasValue && !string.IsNullOrWhiteSpace(value.ToString());

			if (notBlank)
				updated = setField_IfDifferent(entity, fd, value);
			else
				updated = false;

			return updated;
		}

		public void setField_IfFieldBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
		{
			setField_IfFieldBlank(entity, this.getFieldDescriptor(entity, fieldName), value, formatString);
		}

		/// <summary>
		/// Blank means null or empty text, as returned by getField_String. It reports true after
		/// calling setField, without checking that the value took.
		/// </summary>
		public bool setField_IfFieldBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
		{
			//This method allows for updating values based on values that are EMPTY in the record. This is useful in a data migration where blank records are NOT supposed to be affected.
			bool currentValueIsBlank, updateSuccessful;
			string currentValue;
			currentValue = this.getField_String(entity, fd);
			currentValueIsBlank = string.IsNullOrEmpty(currentValue);
			if (currentValueIsBlank)
			{
				this.setField(entity, fd, value, formatString);
				updateSuccessful = true;
			}
			else
				updateSuccessful = false;
			return updateSuccessful;
		}

		/// <summary>
		/// With notBlank left true, null or whitespace values are never written, so a field cannot
		/// be cleared through this overload.
		/// </summary>
		public bool setField_IfDifferent(MutableEntity entity, string fieldname, object value, bool notBlank = true, string formatString = null)
		{
			bool updated;

			if (notBlank && (value == null || string.IsNullOrWhiteSpace(value.ToString())))
			{
				updated = false;
			}
			else
			{
				var fd = this.getFieldDescriptor(fieldname);
				bool isValidField = fd != null;

				if (isValidField)
					updated = setField_IfDifferent(entity, fd, value, formatString);
				else
					updated = false;
			}

			return updated;
		}

		/// <summary>
		/// Sets a field value when it differs from the current value.
		/// </summary>
		public bool setField_IfDifferent(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
		{
			bool updatedValue;

			string oldValue, newValue;
			oldValue = getField_String(entity, fd);

			if (value != null)
				newValue = value.ToString();
			else
				newValue = "";

			// The comparison is between texts and ignores case, so a change that only alters case
			// is not written. A formatted currency or date in the old value can also differ from
			// the raw new value, which makes a write happen.
			if (newValue.Equals(oldValue, StringComparison.InvariantCultureIgnoreCase))
			{
				updatedValue = false;
			}
			else
			{
				// The change is logged before it is written, so the log shows it even if setField
				// throws.
				Logging.WriteLine(fd.DisplayName + ": Setting from " + oldValue + " to " + newValue, null, true, false);
				setField(entity, fd, value, formatString);
				updatedValue = true;
			}

			return updatedValue;
		}

		/// <summary>
		/// Throws NullReferenceException if the field has no pick-list binding info.
		/// </summary>
		public bool isLimitList(MutableEntityFieldDescriptor FD)
		{
			IPickListControlSupport InstalledPickLists;
			PickListFieldBindingInfo BindingInfo;
			bool retVal;

                InstalledPickLists = actfwk.PickLists;
                BindingInfo = InstalledPickLists.GetPickListBindingInfo(FD);
                retVal = BindingInfo.IsLimitToList;
             
            return retVal;
		}
		#endregion

		#region New Methods ==================================

		/// <summary>
		/// Creates a new field descriptor. This does NOT save the field descriptor to the database..
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="fieldType">The fields data type.</param>
		/// <param name="allowBlank">True, if the field supports blank values. This should be false if this is a primary field.</param>
		/// <param name="isPrimaryField">True, if this field is to be considered a primary field.</param>
		/// <param name="generateHistory">True, if changes to this field will be tracked in the Adjustments table.</param>
		/// <returns>FieldDescriptor - A field descriptor object that is NOT yet saved to the database. Use the Save command to save the new field descriptor.</returns>
		private FieldDescriptor newFieldDescriptor(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
		{
			FieldDescriptor fd;

			fd = new FieldDescriptor(fieldName, fieldAlias, this.recordType, fieldType);
			fd.AllowEmpty = allowBlank;
			fd.IsPrimary = isPrimaryField;
			fd.IsTracked = generateHistory;
            return fd;
		}

		/// <summary>
		/// Adds a new field to ACT.
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="fieldType">The fields data type.</param>
		/// <param name="allowBlank">True, if the field supports blank values. This should be false if this is a primary field.</param>
		/// <param name="isPrimaryField">True, if this field is to be considered a primary field.</param>
		/// <param name="generateHistory">True, if changes to this field will be tracked in the Adjustments table.</param>
		/// <returns>void</returns>
		private void addField(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
		{
			FieldDescriptor fd = this.newFieldDescriptor(fieldName: fieldName, fieldAlias: fieldAlias, fieldType: fieldType, allowBlank: allowBlank, isPrimaryField: isPrimaryField, generateHistory: generateHistory);

			// The field is saved right away. newFieldDescriptor alone does not save it.
			actfwk.Fields.Save(fd); 
		}

		#endregion

		#region custom field functions ==================================


		/// <summary>
		/// Defines the values in a dropdown list available in ACT
		/// </summary>
		/// <param name="pickListName">The name of the Pick List in ACT that should be used.  If the Pick List exists, all items not in the list will be added to the existing items.</param>
		/// <param name="pickListDescription">The description of the new Pick List that's being created.</param>
		/// <param name="pickListItems">A list of items that will appear on the Pick List.</param>
		/// <returns>A Pick List attribute used when defining a field as a Pick List.</returns>
		public PickListAttribute newPickListAttribute(string pickListName, string pickListDescription, List<PickListItem> pickListItems)
		{

			PickListAttribute retVal = null; 
			if (pickListName != null && pickListName != string.Empty)
			{

				// Creates the pick list if it does not exist yet. The attribute that comes back
				// limits entry to the list and does not allow empty values.
				PickList pickList = this.ac.PickLists.getPickList(pickListName: pickListName, createIfBlank: true, description: pickListDescription, items: pickListItems, listType: PickListType.ListValues); 

				if (pickList != null)
				{
					retVal = new PickListAttribute(pickList: pickList, allowEmpty: false, autoAdd: false, limitEntryToList: true, showEmptyItem: false);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Adds a text field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="fieldLength">The number of characters this field can contain.</param>
		/// <param name="fieldType">The type of character field only: Default: FieldDataType.Character</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <param name="defaultValue">The default value of the field.</param>
		/// <param name="fieldMask">The field mask: '9'- Numeric, required. ‘A’ - Alpha, required ‘_’ - Numeric, optional.</param>
		/// <param name="dropdownList">The dropdown list that this text field should link to. If none exists, leave blank.</param>
		/// <returns>void</returns>
		public void addField_Character(string fieldName, int fieldLength, FieldDataType fieldType = FieldDataType.Character, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, string defaultValue = null, string fieldMask = null, PickListAttribute dropdownList = null)
		{
			string fieldAlias = fieldName;
			FieldDescriptor fd = this.newFieldDescriptor(fieldName: fieldName, fieldAlias: fieldAlias, fieldType: fieldType, allowBlank: allowBlank, isPrimaryField: isPrimaryField, generateHistory: generateHistory);

			// Only text types get a length, default, mask and pick list. Any other type is saved
			// with none of these.
			switch (fieldType)
			{
				case FieldDataType.Character:
				case FieldDataType.InitialCaps:
				case FieldDataType.Lowercase:
				case FieldDataType.Uppercase:
					{
						fd.Attributes[FieldProperty.Length] = new LengthAttribute(fieldLength);

						break;
					}
				default:
					{
						this.actfwk.Fields.Save(fd);
						return;
					}
			}

			fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
			fd.Attributes[FieldProperty.Mask] = new MaskAttribute(fieldMask);

			bool dropdownListPresent = dropdownList != null;
			if (dropdownListPresent)
			{
				fd.Attributes[FieldProperty.PickList] = dropdownList;
			}

			this.actfwk.Fields.Save(fd);
		}

		/// <summary>
		/// Adds a currency field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <param name="defaultValue">The default value of the field.</param>
		public void addField_Currency(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, decimal defaultValue = decimal.Zero)
		{
			// Precision is fixed at 16.2.
			this.addField_Decimal(
							fieldName: fieldName,
							fieldAlias: fieldName,
							fieldType: FieldDataType.Currency, 
							allowBlank: allowBlank,
							isPrimaryField: isPrimaryField,
							generateHistory: generateHistory,
							defaultValue: defaultValue,
							leftPrecision: 16,
							rightPrecision: 2,
							dropdownList: null
			);
		}

		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <returns>void</returns>
		public void addField_Date(string fieldname, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
		{
			this.addField(fieldName: fieldname, fieldAlias: fieldname, fieldType: FieldDataType.Date, allowBlank : allowBlank, isPrimaryField : isPrimaryField, generateHistory : generateHistory);
		}

		/// <summary>
		/// Add a date/time field to ACT.
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <returns>Void</returns>
		public void addField_DateTime(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
		{
			this.addField(fieldName: fieldName, fieldAlias: fieldName, fieldType: FieldDataType.DateTime, allowBlank: allowBlank, isPrimaryField: isPrimaryField, generateHistory: generateHistory);
		}

		/// <summary>
		/// Add a time field to ACT.
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <returns>void</returns>
		public void addField_Time(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
		{
			addField(fieldName, fieldName, FieldDataType.Time, allowBlank, isPrimaryField, generateHistory);
		}

		/// <summary>
		/// Adds a decimal field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="leftPrecision">The bounds of digits in the integer part of the decimal. Ex: For a value of '0000.00' The left precision would be 4.  A value of 999.00 would have a left precision of 3.</param>
		/// <param name="rightPrecision">The bounds of digits in the decimal part of the decimal. Ex: For a value of '000.0000' The right precision would be 4.  A value of 0.000 would have a right precision of 3.</param>
		public void addField_Decimal(string fieldName, int leftPrecision = 16, int rightPrecision = 9)
		{
			this.addField_Decimal(
							fieldName: fieldName,
							fieldAlias: fieldName,
							fieldType: FieldDataType.Number, 
							allowBlank: true, 
							isPrimaryField: false, 
							generateHistory: false,
							defaultValue: decimal.Zero,
							leftPrecision: leftPrecision,
							rightPrecision: rightPrecision,
							dropdownList: null
			);
		}

		/// <summary>
		/// Adds a decimal field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="fieldType">The decimal's field type: FieldDataType.Number or FieldDataType.Currency. Default: FieldDataType.Number</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <param name="defaultValue">The default value of the field.</param>
		/// <param name="leftPrecision">The bounds of digits in the integer part of the decimal. Ex: For a value of '0000.00' The left precision would be 4.  A value of 999.00 would have a left precision of 3.</param>
		/// <param name="rightPrecision">The bounds of digits in the decimal part of the decimal. Ex: For a value of '000.0000' The right precision would be 4.  A value of 0.000 would have a right precision of 3.</param>
		private void addField_Decimal(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory, decimal defaultValue, int leftPrecision, int rightPrecision, PickListAttribute dropdownList)
		{

			FieldDescriptor fd = this.newFieldDescriptor(
												fieldName: fieldName,
												fieldAlias: fieldAlias, 
												fieldType: fieldType, 
												allowBlank: allowBlank,
												isPrimaryField: isPrimaryField,
												generateHistory: generateHistory
			);

			// Only Number fields get precision, default and pick list. Currency and other types
			// are saved bare, so the currency default value is dropped.
			switch (fieldType)
			{
				case FieldDataType.Number:
					{

						fd.Attributes[FieldProperty.Precision] = new DecimalPrecisionAttribute(leftPrecision: leftPrecision, rightPrecision: rightPrecision);

						break;
					}
				default:
					{
						this.actfwk.Fields.Save(fd);
						return;
					}
			}

			fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);

			bool dropdownListPresent = dropdownList != null;
			if (dropdownListPresent)
			{
				fd.Attributes[FieldProperty.PickList] = dropdownList;
			}

			this.actfwk.Fields.Save(fd);
		}

		/// <summary>
		/// Adds a yes/no field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <returns>void</returns>
		public void addField_YesNo(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
		{
			this.addField_YesNo(fieldName: fieldName, fieldAlias: fieldName, allowBlank: allowBlank, isPrimaryField: isPrimaryField, generateHistory: generateHistory, defaultValue: defaultValue);
		}

		/// <summary>
		/// Adds a yes/no field to ACT
		/// </summary>
		/// <param name="fieldName">The name of the field.</param>
		/// <param name="allowBlank">True, if the field can be blank.</param>
		/// <param name="isPrimaryField">True, if this field should be considered a primary field.</param>
		/// <param name="generateHistory">True, if this field should track changes in the Adjustments table.</param>
		/// <returns>void</returns>
		private void addField_YesNo(string fieldName, string fieldAlias, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
		{
			FieldDescriptor fd = this.newFieldDescriptor(fieldName: fieldName, fieldAlias: fieldAlias, fieldType: FieldDataType.Boolean, allowBlank: allowBlank, isPrimaryField: isPrimaryField, generateHistory: generateHistory);
			fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
			this.actfwk.Fields.Save(fd);
		}

		#endregion

		public Accessor getAccessor_ForTeam(Team t)
		{
			return getAccessor_ForTeam(t.Name);
		}

		/// <summary>
		/// An accessor's name is formed as "&lt;AccessorType&gt;: &lt;Name&gt;" and compared
		/// exactly, with case, to TEAM_PREFIX followed by the team name. Accessor.Empty is returned
		/// when nothing matches.
		/// </summary>
		public Accessor getAccessor_ForTeam(string teamName)
		{
			Accessor retVal = Accessor.Empty;

			if (!string.IsNullOrEmpty(teamName))
			{
				 Accessor[] userAccessors = actfwk.Contacts.GetAccessors();
				 string targetAccessorName = ScriptFunctions.TEAM_PREFIX + teamName;
				 int i = 0;
                 bool accessorFound;
                 AccessorType accType;
                 while (i < userAccessors.Length)
				 {
					 accType = userAccessors[i].AccessorType;

					 string name = accType.ToString() + ": " + userAccessors[i].Name;

                     accessorFound = name == targetAccessorName;

					 if (accessorFound)
					 {
						retVal = userAccessors[i];
						break;
					 }

    				 i++;
				 }
            }

			return retVal;

		}

		public Accessor getAccessor_ForUser(User u)
		{
			return getAccessor_ForUser(u.DisplayName);
		}

		/// <summary>
		/// Matches on "&lt;AccessorType&gt;: &lt;Name&gt;" against USER_PREFIX followed by the user
		/// name, compared exactly. There is no guard for a blank name.
		/// </summary>
		public Accessor getAccessor_ForUser(string userName)
		{
			Accessor[] userAccessors = actfwk.Contacts.GetAccessors();
			string targetAccessorName = ScriptFunctions.USER_PREFIX + userName;
			int i = 0;
			Accessor retVal = Accessor.Empty;

			while (i < userAccessors.Length)
			{
				string name = userAccessors[i].AccessorType.ToString() + ": " + userAccessors[i].Name;

				if (name == targetAccessorName)
				{
					retVal = userAccessors[i];
					break;
				}

				i++;
			} //loop

			return retVal;

		}

		public Accessor getAccessor_ForUser_FromField(MutableEntity entity, string fieldName)
		{
			return getAccessorForUser_FromField(entity, getFieldDescriptor(fieldName));
		}

		/// <summary>
		/// A blank field, a user that cannot be found, or any error during the lookup all give
		/// Accessor.Empty.
		/// </summary>
		public Accessor getAccessorForUser_FromField(MutableEntity entity, MutableEntityFieldDescriptor fd)
		{
			Accessor a = Accessor.Empty;
            bool hasFieldDescriptor;
            hasFieldDescriptor = fd != null;
            if (hasFieldDescriptor)
            {
                string accessorName = getField_String(entity, fd);
                bool hasAccessor = accessorName != string.Empty;
                if (hasAccessor)
                {
                    try
                    {
                        User u = ac.Users.getUser(accessorName, null, true);
                        bool userIsFound = u != null;
                        if (userIsFound)
                            a = getAccessor_ForUser(u);
                    }
                    catch { }
                }
			} 

			return a;
		}

		/// <summary>
		/// Only null values count as missing; empty text passes. The return value is true when no
		/// fields are missing.
		/// </summary>
		public bool check_AllPrimaryFieldsHaveValues(MutableEntity entity, out List<string> emptyFields)
		{
			MutableEntityFieldDescriptor[] primaryFDs;

			object primaryFieldValue;
			MutableEntityFieldDescriptor PrimaryFD; 
			bool allHaveValues;

			emptyFields = new List<string>();

			primaryFDs = this.GetPrimaryFieldDescriptors();

			for (int i = 0; i < primaryFDs.Length; i++)
            {
                PrimaryFD = primaryFDs[i];
                primaryFieldValue = PrimaryFD.GetValue(entity);
				if (primaryFieldValue == null)
					emptyFields.Add(PrimaryFD.DisplayName);
			}

			allHaveValues = emptyFields.Count == 0;


			return allHaveValues;
		}

		/// <summary>
		/// Collects the IDs and loads the records again as contacts. IDs that are not contacts may
		/// be dropped by the framework's lookup.
		/// </summary>
		public ContactList ConvertToContactList(MutableEntityList meList)
		{
			List<Guid> ids;
			IEnumerator listEnumerator;
			MutableEntity entity;
			ContactList retVal;

			ids = new List<System.Guid>();
			listEnumerator = meList.GetEnumerator();
			try
			{
				while (listEnumerator.MoveNext())
				{
					entity = (MutableEntity) listEnumerator.Current;
					ids.Add(entity.ID);
				}
			}
			finally
			{
				// Disposes the enumerator if it supports IDisposable, matching what foreach does.
				IDisposable disp = listEnumerator as IDisposable;
				if (disp != null)
					disp.Dispose();
			}

			retVal = (ContactList) actfwk.Contacts.GetContactsByID(sortCriteria: null, ids: ids.ToArray());

			return retVal;
		}

        public CompanyList ConvertToCompanyList(MutableEntityList meList)
        {
            List<Guid> ids;
            IEnumerator en;
            MutableEntity comp;
            CompanyList retVal;
            
            ids = new List<Guid>();
			en = ((IEnumerable)meList).GetEnumerator();
			try
            {
                while (en.MoveNext())
                {
                    comp = (MutableEntity) en.Current;
                    ids.Add(comp.ID);
                }

			}
            finally
            {
                IDisposable disposable = en as IDisposable;
                disposable?.Dispose();
            }

            retVal = (CompanyList)actfwk.Companies.GetCompaniesByID(null, ids.ToArray());

            return retVal;
        }

        public GroupList ConvertToGroupList(MutableEntityList meList)
        {
            List<Guid> ids;
            IEnumerator listEnumerator;
            MutableEntity entity;
            GroupList retVal;

            ids = new List<Guid>();
            listEnumerator =  ((IEnumerable)meList).GetEnumerator();
			try
            {
                while (listEnumerator.MoveNext())
                {
                    entity = (MutableEntity) listEnumerator.Current;
                    ids.Add(entity.ID);
                }
            }
            finally
            {
                IDisposable disposable = listEnumerator as IDisposable;
				disposable?.Dispose();
            }
            retVal = actfwk.Groups.GetGroupsByID(null, ids.ToArray());

            return retVal;
        }

        public OpportunityList ConvertToOpportunityList(MutableEntityList meList)
        {
            List<Guid> ids;
            IEnumerator listEnumerator;
            MutableEntity entity;
            OpportunityList retVal;
            
			ids = new List<Guid>();
			listEnumerator = meList.GetEnumerator();
			
			try
			{
				while (listEnumerator.MoveNext())
				{
					entity = (MutableEntity) listEnumerator.Current;
					ids.Add(entity.ID);
				}
			}
			finally
			{
				IDisposable disp = listEnumerator as IDisposable;
				if (disp != null)
					disp.Dispose();
			}

			retVal = actfwk.Opportunities.GetOpportunitiesByID(sortCriteria: null, ids: ids.ToArray());

            return retVal;
        }

    }
}
