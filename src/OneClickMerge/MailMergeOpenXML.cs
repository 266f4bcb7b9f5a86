/*
 * Turns mail-merge field codes into text taken from Act records. ExtractActField splits a field
 * code that starts with one of two prefixes into a record type and a field name, and those two
 * values match the first two parameters of processFIELD. processFIELD uses the record type to
 * choose a record from a MergingRecords bundle and reads the named field through the ActLibrary.
 * For custom types it instead computes values such as freight, subtotals, tax amounts or today's
 * date. The constructor looks up the freight field descriptor once, and every calculation that
 * includes freight shares it.
 */
using System;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Opportunities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Act.Framework.MutableEntities;

namespace IxviVex.OneClickMerge {
    class MailMergeOpenXML {
        /// <summary>
        /// Act library wrapper, used to read record fields and opportunity fields.
        /// </summary>
        private ActLibrary al;
        /// <summary>
        /// Length of actfield_prefix, used by Substring to drop the prefix from a field code.
        /// </summary>
        private int actfield_trim_index;
        /// <summary>
        /// Length of customfield_prefix, used the same way for custom field codes.
        /// </summary>
        private int customfield_trim_index;
        private string actfield_prefix;
        private string customfield_prefix;
        /// <summary>
        /// Descriptor for the opportunity field "amt_freight", or null when the constructor's
        /// lookup threw; GetFreight then returns zero.
        /// </summary>
        MutableEntityFieldDescriptor fdFreight;

        /// <summary>
        /// Sets both prefixes before their lengths are taken, so the trim indices always match the
        /// prefixes.
        /// </summary>
        public MailMergeOpenXML(ActLibrary actLibrary) {
            al = actLibrary;
            customfield_prefix = "MAIL MERGE CUSTOM:";
            actfield_prefix = "MAIL MERGE ACT:";

            actfield_trim_index = actfield_prefix.Length;
            customfield_trim_index = customfield_prefix.Length;

            // Any exception from the lookup is swallowed, so a database without the freight field
            // still builds the object and merges with zero freight.
            try {
                fdFreight = al.Opportunities.getFieldDescriptor("amt_freight");
            } catch {
                fdFreight = null;
            }
        }

        /// <summary>
        /// Parses codes of the form prefix, record type, semicolon, field name, then a space. For
        /// example, "MAIL MERGE ACT:CONTACT;FIRSTNAME \* MERGEFORMAT" gives "CONTACT" and
        /// "FIRSTNAME" and returns true. The prefix match is case-sensitive.
        /// </summary>
        public bool ExtractActField(string WORD_FIELDCODE, out string RECORD_TYPE, out string ACTDB_FIELDNAME) {
            bool found = false;
            string so;

            // Outputs start as null, so callers see null for any part that was not parsed.
            RECORD_TYPE = null;
            ACTDB_FIELDNAME = null;

            if (string.IsNullOrWhiteSpace(WORD_FIELDCODE)) return found;

            if (WORD_FIELDCODE.Contains(";")) {
                // The two prefixes share no common start, so at most one of these branches
                // matches.
                if (WORD_FIELDCODE.StartsWith(actfield_prefix)) {
                    so = WORD_FIELDCODE.Substring(actfield_trim_index);
                    int n = so.IndexOf(";");

                    if (n > -1) {
                        RECORD_TYPE = so.Substring(0, n);
                        // m is the first space anywhere after the prefix. A space before the
                        // semicolon, as in "MAIL MERGE ACT: CONTACT;X ", makes m less than n, and
                        // nothing is found.
                        int m = so.IndexOf(' ');

                        // A field name with no space after it is rejected, so "MAIL MERGE
                        // ACT:CONTACT;FIRSTNAME" returns false even though RECORD_TYPE was already
                        // set.
                        if (m > -1 && m > n) {
                            // The field name is the text strictly between the semicolon and that
                            // space, so its length is m - n - 1.
                            ACTDB_FIELDNAME = so.Substring(n + 1, m - n - 1);
                            found = true;
                        }
                    }
                } else if (WORD_FIELDCODE.StartsWith(customfield_prefix)) {
                    so = WORD_FIELDCODE.Substring(customfield_trim_index);
                    int n = so.IndexOf(";");
                    if (n > -1) {
                        RECORD_TYPE = so.Substring(0, n);
                        int m = so.IndexOf(' ');
                        if (m > -1 && m > n) {
                            ACTDB_FIELDNAME = so.Substring(n + 1, m - n - 1);
                            found = true;
                        }
                    }
                }
            } else if (WORD_FIELDCODE.StartsWith(actfield_prefix)) {
                string s1 = WORD_FIELDCODE.Substring(actfield_trim_index);
                int k = s1.IndexOf(";");
                if (k > -1) s1 = s1.Substring(0, s1.Length - (s1.Length - k));

                int n = s1.IndexOf(";");
                if (n > -1) {
                    RECORD_TYPE = s1.Substring(0, n);

                    int m = s1.IndexOf(' ');
                    if (m > -1 && m > n) {
                        ACTDB_FIELDNAME = s1.Substring(n + 1, m - n - 1);
                        found = true;
                    }
                }
            } else if (WORD_FIELDCODE.StartsWith(customfield_prefix)) {
                string s1 = WORD_FIELDCODE.Substring(customfield_trim_index);
                int n, m;

                n = s1.IndexOf(";");
                if (n > -1) {
                    RECORD_TYPE = s1.Substring(0, n);

                    m = s1.IndexOf(' ');
                    if (m > -1 && m > n) {
                        ACTDB_FIELDNAME = s1.Substring(n + 1, m - n - 1);
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Returns "" for a null record. Otherwise it asks the library for the field as a string,
        /// passing null and "" as the last two arguments.
        /// </summary>
        private string GetActFieldValue(MutableEntity actRecord, string actFieldname) {
            string s = "";
            if (actRecord != null) {
                s = al.MutableEntities.getField_String(actRecord, actFieldname, null, "");
            }
            return s;
        }

        /// <summary>
        /// Maps a fixed set of alias names to computed strings. Money values are formatted with
        /// "C2", the current culture's currency format with two decimals. Any unknown alias gives
        /// null. The product parameter is not read here.
        /// </summary>
        private string GetCustomFieldValue(MergingRecords ocm, string customFieldname,
           OpportunityProduct product = null) {
            const string CONST_ALIAS_FREIGHT = "mail_merge_total_freight";
            const string CONST_ALIAS_SUBTOTAL = "mail_merge_opportunity_subtotal";
            const string CONST_ALIAS_SUBTOTAL_TAX = "mail_merge_opportunity_subtotal_tax";
            const string CONST_ALIAS_TOTAL_WITH_TAX = "mail_merge_total_with_tax";
            const string CONST_ALIAS_OPPORTUNITY_TOTAL_TAX = "mail_merge_opportunity_total_tax";
            const string CONST_ALIAS_TAX_AMOUNT = "mail_merge_tax_amount";
            const string CONST_ALIAS_OPPORTUNITY_TOTAL = "mail_merge_opportunity_total";
            const string CONST_ALIAS_NET_TOTAL = "mail_merge_net_total";
            const string CONST_ALIAS_INCLUDED_TAX = "mail_merge_included_tax";
            const string CONST_ALIAS_OPPORTUNITY_INCLUDED_TAX = "mail_merge_opportunity_included_tax";
            const string CONST_ALIAS_TAX_LABEL = "mail_merge_tax_label";
            const string CONST_ALIAS_TAX_NAME = "mail_merge_tax_name";
            const string CONST_ALIAS_TAX_RATE = "mail_merge_tax_rate";
            const string CONST_ALIAS_TAX_TYPE = "mail_merge_tax_type";
            const string CONST_ALIAS_TAX_DESCRIPTION = "mail_merge_tax_description";
            const string CONST_ALIAS_DOCDATE = "mail_merge_doc_date";

            string s = null;
            decimal decValue = 0;

            switch (customFieldname) {
                case CONST_ALIAS_OPPORTUNITY_TOTAL_TAX:
                // The tax is charged on products plus freight. With a ProductTotal of 1000,
                // freight of 50 and a rate of 20, 1050 * 0.20 gives 210.00.
                case CONST_ALIAS_TAX_AMOUNT: {
                        if ((ocm.opportunity != null) && ocm.tax_percent != null) {
                            decValue = ocm.opportunity.ProductTotal + this.GetFreight(ocm.opportunity);
                            s = (decValue * (ocm.tax_percent.Value / 100)).ToString("C2");
                        }

                        break;
                    }
                case CONST_ALIAS_TAX_LABEL:
                case CONST_ALIAS_TAX_NAME:
                case CONST_ALIAS_TAX_RATE:
                case CONST_ALIAS_TAX_TYPE:
                case CONST_ALIAS_TAX_DESCRIPTION: {
                        // A zero or null rate leaves the label null, so no "0%" label is printed.
                        // Otherwise the result is tax_type, a space, the rate and a percent sign.
                        if (ocm.tax_percent != null && ocm.tax_percent.Value != 0) {
                            s = ocm.tax_type + " " + ocm.tax_percent.ToString() + "%";
                        }

                        break;
                    }
                case CONST_ALIAS_FREIGHT: {
                        if (ocm.opportunity != null) {
                            // Freight alone. It is zero when the descriptor is missing.
                            s = GetFreight(ocm.opportunity).ToString("C2");
                        }

                        break;
                    }
                case CONST_ALIAS_SUBTOTAL: {
                        if (ocm.opportunity != null) {
                            // Products plus freight before tax. This case does not need a tax
                            // rate.
                            decValue = ocm.opportunity.ProductTotal + GetFreight(ocm.opportunity);
                            s = decValue.ToString("C2");
                        }

                        break;
                    }
                case CONST_ALIAS_SUBTOTAL_TAX:
                case CONST_ALIAS_TOTAL_WITH_TAX: {
                        if ((ocm.opportunity != null) && ocm.tax_percent != null) {
                            var subtotal = ocm.opportunity.ProductTotal + GetFreight(ocm.opportunity);
                            // Adds the tax on top. With the same numbers, 1050 * 1.20 gives
                            // 1260.00.
                            decValue = subtotal * ((100 + ocm.tax_percent.Value) / 100);
                            s = decValue.ToString("C2");
                        }

                        break;
                    }
                case CONST_ALIAS_INCLUDED_TAX:
                case CONST_ALIAS_OPPORTUNITY_INCLUDED_TAX: {
                        if ((ocm.opportunity != null) && ocm.tax_percent != null) {
                            var totalPrice = ocm.opportunity.ProductTotal + this.GetFreight(ocm.opportunity);
                            // Here the total is treated as already including tax. 1050 / 1.20
                            // gives 875, so the included tax is 1050 - 875 = 175.00.
                            decimal netPrice = totalPrice / (1 + ocm.tax_percent.Value / 100);
                            decValue = totalPrice - netPrice;
                            s = decValue.ToString("C2");
                        }

                        break;
                    }
                case CONST_ALIAS_OPPORTUNITY_TOTAL:
                case CONST_ALIAS_NET_TOTAL: {
                        if ((ocm.opportunity != null) && ocm.tax_percent != null) {
                            // product price + freight cost (+ taxes)
                            var totalPrice = ocm.opportunity.ProductTotal + this.GetFreight(ocm.opportunity);
                            // Net amount with tax taken out of the total. With the same numbers it
                            // is 875.00.
                            decValue = totalPrice / (1 + ocm.tax_percent.Value / 100);
                            s = decValue.ToString("C2");
                        }

                        break;
                    }

                case CONST_ALIAS_DOCDATE: {
                        // The local date in the current culture's short date format, independent
                        // of any record.
                        s = DateTime.Today.ToShortDateString();
                        break;
                    }

                // Unknown aliases give null rather than "". processFIELD passes this null through
                // for custom types.
                default: {
                        s = null;
                        break;
                    }
            }

            return s;
        }

        /// <summary>
        /// Returns zero when the freight descriptor or the opportunity is null, so every total can
        /// add freight without checking first.
        /// </summary>
        private decimal GetFreight(Opportunity OPPORTUNITY) {
            decimal d;

            if (fdFreight != null && OPPORTUNITY != null) {
                d = al.Opportunities.getField_Decimal(OPPORTUNITY, fdFreight);
            } else {
                d = decimal.Zero;
            }
            return d;
        }

        /// <summary>
        /// Every path returns true, so callers learn nothing from the return value. fieldValue
        /// holds the outcome: "" for a blank field name, an unknown record type, a missing record
        /// or any exception, and possibly null for a custom alias.
        /// </summary>
        public bool processFIELD(string mergeRecordType, string mergeFieldName, MergingRecords ocm, out string fieldValue) {
            fieldValue = null;

            if (string.IsNullOrWhiteSpace(mergeFieldName)) {
                fieldValue = "";
                return true;
            }

            try {
                // ToUpper makes the match case-insensitive, so "contact" also matches. A null
                // record type throws here and is caught below, giving "".
                string RECORD_TYPE = mergeRecordType.ToUpper();

                switch (RECORD_TYPE) {
                    case "MYRECORD": {
                            if (ocm.myRecord != null) {
                                fieldValue = GetActFieldValue(ocm.myRecord, mergeFieldName);
                                return true;
                            }
                            break;
                        }
                    case "CONTACT":
                    case "CONTACT2": {
                            if (ocm.contact != null) {
                                fieldValue = GetActFieldValue(ocm.contact, mergeFieldName);
                                return true;
                            }
                            break;
                        }
                    case "COMPANY":
                    case "COMPANY2": {
                            if (ocm.company != null) {
                                fieldValue = GetActFieldValue(ocm.company, mergeFieldName);
                                return true;
                            }
                            break;
                        }
                    case "GROUP":
                    case "GROUP2": {
                            if (ocm.group != null) {
                                fieldValue = GetActFieldValue(ocm.group, mergeFieldName);
                                return true;
                            }
                            break;
                        }
                    case "OPPORTUNITY":
                    case "OPPORTUNITY2": {
                            if (ocm.opportunity != null) {
                                fieldValue = GetActFieldValue(ocm.opportunity, mergeFieldName);
                                return true;
                            }
                            break;
                        }
                    // Custom types always return here, even when the alias is unknown, so the
                    // fallback "" below is never used for them.
                    case "CUSTOM":
                    case "CUSTOM2":
                    case "CUSTOM3": {
                            fieldValue = GetCustomFieldValue(ocm, mergeFieldName, null);
                            return true;
                        }
                }
            } catch {
                fieldValue = "";
                return true;
            }

            // Reached when a named record is null or the record type is not recognised.
            fieldValue = "";
            return true;
        }
    }
}
