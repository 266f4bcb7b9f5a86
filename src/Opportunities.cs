/*
 * Wraps Act framework access for opportunities and their products: reading and writing product
 * custom fields, creating products linked to an opportunity, the eight opportunity user fields,
 * status text, process and stage lookup, and details notes. Name-based field methods first resolve
 * a descriptor, either by display name or by "Table.Column" text, and then call the descriptor
 * overload. That overload reads or writes through GetValue or SetValue and converts by the field's
 * ACTFieldType. Descriptor, process and stage lookups throw when nothing matches. The field
 * getters turn a null product or descriptor into an empty string, zero or a given default, false,
 * null or DateTime.MinValue. The set methods do not call Update; only new_OpportunityProduct (when
 * given an opportunity), add_OpportunityProduct and AddDetailsNote call Update.
 */
using System;
using System.ComponentModel;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.ComponentModel;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using Act.Shared.Collections;
using Act.Framework.Tasks;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using System.Windows.Forms;
using System.Data;
using Act.Framework.Entities;
using Act.Framework.Notes;
using Act.Framework.Lookups;
using Act.Framework.Phones;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Timer = System.Windows.Forms.Timer;
using Application = System.Windows.Forms.Application;

namespace IxviVex
{
    /// <summary>
    /// Works on the opportunity record type and keeps no state of its own beyond one constant.
    /// Every method goes through actfwk, ac or the inherited getFieldDescriptor.
    /// </summary>
    public class Opportunities : MutableEntities
    {
        /// <summary>
        /// Bare line feed that getProductField_StringHTML replaces only when the text contains no
        /// Environment.NewLine sequence.
        /// </summary>
        public const string NEW_LINE_BREAK = "\n";

        /// <summary>
        /// Passes RecordType.Opportunities to the base constructor; nothing else is set up here.
        /// </summary>
        public Opportunities(ActLibrary actLibrary) : base(actLibrary, RecordType.Opportunities)
        {
        }

        #region Func - TotalDiscount

        /// <summary>
        /// Sums, over the opportunity's products, the amount taken off each line: (Price -
        /// DiscountPrice) * Quantity. For example, a line priced 100 with DiscountPrice 80 and
        /// Quantity 3 adds 60, and a second line priced 50 with DiscountPrice 50 adds 0, giving 60.
        /// A null opportunity, or one without products, yields 0.
        /// </summary>
        public decimal TotalDiscount(Opportunity opportunity)
        {
            decimal result = default;

            // The null-conditional calls let a null opportunity or a null product list fall
            // through to the zero result instead of throwing. The cast of null picks the
            // GetProducts overload taking SortCriteria[] and asks for no sort order.
            CustomEntityList<OpportunityProduct> products = opportunity?.GetProducts((SortCriteria[])null);
            if (products?.Count > 0)
            {
                foreach (OpportunityProduct o in
                    products)
                {
                    result = result + (o.Price - o.DiscountPrice) * o.Quantity;
                }
            }
            return result;
        }
        #endregion
        #region Func - getOpportunity

        /// <summary>
        /// Queries by the single ID and returns element 0 of GetOpportunitiesByID's result; the
        /// null first argument is passed through as given.
        /// </summary>
        public Opportunity getOppportunity(Guid _ID)
        {
            return actfwk.Opportunities.GetOpportunitiesByID(null, _ID)[0];
        }
        #endregion
        #region Func - getProduct

        /// <summary>
        /// Direct pass-through to actfwk.Products by product name; getProductByItemNumber below
        /// does the same by item number.
        /// </summary>
        public Product getProduct(String _Name)
        {
            return actfwk.Products.GetProductByName(_Name);
        }
        #endregion
        #region Func - getProductByItemNumber

        public Product getProductByItemNumber(String _ItemNumber)
        {
            return actfwk.Products.GetProductByItemNumber(_ItemNumber);
        }
        #endregion
        #region Func - getOpportunityProductFieldDescriptor

        /// <summary>
        /// Resolves a field of the opportunity-product entity from either form of name: the exact
        /// "Table.Column" text, or the display name compared without regard to case. Descriptors
        /// are checked in the order GetFieldDescriptors returns them, and for each one the column
        /// reference is tried before the display name. The first descriptor that matches either way
        /// wins. Unlike getSuperProductFieldDescriptor, errors inside the search are rethrown with
        /// the field name instead of being swallowed.
        /// </summary>
        public CustomEntityFieldDescriptor getOpportunityProductFieldDescriptor(String _FieldName)
        {

            try
            {
                DBFieldDescriptor[] fields = actfwk.Products.OpportunityProductManager.GetFieldDescriptors();

                for (int ix = 0; ix < fields.Length; ix++)
                {
                    DBFieldDescriptor field = fields[ix];

                    // This comparison is case-sensitive. For a descriptor with TableName "TBL" and
                    // ColumnName "COL", only "TBL.COL" matches here, not "tbl.col".
                    bool bColRefMatch = _FieldName == $"{field.TableName}.{field.ColumnName}";

                    if (bColRefMatch)
                    {
                        // The cast throws if the matching descriptor is not a
                        // CustomEntityFieldDescriptor; the catch below passes that error on.
                        return (CustomEntityFieldDescriptor)field;
                    }

                    // Both sides are lowered with the current culture, so "unit cost" matches a
                    // display name "Unit Cost". Descriptors without a display name are skipped by
                    // this test.
                    bool bFieldMatch = field.DisplayName != null && _FieldName.ToLower() == field.DisplayName.ToLower();

                    if (bFieldMatch)
                    {
                        return (CustomEntityFieldDescriptor)field;
                    }
                }
            }
            catch (Exception ex)
            {
                // The original error is kept as the inner exception, so callers see the field name
                // and can still reach the underlying failure.
                throw new Exception($"Field {_FieldName} could not be looked up: {ex.Message}", ex);
            }

            // Reached when no descriptor matches.
            throw new Exception($"Field {_FieldName} not found.");
        }
        #endregion
        #region Func - getProductFieldDescriptor

        /// <summary>
        /// Alias that looks product fields up only by display name, through
        /// getSuperProductFieldDescriptor.
        /// </summary>
        public CustomEntityFieldDescriptor getProductFieldDescriptor(String _FieldName)
        {
            return getSuperProductFieldDescriptor(_FieldName);
        }
        #endregion
        #region Func - getSuperProductFieldDescriptor

        /// <summary>
        /// Finds a product custom field by display name, ignoring case, among the descriptors from
        /// GetCustomEntityFieldDescriptors; the first match in that order is returned. Any
        /// exception raised while fetching or scanning the descriptors is discarded. As a result,
        /// every failure surfaces as the same not-found exception, with no inner error.
        /// </summary>
        public CustomEntityFieldDescriptor getSuperProductFieldDescriptor(String _FieldName)
        {
            try
            {
                CustomEntityFieldDescriptor[] fields = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();

                for (int ix = 0; ix < fields.Length; ix++)
                {
                    CustomEntityFieldDescriptor field = fields[ix];
                    if (field.DisplayName != null && _FieldName.ToLower() == field.DisplayName.ToLower())
                    {
                        return field;
                    }
                }
            }
            catch
            {

            }

            // Reached both when no descriptor matches and when the search threw. This method
            // therefore never returns null, and callers such as setProductField and the name-based
            // getters always receive a real descriptor or an exception.
            throw new Exception($"Could not find a field by the name {_FieldName}.");

        }
        #endregion
        #region Func - getProductFieldDescriptor_ByColumnName

        /// <summary>
        /// Finds a product custom field by its exact "Table.Column" text. The comparison is
        /// case-sensitive and display names are not consulted. As in
        /// getSuperProductFieldDescriptor, any error during the search is dropped and reported as
        /// not found.
        /// </summary>
        public CustomEntityFieldDescriptor getProductFieldDescriptor_ByColumnName(String _FieldName)
        {

            try
            {
                CustomEntityFieldDescriptor[] fields = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();

                for (int ix = 0; ix < fields.Length; ix++)
                {
                    CustomEntityFieldDescriptor field = fields[ix];
                    if (_FieldName == $"{field.TableName}.{field.ColumnName}")
                    {
                        return field;
                    }
                }
            }
            catch
            {
            }

            throw new Exception($"Could not find a field by the name {_FieldName}.");

        }
        #endregion
        #region Func - getField_DateTime

        /// <summary>
        /// Resolves the name with the inherited getFieldDescriptor rather than the product
        /// descriptor lookups above, then reads through the descriptor overload below.
        /// </summary>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, String _FieldName)
        {
            //find the custom entity field
            MutableEntityFieldDescriptor field = getFieldDescriptor(_FieldName);
            return getProductField_DateTime(_OppProduct, field);
        }
        /// <summary>
        /// Returns the field as a DateTime. A stored DateTime is returned as is, and a string is
        /// parsed with DateTime.TryParse under the current culture. A null product or descriptor, a
        /// null or DBNull value, an unparsable string or any other type all give DateTime.MinValue.
        /// </summary>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, MutableEntityFieldDescriptor _FieldDescriptor)
        {
            DateTime result;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object value = _FieldDescriptor.GetValue(_OppProduct);
                if (value != DBNull.Value &&
                    value != null && value.GetType() == typeof(DateTime))
                {
                    result = (DateTime)value;
                }
                else if (value != null && (value.GetType() == typeof(string)))
                {
                    // Parsing failure falls back to MinValue rather than throwing, so text such as
                    // "n/a" reads the same as an empty field.
                    DateTime parsedDate;
                    if (DateTime.TryParse(value.ToString(), out parsedDate))
                    {
                        result = parsedDate;
                    }
                    else
                    {
                        result = DateTime.MinValue;
                    }
                }
                else
                {
                    result = DateTime.MinValue;
                }

            }
            else result = DateTime.MinValue;
            return result;
        }
        #endregion
        #region Func - getProductField_String

        /// <summary>
        /// Formats a product field for display, found by "Table.Column" or display name through
        /// getOpportunityProductFieldDescriptor, which throws for an unknown name. Null and DBNull
        /// both become an empty string. Date and AnnualEvent values holding a DateTime use the
        /// current culture's short date or, with _LongDateFormat, long date. Currency decimals get
        /// group separators and two decimals, and everything else uses ToString. A null product
        /// returns an empty string before any lookup, so an unknown name is only reported when a
        /// product is given.
        /// </summary>
        public String getProductField_String(OpportunityProduct _OppProduct, String _FieldName, bool _LongDateFormat = false)
        {
            string result;
            if (_OppProduct != null)
            {
                CustomEntityFieldDescriptor fd = getOpportunityProductFieldDescriptor(_FieldName);

                _FieldName = fd.DisplayName;

                // The descriptor is never null here because the lookup throws instead.
                // getProductField therefore returns the stored object, which may be DBNull.
                object value = getProductField(_OppProduct, fd);

                if (value != DBNull.Value)
                {

                    if (value == null)
                    {
                        result = "";
                    }
                    else if ((fd.ACTFieldType == FieldDataType.Date || fd.ACTFieldType == FieldDataType.AnnualEvent) && value.GetType() == typeof(DateTime))
                    {
                        DateTime date;
                        // With _LongDateFormat set, the date is written in the long date format.
                        if (_LongDateFormat)
                        {
                            date = (DateTime)value;
                            result = date.ToLongDateString();
                        }
                        else
                        {
                            date = (DateTime)value;
                            result = date.ToShortDateString();
                        }

                    }
                    else if (fd.ACTFieldType == FieldDataType.Currency && value.GetType() == typeof(decimal))
                    {
                        // 1234567.5 becomes "1,234,567.50" under a culture with comma grouping and
                        // a period decimal mark; the actual separators come from the current
                        // culture.
                        result = ((decimal)value).ToString("#,##,0.00");
                    }
                    else result = value.ToString();
                }
                else
                {
                    result = "";
                }
            }
            else
            {
                result = String.Empty;
            }
            return result;
        }

        #endregion
        #region Func - getField_StringHTML
        /// <summary>
        /// Returns the same text as the descriptor-based getProductField_String, with line breaks
        /// turned into "&lt;br&gt;". Only one kind of break is replaced per call:
        /// Environment.NewLine if the text contains it anywhere, otherwise bare "\n". On Windows,
        /// both "a\r\nb" and "a\nb" give "a&lt;br&gt;b". Null or empty text is returned unchanged.
        /// </summary>
        public String getProductField_StringHTML(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            String result = getProductField_String(_OppProduct, _FieldDescriptor, _StringFormat);
            bool hasText = !string.IsNullOrEmpty(result);
            if (hasText)
            {
                if (result.Contains(Environment.NewLine))
                {
                    result = result.Replace(Environment.NewLine, "<br>");
                }
                else if (result.Contains(NEW_LINE_BREAK))
                {
                    result = result.Replace(NEW_LINE_BREAK, "<br>");
                }
            }
            return result;
        }
        #endregion

        #region Func - getField_String

        /// <summary>
        /// Formats a field by descriptor for display, and a null descriptor or product gives an
        /// empty string. DateTime values are formatted by field type under the current culture:
        /// Date and AnnualEvent as short date, Time as short time, and DateTime with the default
        /// full ToString. Currency decimals use the grouped two-decimal pattern. Any other
        /// non-null, non-DBNull value uses ToString, and null or DBNull gives an empty string.
        /// </summary>
        public String getProductField_String(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            String result;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object value = this.getProductField(_OppProduct, _FieldDescriptor);
                // The checks run in order, and each needs both the field type and a DateTime or
                // decimal value. A Date field holding a string therefore falls through to the
                // plain ToString branch.
                if (value != null && (_FieldDescriptor.ACTFieldType == FieldDataType.Date ||
                    _FieldDescriptor.ACTFieldType == FieldDataType.AnnualEvent) &&
                    value.GetType() == typeof(System.DateTime))
                {
                    result = ((DateTime)value).ToShortDateString();
                }
                else if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Time && value is DateTime)
                {
                    result = ((DateTime)value).ToShortTimeString();
                }
                else if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.DateTime && value is DateTime)
                {
                    result = ((DateTime)value).ToString();
                }
                else if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Currency &&
                    value.GetType() == typeof(decimal))
                {
                    result = ((decimal)value).ToString("#,##,0.00");
                }
                else if (value != DBNull.Value && value != null)
                {
                    result = value.ToString();
                }
                else
                {
                    result = String.Empty;
                }
            }
            else result = String.Empty;
            return result;
        }
        #endregion

        #region Func - getField

        /// <summary>
        /// Used by getProductField_String and the defaulted getProductField_Decimal to read raw
        /// values. Returns the stored object unchanged, which may be DBNull, or null when the
        /// product or descriptor is null.
        /// </summary>
        public object getProductField(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            object prop;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                prop = _FieldDescriptor.GetValue(_OppProduct);
            }
            else
            {
                prop = null;
            }
            return prop;
        }

        #endregion
        #region Func - getField_IntN

        /// <summary>
        /// Resolves the name by display name through getProductFieldDescriptor, which throws for an
        /// unknown name, then converts with the descriptor overload.
        /// </summary>
        public int? getProductField_IntN(OpportunityProduct oppProduct, String fieldName)
        {
            return this.getProductField_IntN(oppProduct, this.getProductFieldDescriptor(fieldName));
        }
        /// <summary>
        /// Reads a field as a nullable int. A Number field holding an int returns it. A Currency or
        /// Decimal field holding a decimal is rounded by Convert.ToInt32, which rounds halves to
        /// even, so 2.5 gives 2 and 3.5 gives 4. A null product or descriptor, a null value or
        /// DBNull gives null.
        /// </summary>
        public int? getProductField_IntN(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            int? result;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object value = _FieldDescriptor.GetValue(_OppProduct);
                if (value != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Number && value is int)
                    {
                        return new int?((int)value);
                    }

                    if ((_FieldDescriptor.ACTFieldType == FieldDataType.Currency || _FieldDescriptor.ACTFieldType == FieldDataType.Decimal) && value is decimal)
                    {
                        return new int?(Convert.ToInt32(value));
                    }
                }
                // Any value not handled above is unboxed directly as int. This succeeds only for a
                // boxed int, such as an int in a field of another type; a boxed decimal in a
                // Number field, or a string, throws InvalidCastException.
                result = ((value != DBNull.Value && value != null) ? new int?((int)value) : default);
            }
            else result = default;
            return result;
        }
        #endregion

        #region Func - getDecimal

        /// <summary>
        /// Looks the field up by display name, throwing when it is unknown. Reads with the
        /// two-argument descriptor overload, so an empty value or a null product gives 0.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, String _FieldName)
        {
            CustomEntityFieldDescriptor fieldDescriptor = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, fieldDescriptor);
        }

        /// <summary>
        /// The decimal from the descriptor overload converts implicitly to decimal?, so the result
        /// always has a value; an empty field reads as 0, not null.
        /// </summary>
        public decimal? getProductField_DecimalN(OpportunityProduct _OppProduct, String _FieldName)
        {
            CustomEntityFieldDescriptor fieldDescriptor = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, fieldDescriptor);
        }
        #endregion
        #region Func - getDecimal

        /// <summary>
        /// Reads by display name with a fallback. The default is used only when the product is
        /// null, since the lookup throws rather than returning a null descriptor. A null or DBNull
        /// field value still gives 0, not the default.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, String _FieldName, decimal _DefaultValue)
        {
            CustomEntityFieldDescriptor fieldDescriptor = this.getProductFieldDescriptor(_FieldName);
            decimal? fieldValue = this.getProductField_Decimal(_OppProduct, fieldDescriptor, _DefaultValue);

            return fieldValue == null ? _DefaultValue : fieldValue.Value;
        }

        /// <summary>
        /// Returns a Decimal or Currency field's decimal as is, and gives 0 for DBNull or null. A
        /// null product or descriptor gives _DefaultValue. A non-null value of another type reaches
        /// the direct unbox to decimal, which throws InvalidCastException unless the value is
        /// already a boxed decimal; a boxed int in a Number field, for example, throws.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, decimal _DefaultValue)
        {
            decimal result;

            object value;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                value = this.getProductField(_OppProduct, _FieldDescriptor);
                if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Decimal && value is decimal)
                {
                    result = (decimal)value;
                }
                else if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Currency && value is decimal)
                {
                    result = Convert.ToDecimal(value);
                }
                else if (value == DBNull.Value) result = decimal.Zero;
                else if (value != null) result = (decimal)value;
                else result = decimal.Zero;
            }
            else result = _DefaultValue;
            return result;
        }
        #endregion

        #region Func - getDecimal
        /// <summary>
        /// Applies the same conversion as the defaulted overload, but reads through GetValue
        /// directly and gives 0 when the product or descriptor is null.
        /// </summary>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            decimal result;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object value = _FieldDescriptor.GetValue(_OppProduct);
                if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Decimal && value is decimal) result = (decimal)value;
                else if (value != null && _FieldDescriptor.ACTFieldType == FieldDataType.Currency && value is decimal) result = Convert.ToDecimal(value);
                else if (value == DBNull.Value) result = Decimal.Zero;
                else if (value != null) result = (decimal)value;
                else result = decimal.Zero;
            }
            else result = Decimal.Zero;
            return result;
        }
        #endregion

        #region Func - getProductField_Boolean

        /// <summary>
        /// Reads a Yes/No field by display name. A null or empty name returns false without any
        /// lookup, and an unknown name throws from getProductFieldDescriptor. A YesNo field holding
        /// a bool returns it. Any other value is judged by Boolean.TryParse on its text: "True" or
        /// " false " parse, ignoring case and surrounding spaces. "1", "-1", "Yes", DBNull (whose
        /// text is empty) and null all give false.
        /// </summary>
        public bool getProductField_Bool(OpportunityProduct _OppProduct, String _FieldName)
        {
            bool retVal;
            if (!String.IsNullOrEmpty(_FieldName))
            {
                CustomEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
                // fd is never null here because the lookup throws first. This guard matters for a
                // null product, which yields false.
                var value = fd == null || _OppProduct == null ? null : fd.GetValue(_OppProduct);

                if (value == null) retVal = false;
                else if (fd.ACTFieldType == FieldDataType.YesNo && value is bool) retVal = (bool)value;
                else retVal = Boolean.TryParse(value.ToString(), out bool result) && result;
            }
            else retVal = false;
            return retVal;
        }

        /// <summary>
        /// Descriptor version with the same conversion rules; a null product or descriptor returns
        /// false directly.
        /// </summary>
        public bool getProductField_Bool(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            bool result;
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object value = _FieldDescriptor.GetValue(_OppProduct);
                if (value == null) result = false;
                else if (_FieldDescriptor.ACTFieldType == FieldDataType.YesNo && value is bool) result = (bool)value;
                else result = Boolean.TryParse(value.ToString(), out bool result2) && result2;
            }
            else return false;
            return result;
        }
        #endregion

        #region Func - getProductField_Int

        /// <summary>
        /// Retrieves a product custom entity field value of type int.  If the 
        /// value doesn't exist then it returns the default value.
        /// </summary>
        public int getProductField_Int(OpportunityProduct oppProduct, String fieldname, int defaultValue)
        {
            // The string overload of getProductField_IntN throws for an unknown field name. The
            // default therefore covers empty values and a null product, not missing fields.
            int? intN = this.getProductField_IntN(oppProduct, fieldname);

            return intN.HasValue == false ? defaultValue : intN.Value;

        }

        /// <summary>
        /// Falls back to _DefaultValue only when getProductField_IntN yields null. A value it
        /// cannot unbox still throws.
        /// </summary>
        public int getProductField_Int(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, int _DefaultValue)
        {
            int? intN = this.getProductField_IntN(_OppProduct, _FieldDescriptor);

            return intN.HasValue == false ? _DefaultValue : intN.Value;

        }
        #endregion

        #region Proc - setFieldAsPath

        /// <summary>
        /// Writes a product field named by display name. "Responsible Salesperson" is handled apart
        /// from custom fields: a non-empty value is looked up as a user and, when found, made the
        /// product's record manager, while an unknown user changes nothing. Every other name is
        /// resolved with getSuperProductFieldDescriptor and written through setField, with null
        /// written as an empty string. Any error is rethrown with the field name and the original
        /// message.
        /// </summary>
        public void setProductField(OpportunityProduct _Product, String _FieldName, Object _FieldValue)
        {
            try
            {
                // The match is exact and case-sensitive. A null or empty value for this name skips
                // the user branch and goes on to the descriptor lookup.
                bool bUserField = _FieldName == "Responsible Salesperson";

                if (bUserField && _FieldValue != null && !String.IsNullOrEmpty(_FieldValue.ToString()))
                {
                    User u = ac.Users.getUser(null, _FieldValue.ToString(), false);
                    if (u != null)
                    {
                        _Product.SetRecordManager(u);
                    }
                    return;
                }

                // getSuperProductFieldDescriptor throws rather than returning null, so an unknown
                // name ends in the catch below.
                CustomEntityFieldDescriptor fd = getSuperProductFieldDescriptor(_FieldName);
                if (fd != null)
                {
                    if (_FieldValue != null)
                    {
                        this.setField(_Product, fd, _FieldValue);
                    }
                    else
                    {
                        this.setField(_Product, fd, "");
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("There was an issue setting a product field.  Field name: " + _FieldName + ".  " + ex.Message);
            }
        }
        #endregion
        #region Proc - setField

        /// <summary>
        /// Descriptor version of setProductField. A null descriptor is ignored and null is written
        /// as an empty string. The Responsible Salesperson case is left to setField, which checks
        /// the descriptor's display name.
        /// </summary>
        public void setProductField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, Object _FieldValue)
        {
            try
            {
                if (_FieldDescriptor != null)
                {
                    if (_FieldValue != null)
                    {
                        setField(_Product, _FieldDescriptor, _FieldValue);
                    }
                    else
                    {
                        setField(_Product, _FieldDescriptor, "");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("There was an issue setting the product field.  {0}", ex.Message));
            }
        }

        /// <summary>
        /// Converts a value to what the field's ACTFieldType expects and writes it with SetValue. A
        /// null descriptor is ignored, and a null value or one with empty text clears the field
        /// with an empty string. A descriptor displayed as "Responsible Salesperson" sets the
        /// record manager instead. Other branches cover Yes/No, the four text types, Number,
        /// Currency/Decimal, dates and Phone, and anything else is written as its text. A
        /// FormatException from non-numeric text in a numeric field reaches the caller; date errors
        /// are wrapped with the field name.
        /// </summary>
        public void setField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, Object _FieldValue)
        {
            if (_FieldDescriptor == null)
            {
                return;
            }
            // Clearing happens before any type check, so Yes/No and numeric fields also receive ""
            // here rather than false or 0.
            if (_FieldValue == null || _FieldValue.ToString() == string.Empty)
            {
                _FieldDescriptor.SetValue(_Product, "");
                return;
            }

            string stringValue = _FieldValue.ToString();
            // The user is looked up by the value's text, and no field is written; when no user is
            // found nothing changes.
            if (_FieldDescriptor.DisplayName == "Responsible Salesperson")
            {
                User user = ac.Users.getUser(null, stringValue, false);
                if (user != null)
                {
                    _Product.SetRecordManager(user);
                }
                return;
            }
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.YesNo)
            {
                // True is stored for any case of "true" (TryParse allows surrounding spaces) and
                // for "-1". Every other text, such as "1" or "yes", stores false rather than
                // failing.
                if (bool.TryParse(stringValue, out bool result))
                {
                    _FieldDescriptor.SetValue(_Product, result);
                }
                else if (stringValue.ToLower() == "-1")
                {
                    _FieldDescriptor.SetValue(_Product, true);
                }
                else _FieldDescriptor.SetValue(_Product, false);
            }
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.Character ||
                _FieldDescriptor.ACTFieldType == FieldDataType.InitialCaps ||
                _FieldDescriptor.ACTFieldType == FieldDataType.Lowercase ||
                _FieldDescriptor.ACTFieldType == FieldDataType.Uppercase)
            {
                // Text is cut to the size declared by the descriptor's StringSizeAttribute, so
                // with a size of 10, "ABCDEFGHIJKL" is stored as "ABCDEFGHIJ". The branch requires
                // the descriptor to carry that attribute.
                var s = (StringSizeAttribute)_FieldDescriptor.Attributes[typeof(StringSizeAttribute)];
                if (s.Size < stringValue.Length)
                {
                    _FieldDescriptor.SetValue(_Product, stringValue.Substring(0, s.Size));
                }
                else
                {
                    _FieldDescriptor.SetValue(_Product, stringValue);
                }
            }
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.Number)
            {
                if (stringValue == "")
                {
                    _FieldDescriptor.SetValue(_Product, "");
                    return;
                }

                // Only a boxed Int32 is passed through unchanged. Longs, decimals, doubles and
                // strings go through the decimal parse below.
                if (typeof(Int32) == _FieldValue.GetType())
                {
                    if ((int)_FieldValue == int.MinValue || (int)_FieldValue == int.MaxValue)
                    {
                        //Annoying hack due to header prop returning MinValue
                        _FieldDescriptor.SetValue(_Product, "");
                    }
                    else
                    {
                        _FieldDescriptor.SetValue(_Product, _FieldValue);
                    }
                }
                else
                {
                    // Non-int values are parsed from their text after trailing "%" signs are
                    // removed, then cast to int, which drops the fraction toward zero: "42.9%"
                    // becomes 42 and "-3.7" becomes -3. Parsing follows the current culture and
                    // throws FormatException for non-numeric text.
                    _FieldDescriptor.SetValue(_Product, (int)Convert.ToDecimal(stringValue.TrimEnd('%')));
                }
            }
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.Currency || _FieldDescriptor.ACTFieldType == FieldDataType.Decimal)
            {
                if (stringValue == "")
                {
                    _FieldDescriptor.SetValue(_Product, "");
                    return;
                }

                // decimal values are stored unchanged, doubles are converted, and anything else is
                // parsed from its text.
                if (typeof(decimal) == _FieldValue.GetType())
                {
                    _FieldDescriptor.SetValue(_Product, _FieldValue);
                }
                else if (typeof(double) == _FieldValue.GetType())
                {
                    // Convert.ToDecimal on a double keeps at most 15 significant digits, so the
                    // stored value can differ in the last places from the double's exact binary
                    // value.
                    _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(_FieldValue));
                }
                else
                {
                    // "%" signs are removed, so "12.50%" is stored as 12.50.
                    var value = stringValue.Replace("%", "").TrimEnd('%');
                    _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(value));
                }
            }
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.Date ||
                _FieldDescriptor.ACTFieldType == FieldDataType.DateTime ||
                _FieldDescriptor.ACTFieldType == FieldDataType.AnnualEvent)
            {
                // Any failure while converting or writing a date is passed on to the caller.
                try
                {
                    // A DateTime is stored as given unless it equals DateTime.MinValue. That value
                    // is not caught by the double or decimal tests, so it falls to the text
                    // branch, where its string form goes to ac.parseDate.
                    if (typeof(DateTime) == _FieldValue.GetType() && (DateTime)_FieldValue != DateTime.MinValue)
                    {
                        _FieldDescriptor.SetValue(_Product, _FieldValue);
                    }
                    else if (_FieldValue is double)
                    {
                        // double and decimal values are read as OLE Automation dates: whole days
                        // from the OLE epoch plus a day fraction, so 2.25 means two days and six
                        // hours past the epoch. FromOADate throws for values outside its range,
                        // and the catch wraps that error.
                        _FieldDescriptor.SetValue(_Product, DateTime.FromOADate((double)_FieldValue));
                    }
                    else if (_FieldValue is decimal)
                    {
                        _FieldDescriptor.SetValue(_Product, DateTime.FromOADate(Convert.ToDouble((decimal)_FieldValue)));
                    }
                    else
                    {
                        // Other values are parsed from their text by ac.parseDate. When that
                        // yields no value, the field is cleared with an empty string rather than
                        // failing.
                        DateTime? dateValue = ac.parseDate(stringValue);
                        if (dateValue.HasValue)
                        {
                            _FieldDescriptor.SetValue(_Product, dateValue.Value);
                        }
                        else
                        {
                            _FieldDescriptor.SetValue(_Product, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Could not set the date field {_FieldDescriptor.DisplayName}: {ex.Message}", ex);
                }
            }

            #region Phone
            else if (_FieldDescriptor.ACTFieldType == FieldDataType.Phone)
            {
                // Phone fields are written through a PhoneNumberFieldDescriptor fetched by
                // "Table.Column". The text first goes to ac.formatPhone together with the country
                // name the phone manager reports for this product.
                PhoneNumberFieldDescriptor phoneNumberFieldDescriptor = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(_FieldDescriptor.TableName + "." + _FieldDescriptor.ColumnName);
                phoneNumberFieldDescriptor.SetValue(_Product, ac.formatPhone(stringValue, actfwk.PhoneManager.CountryNameFromEntity(_Product), false));
            }
            #endregion
            else
            {
                // All remaining field types receive the raw text, with no length or format
                // handling in this branch.
                _FieldDescriptor.SetValue(_Product, stringValue);
            }
        }

        #endregion

        #region Func - newOpportunityProduct

        /// <summary>
        /// Creates a new opportunity product, attached to the opportunity when one is given.
        /// </summary>
        public OpportunityProduct new_OpportunityProduct(String _Name, decimal _Cost, decimal _Price, decimal _Quantity, Opportunity opportunity = null)
        {
            // Convenience form that passes an empty item number and a zero discount.
            return this.new_OpportunityProduct(_Name, "", _Cost, _Price, _Quantity, 0, opportunity);
        }
        /// <summary>
        /// Creates the product through the opportunity product manager and fills in name, item
        /// number, cost, price, quantity and discount. Update is called only when an opportunity is
        /// given, after the product is linked to it. Otherwise the product is returned without
        /// Update, and linking and saving are left to the caller, as add_OpportunityProduct does.
        /// </summary>
        public OpportunityProduct new_OpportunityProduct(String _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount, Opportunity opportunity = null)
        {
            OpportunityProduct product = actfwk.Products.OpportunityProductManager.CreateCustomEntity();
            product.Name = _Name;
            product.ItemNumber = _ItemNumber;
            product.Cost = _Cost;
            product.Price = _Price;
            product.Quantity = _Quantity;
            product.Discount = _Discount;
            if (opportunity != null)
            {
                // SetOpportunities takes a list, so the single opportunity is wrapped by
                // GetOpportunityAsOpportunityList.
                product.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                product.Update();
            }
            return product;
        }
        #endregion
        #region Func - add_OpportunityProduct

        /// <summary>
        /// Forwards with an empty item number to the retrying overload below.
        /// </summary>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            return this.add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity);
        }

        /// <summary>
        /// Creates and links a product, retrying on failure, with at most five attempts. Each of
        /// the first four failures shows a modal error box and tries again. The fifth shows a
        /// second box and leaves the loop, so the method returns null. MessageBox.Show blocks until
        /// it is dismissed, so each failed attempt waits for the user.
        /// </summary>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, String _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            OpportunityProduct result = null;
            int tries = 0;
            while (true)
            {
                try
                {
                    // Calls the seven-argument overload with a discount of 0; success leaves the
                    // loop with the product.
                    result = this.add_OpportunityProduct(_Opp, _Name, _ItemNumber, _Cost, _Price, _Quantity, 0);
                    break;
                }
                catch (Exception ex)
                {
                    tries++;
                    if (tries < 5)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("There was an issue creating a printer.  {0}", ex.Message), "Link To RalleFen", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        continue;
                    }
                    System.Windows.Forms.MessageBox.Show(string.Format("An issue occurred while attempting to create a printer.  {0}", ex.Message), "Structure", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    break;
                }
            }
            return result;
        }
        #endregion
        #region Func - add_OpportunityProduct

        /// <summary>
        /// Forwards with an empty item number. Unlike the six-argument form, this path has no retry
        /// or message boxes, so errors reach the caller.
        /// </summary>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            return
                this.add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity, _Discount);
        }

        /// <summary>
        /// Builds the product with new_OpportunityProduct and no opportunity, so no Update happens
        /// there. The item number, opportunity link and discount are then set, and a single Update
        /// saves the product. The item number and discount are set here because that
        /// new_OpportunityProduct overload fills them with "" and 0.
        /// </summary>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, String _Name, String _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            OpportunityProduct op = null;

            op = this.new_OpportunityProduct(_Name, _Cost, _Price, _Quantity);
            op.ItemNumber = _ItemNumber;
            op.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opp));
            op.Discount = _Discount;
            op?.Update();

            return op;
        }
        #endregion

        #region Func - getUserFieldValue

        /// <summary>
        /// Maps a user field number to the opportunity's User1 to User8 properties. Any number
        /// outside 1 to 8 gives null, which the typed getters below turn into their default value.
        /// </summary>
        private Object getUserFieldValue(Opportunity _Opportunity, int _UserFieldNumber)
        {
            Object userValue;

            switch (_UserFieldNumber)
            {
                case 1:
                    userValue = _Opportunity.User1;
                    break;
                case 2:
                    userValue = _Opportunity.User2;
                    break;
                case 3:
                    userValue = _Opportunity.User3;
                    break;
                case 4:
                    userValue = _Opportunity.User4;
                    break;
                case 5:
                    userValue = _Opportunity.User5;
                    break;
                case 6:
                    userValue = _Opportunity.User6;
                    break;
                case 7:
                    userValue = _Opportunity.User7;
                    break;
                case 8:
                    userValue = _Opportunity.User8;
                    break;
                default:
                    userValue = null;
                    break;
            }

            return userValue;

        }
        #endregion
        #region Func - getField_Decimal

        /// <summary>
        /// Returns the user field only when it holds a boxed decimal. Anything else, including a
        /// number stored as the string "12.5" or a boxed int, gives 0, as does an out-of-range
        /// field number.
        /// </summary>
        public decimal getUserField_Decimal(Opportunity _Opportunity, int _UserFieldNumber)
        {
            decimal result;
            Object userValue = this.getUserFieldValue(_Opportunity, _UserFieldNumber);

            if (userValue != null && userValue.GetType() == typeof(decimal))
            {
                result = (decimal)userValue;
            }
            else
            {
                result = 0;
            }

            return result;
        }
        #endregion


        #region UserField

        /// <summary>
        /// Returns a DateTime user field directly, or parses a string with DateTime.TryParse under
        /// the current culture. Null, an out-of-range number, an unparsable string or any other
        /// type gives DateTime.MinValue.
        /// </summary>
        public DateTime getUserField_DateTime(Opportunity _Opportunity, int _UserFieldNumber)
        {
            DateTime result;
            Object userValue = this.getUserFieldValue(_Opportunity, _UserFieldNumber);

            if (userValue == null)
            {
                result = DateTime.MinValue;
            }
            else if (userValue.GetType() == typeof(DateTime))
            {
                result = (DateTime)userValue;
            }
            else if (userValue != null && userValue.GetType() == typeof(string))
            {
                DateTime parsedDate;
                if (DateTime.TryParse(userValue.ToString(), out parsedDate))
                {
                    result = parsedDate;
                }
                else
                {
                    result = DateTime.MinValue;
                }
            }
            else
            {
                result = DateTime.MinValue;
            }

            return result;
        }


        /// <summary>
        /// Writes the value to User1 to User8 by number without conversion, and ignores numbers
        /// outside 1 to 8. The opportunity is not updated here.
        /// </summary>
        public void setUserField(Opportunity _Opportunity, int _UserFieldNumber, object _FieldValue)
        {
            switch (_UserFieldNumber)
            {
                case 1:
                    _Opportunity.User1 = _FieldValue;
                    break;
                case 2:
                    _Opportunity.User2 = _FieldValue;
                    break;
                case 3:
                    _Opportunity.User3 = _FieldValue;
                    break;
                case 4:
                    _Opportunity.User4 = _FieldValue;
                    break;
                case 5:
                    _Opportunity.User5 = _FieldValue;
                    break;
                case 6:
                    _Opportunity.User6 = _FieldValue;
                    break;
                case 7:
                    _Opportunity.User7 = _FieldValue;
                    break;
                case 8:
                    _Opportunity.User8 = _FieldValue;
                    break;
                default:
                    return;
            }
        }
        #endregion

        #region Func - StatusNumberToString

        /// <summary>
        /// Maps a numeric status to text: 0 and 1 give "Active", 2 gives "Dead", 3 gives
        /// "Archived", and any other number gives an empty string. The texts match the keys
        /// GetOpportunityStatus accepts, so 2 maps on to OpportunityStatus.Lost. "Won" has no
        /// number here.
        /// </summary>
        public string StatusNumberToString(int statusNumber)
        {
            string result;
            switch (statusNumber)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    {
                        if (statusNumber != 0)
                        {
                            switch (statusNumber)
                            {
                                case 2:
                                    result = "Dead";
                                    break;
                                case 3:
                                    result = "Archived";
                                    break;
                                default:
                                    result = "Active";
                                    break;
                            }
                        }
                        else
                        {
                            result = "Active";
                        }

                        break;
                    }
                default:
                    result = "";
                    break;
            }
            return result;
        }
        #endregion


        #region Func - getOpportunitiesEditedAfter

        /// <summary>
        /// Finds opportunities whose "Audit.Edited" field is later than the given time. The time is
        /// passed as text from DateTime.ToString, so its format follows the current culture.
        /// Returns null when getFieldDescriptor gives no descriptor for the field.
        /// </summary>
        public OpportunityList getOpportunitiesEditedAfter(DateTime _EditDate)
        {
            MutableEntityFieldDescriptor field = getFieldDescriptor("Audit.Edited");

            if (field != null)
            {
                Criteria[] criteriaArray = new Criteria[1] { new Criteria(LogicalOperator.And, (byte)0, (byte)0, actfwk.Lookups.GetCriteriaColumn(field), OperatorEnum.GreaterThan, _EditDate.ToString()) };


                // GetOpportunities(null) returns the matches without sort criteria, unlike
                // getOpportunitiesByField.
                return actfwk.Lookups.LookupOpportunitiesReplace(criteriaArray).GetOpportunities(null);
            }
            else
            {
                return null;
            }
        }
        #endregion
        #region Func - getOpportunitiesByField

        /// <summary>
        /// Get opportunities with a specific value of any field.
        /// </summary>
        /// <param name="_SearchFieldName">The name of the field to get opportunities for.  The name of the field is the display name.</param>
        public OpportunityList getOpportunitiesByField(string _SearchFieldName, object _SearchValue)
        {
            // The name goes through the inherited getFieldDescriptor; a null descriptor makes the
            // overload below return null.
            MutableEntityFieldDescriptor field = getFieldDescriptor(_SearchFieldName);
            return this.getOpportunitiesByField(field, _SearchValue);
        }

        /// <summary>
        /// Builds one Equal criterion on the field and returns the matching opportunities sorted by
        /// creation date, oldest first. The search value is passed as given, not converted to text,
        /// and a null field returns null.
        /// </summary>
        public OpportunityList getOpportunitiesByField(MutableEntityFieldDescriptor _SearchField, object _SearchValue)
        {
            if (_SearchField != null)
            {

                Criteria[] criteriaArray = new Criteria[1] { new Criteria(LogicalOperator.And, (byte)0, (byte)0, actfwk.Lookups.GetCriteriaColumn(_SearchField), OperatorEnum.Equal, _SearchValue) };

                return actfwk.Lookups.LookupOpportunitiesReplace(criteriaArray).GetOpportunities(SortByCreateDate);
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Func - SortByField

        /// <summary>
        /// Builds a one-element ascending sort on the named field, using the descriptor from
        /// getFieldDescriptor without a null check.
        /// </summary>
        public SortCriteria[] SortByField(String _FieldName)
        {
            return new SortCriteria[1] { new SortCriteria(getFieldDescriptor(_FieldName), ListSortDirection.Ascending) };
        }
        #endregion
        #region Func - SortByCreateDate

        /// <summary>
        /// A property that builds a fresh one-element array on every read, sorting by
        /// "Audit.Created" ascending; getOpportunitiesByField uses it.
        /// </summary>
        public SortCriteria[] SortByCreateDate
        {
            get => new SortCriteria[1] { new SortCriteria(getFieldDescriptor("Audit.Created"), ListSortDirection.Ascending) };
        }
        #endregion

        #region Func - getContact

        /// <summary>
        /// Returns the first linked contact in the ac.Contacts.SortBy_ContactName order, or null
        /// when the list is null or empty.
        /// </summary>
        public Contact getContact(Opportunity _Opportunity)
        {

            ContactList contacts;
            Contact result;
            contacts = _Opportunity.GetContacts(ac.Contacts.SortBy_ContactName);

            if (contacts != null)
            {
                if (contacts.Count > 0)
                {
                    result = contacts[0];
                    return result;
                }
            }
            result = null;
            return result;
        }
        #endregion
        #region Func - getCompany

        /// <summary>
        /// Returns the first linked company in the ac.Companies.SortBy_CompanyName order, or null
        /// when the list is null or empty.
        /// </summary>
        public Company getCompany(Opportunity _Opportunity)
        {
            CompanyList companies = _Opportunity.GetCompanies(ac.Companies.SortBy_CompanyName);
            Company result;
            if (companies != null)
            {
                if (companies.Count > 0)
                {
                    result = companies[0];
                    return result;
                }
            }
            result = null;
            return result;
        }
        #endregion

        #region Func - GetProcess

        /// <summary>
        /// Searches the stage manager's active processes for one whose trimmed name equals
        /// processName. The argument itself is not trimmed and the comparison is case-sensitive: a
        /// process named " Sales " matches "Sales", but "Sales " or "sales" does not. Throws when
        /// no active process matches.
        /// </summary>
        public Process GetProcess(string processName)
        {
            Process[] activeProcesses = actfwk.StageManager.ActiveProcesses;
            for (int ix = 0; ix < activeProcesses.Length; ix++)
            {
                Process process = activeProcesses[ix];
                if (process.Name.Trim() == processName)
                {
                    return process;
                }
            }
            throw new Exception($"Could not get a process for the name: {processName}");
        }
        #endregion

        #region Func - GetStage
        /// <summary>
        /// Uses the process/stage name.
        /// The name should be in the format of: Process Name/Stage Name.
        /// </summary>
        /// <param name="processStageNames"></param>
        /// <returns></returns>
        public Stage GetStage(string processStageNames)
        {
            Stage result;
            // Splits "Process/Stage" on '/'. Text without a slash returns null, and only the first
            // two parts are used, so "A/B/C" looks up stage "B" in process "A". Spaces around the
            // slash stay part of the names.
            var splitProcessAndStage = processStageNames.Split('/');
            var exists = splitProcessAndStage.Length > 1;
            if (exists == false)
            {
                result = null;
                return result;
            }
            // An unknown process or stage throws from the overloads below rather than returning
            // null.
            result = this.GetStage(splitProcessAndStage[0], (splitProcessAndStage)[1]);
            return result;
        }
        /// <summary>
        /// Resolves the process by name, throwing if it is absent, then the stage by name within
        /// it.
        /// </summary>
        public Stage GetStage(string processName, string stageName)
        {
            Process process = this.GetProcess(processName);

            Stage result = this.GetStage(process, stageName);

            return result;
        }
        /// <summary>
        /// Returns the first stage whose name equals stageName exactly, case-sensitive and
        /// untrimmed, and throws when none does.
        /// </summary>
        public Stage GetStage(Process process, string stageName)
        {
            Stage[] stages = process.Stages;
            for (int i = 0; i < stages.Length; i++)
            {
                Stage stage = stages[i];
                if (stage.Name == stageName)
                {
                    return stage;
                }
            }
            throw new Exception($"Canjt get a stage by name: {process.Name} {stageName}");
        }
        /// <summary>
        /// Resolves the process by name, throwing if it is absent, then the stage by its Number.
        /// </summary>
        public Stage GetStage(string processName, int stageNumber)
        {
            Process process = GetProcess(processName);
            Stage result = this.GetStage(process, stageNumber);
            return result;
        }
        /// <summary>
        /// Matches on Stage.Number rather than array position, so a stage number need not equal its
        /// index in process.Stages. Throws when no stage has that number.
        /// </summary>
        public Stage GetStage(Process process, int stageNumber)
        {
            Stage[] stages = process.Stages;
            for (int i = 0; i < stages.Length; i++)
            {
                Stage stage = stages[i];
                if (stage.Number == stageNumber)
                {
                    return stage;
                }
            }
            throw new Exception($"Can't find stage Name: {process.Name} {stageNumber}");
        }

        #endregion

        #region Func - GetOpportunityStatus

        /// <summary>
        /// Maps status text to OpportunityStatus: "Dead" to Lost, "Won" to Won, "Archived" to
        /// Inactive, and "Active", null or any other text to Open. Matching is exact and
        /// case-sensitive, so "dead" gives Open.
        /// </summary>
        public OpportunityStatus GetOpportunityStatus(String statusString)
        {
            OpportunityStatus result;
            switch (statusString)
            {
                case "Dead":
                    result = OpportunityStatus.Lost;
                    break;
                case "Won":
                    result = OpportunityStatus.Won;
                    break;
                case "Archived":
                    result = OpportunityStatus.Inactive;
                    break;
                case "Active":
                    result = OpportunityStatus.Open;
                    break;
                default:
                    result = OpportunityStatus.Open;
                    break;
            }
            return result;
        }
        #endregion

        #region Func - GetDetailsText

        /// <summary>
        /// Returns the plain text of the first note GetNotes returns for the opportunity, with
        /// notes sorted by create date ascending so the oldest comes first. Returns an empty string
        /// when there are none.
        /// </summary>
        public string GetDetailsText(Opportunity opportunity)
        {
            var noteSortCriteria = new NoteSortCriteria[]
            {
                new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDate), ListSortDirection.Ascending)
            };


            NoteList detailsNotes = null;

            string result;

            detailsNotes = (NoteList)this.actfwk.Notes.GetNotes(noteSortCriteria, opportunity, null, false);
            if (detailsNotes != null && detailsNotes.Count != 0)
            {
                // The note's text is passed through Converters.ToPlainText before it is returned.
                result = Converters.ToPlainText(detailsNotes[0].NoteText);
            }
            else
            {
                result = String.Empty;
            }
            return result;
        }

        /// <summary>
        /// Runs the same query as GetDetailsText but returns the oldest note object itself, or null
        /// when there is none.
        /// </summary>
        public Note GetDetailsNote(Opportunity opportunity)
        {
            var noteSortCriteria = new NoteSortCriteria[]
            {
                new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDate), ListSortDirection.Ascending)
            };


            NoteList detailsNotes = null;

            Note result;

            detailsNotes = (NoteList)this.actfwk.Notes.GetNotes(noteSortCriteria, opportunity, null, false);
            if (detailsNotes != null && detailsNotes.Count != 0)
            {
                result = detailsNotes[0];
            }
            else
            {
                result = null;
            }

            return result;
        }

        #endregion

        #region Proc - AddDetailsNote

        /// <summary>
        /// Creates a read-only details note attached to the opportunity and saves it with Update. A
        /// missing time defaults to DateTime.Now, the local clock at the moment of the call.
        /// </summary>
        public void AddDetailsNote(Opportunity opportunity, string noteDetails, DateTime? noteDateTime = default)
        {
            if (noteDateTime is null)
            {
                noteDateTime = System.DateTime.Now;
            }

            // CreateNote takes opportunities as a list, so the single opportunity is wrapped
            // first.
            OpportunityList opportunityList = this.actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity);

            var noteType = new NoteType(SystemNoteType.ReadOnlyDetails);

            // The current user's ID is passed for both user arguments of CreateNote.
            var note = this.actfwk.Notes.CreateNote(noteType, noteDetails, noteDateTime.Value, false, null, null, null, opportunityList, null, this.actfwk.CurrentUser.ID, this.actfwk.CurrentUser.ID);

            note.Update();
        }
        #endregion
    }
}
