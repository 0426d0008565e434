/*
 * Reads and rewrites the ExtraInfo text stored with a snapshot. That text is a JSON object whose
 * property names are the ExtraInfoType values Comments, YorktownReport, YorktownReportMaster and
 * YorktownReportChildren. Each Extract or Contains method parses the text and looks up one
 * property, catching any exception and returning a fallback value instead. Each Replace method
 * parses the current text, removes that one property, adds the new value and serializes the object
 * back, so the other properties survive. For the children list, the new value is added only when
 * it is non-empty. Text that does not parse as a JSON object is handled as a plain comment.
 */
using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public static class ExtraInfoTypeHelper
    {
        #region comments extraction and replacement


        /// <summary>
        /// Empty text gives empty and null gives null. JSON object text gives the lookup's result
        /// for Comments. Anything that fails to parse as a JSON object, such as the plain text
        /// "checked ok", is returned unchanged as the comment itself.
        /// </summary>
        public static string ExtractComment(string snapshotComments)
        {
            if (snapshotComments == "")
                return "";

            if (snapshotComments == null)
                return null;

            var ret = "";
            try
            {
                var commentsJson = snapshotComments == "" ? null : JObject.Parse(snapshotComments);
                if (commentsJson != null)
                    ret = JSONHelper.FindChildString(commentsJson, ExtraInfoType.Comments.ToString());
            }
            catch (Exception e)
            {
                ret = snapshotComments;
            }
            return ret;
        }

        /// <summary>
        /// If the current text does not parse, extraInfo stays the fresh empty object, so the
        /// result holds only the new comment. For {"YorktownReport":"r"} and "hi" the result is
        /// {"YorktownReport":"r","Comments":"hi"}.
        /// </summary>
        public static string ReplaceComment(string currentjson, string commentText)
        {
            var extraInfo = new JObject();
            if (!string.IsNullOrEmpty(currentjson))
            {
                try
                {
                    extraInfo = JObject.Parse(currentjson);
                    // Removing first keeps the Add below from throwing, because JObject.Add
                    // rejects a property name that already exists.
                    extraInfo.Remove(ExtraInfoType.Comments.ToString());
                }
                catch (Exception e)
                {
                }
            }
            extraInfo.Add(ExtraInfoType.Comments.ToString(),commentText);
            return JsonConvert.SerializeObject(extraInfo);
        }
        #endregion
        /// <summary>
        /// checks if the field ContainsYorktownReport strucuture is valid and will contain a report.
        /// </summary>
        public static bool ContainsYorktownReportChildInfo(string snapshotComments)
        {
            if (string.IsNullOrEmpty(snapshotComments))
                return false;

            bool ret = false;
            try
            {
                // Only text that starts with a brace directly followed by a quote is parsed.
                // Leading spaces, "{}" or a plain comment give false without reaching
                // JObject.Parse.
                var commentsJson = snapshotComments.StartsWith("{\"") ? JObject.Parse(snapshotComments) : null;
                // The test is for the YorktownReportMaster property, which is the one written by
                // ReplaceYorktownMasterSnapshotID and read by ExtractYorktownMasterSnapshotID.
                ret = commentsJson != null && JSONHelper.ContainsChild(commentsJson, ExtraInfoType.YorktownReportMaster.ToString());
            }
            catch(Exception e)
            {
            }

            return ret;
        }
        
        /// <summary>
        /// Checks if the ExtraInfo has a child, parent or parent-child node.
        /// The passed variable may not be JSON at all, in that case false is returned.
        /// </summary>
        public static bool ContainsYorktownReportInfo(string snapshotComments)
        {
            if (snapshotComments == null || snapshotComments == "")
                return false;

            bool ret = false;
            try
            {
                // This uses the same brace-and-quote guard, so non-JSON text returns false here
                // rather than throwing.
                var commentsJson = snapshotComments.StartsWith("{\"") ? JObject.Parse(snapshotComments) : null;
                
                if(commentsJson == null)
                 return false;

                // True when any one of the three Yorktown properties is present; a text holding
                // only Comments gives false.
                if (JSONHelper.ContainsChild(commentsJson, ExtraInfoType.YorktownReport.ToString()) ||
                              JSONHelper.ContainsChild(commentsJson, ExtraInfoType.YorktownReportMaster.ToString()) ||
                              JSONHelper.ContainsChild(commentsJson, ExtraInfoType.YorktownReportChildren.ToString()))
                    ret = true;

            }
            catch (Exception e)
            {
            }
            return ret;
        }

        /// <summary>
        /// Checks if there is a yorktown report in the ExtraInfo.
        /// </summary>
        public static bool ContainsYorktownReport(string snapshotComments)
        {
            if (string.IsNullOrEmpty(snapshotComments))
                return false;

            bool ret = false;
            try
            {
                var commentsJson = snapshotComments.StartsWith("{\"") ? JObject.Parse(snapshotComments) : null;
                // Presence of the property alone is not enough here: the lookup must return a
                // non-null string.
                ret = commentsJson != null && JSONHelper.FindChildString(commentsJson, ExtraInfoType.YorktownReport.ToString()) != null;
            }
            catch (Exception e)
            {
            }
            return ret;
        }
        /// <summary>
        /// Extracts a Yorktown Report from an info field.
        /// </summary>
        public static string ExtractYorktownReport(string snapshotComments)
        {
            // String.Empty stays the result for empty or non-JSON input and when parsing throws;
            // otherwise the lookup's result is passed through as is.
            string ret = String.Empty;
            try
            {
                if (!string.IsNullOrEmpty(snapshotComments))
                {
                    var commentsJson = snapshotComments.StartsWith("{\"") ? JObject.Parse(snapshotComments) : null;
                    if (commentsJson != null)
                        ret = JSONHelper.FindChildString(commentsJson, ExtraInfoType.YorktownReport.ToString());

                }
            }
            catch (Exception e)
            {
            }
            return ret;
        }
        /// <summary>
        /// Replaces the Yorktown Report in the info field.
        /// </summary>
        public static string ReplaceYorktownReport(string currentjson, string report)
        {
            var extraInfo = new JObject();
            if (!string.IsNullOrEmpty(currentjson))
            {
                try
                {
                    extraInfo = JObject.Parse(currentjson);
                    extraInfo.Remove(ExtraInfoType.YorktownReport.ToString());
                }
                catch (Exception e)
                {
                    // Text that is not a JSON object is kept as the Comments property of the new
                    // object. A plain comment "ok" with report "r" becomes
                    // {"Comments":"ok","YorktownReport":"r"}.
                    extraInfo.Add(ExtraInfoType.Comments.ToString(), currentjson);
                }
            }
            extraInfo.Add(ExtraInfoType.YorktownReport.ToString(), report);
            return JsonConvert.SerializeObject(extraInfo);
        }

        /// <summary>
        /// Extracts a Yorktown Report Master SnapshotID from the info field.
        /// </summary>
        public static long ExtractYorktownMasterSnapshotID(string snapshotComments)
        {
            // -1 stays the result whenever parsing or the lookup throws, for example on plain
            // comment text. There is no brace-and-quote guard here, so every non-empty text goes
            // to JObject.Parse.
            long ret = -1;
            try
            {
                var commentsJson = string.IsNullOrEmpty(snapshotComments) ? null : JObject.Parse(snapshotComments);
                    ret = JSONHelper.FindChildLong(commentsJson, ExtraInfoType.YorktownReportMaster.ToString());
            }
            catch (Exception e)
            {
            }
            return ret;
        }
        /// <summary>
        /// Replaces the Yorktown Report Master SnapshotID in the info field.
        /// </summary>
        public static string ReplaceYorktownMasterSnapshotID(string currentjson, long snapshotid)
        {
            var extraInfo = new JObject();
            if (!string.IsNullOrEmpty(currentjson))
            {
                try
                {
                    extraInfo = JObject.Parse(currentjson);
                    extraInfo.Remove(ExtraInfoType.YorktownReportMaster.ToString());
                }
                catch (Exception e)
                {
                    // This uses the same wrapping as ReplaceYorktownReport, so a plain comment is
                    // kept under Comments next to the master id.
                    extraInfo.Add(ExtraInfoType.Comments.ToString(), currentjson);
                }
            }
            // The id is stored as a JSON integer, so 42 gives "YorktownReportMaster":42, which the
            // integer reader in ExtractYorktownMasterSnapshotID expects.
            extraInfo.Add(ExtraInfoType.YorktownReportMaster.ToString(), snapshotid);
            return JsonConvert.SerializeObject(extraInfo);
        }

        /// <summary>
        /// Extracts an array of child snapshotIDS for a Report Master from the info field.
        /// </summary>
        public static long[] ExtractYorktownReportChildren(string snapshotComments)
        {
            // null stays the result when the text is empty or fails to parse, or when the array
            // lookup gives null. An array holding no integers gives an empty array, not null.
            long[] ret = null;
            try
            {
                var commentsJson = string.IsNullOrEmpty(snapshotComments) ? null : JObject.Parse(snapshotComments);
                if (commentsJson != null)
                {
                    var jarr = JSONHelper.GetChildArray(commentsJson, ExtraInfoType.YorktownReportChildren.ToString());

                    if (jarr != null)
                    {
                        var list =  jarr.Children();
                        var numberlist = new System.Collections.Generic.List<long>();
                        foreach (var jToken in list)
                        {
                            // Only integer tokens are kept, so [3, "x", 7.5, 9] yields {3, 9}.
                            if(jToken.Type == JTokenType.Integer)
                                 numberlist.Add(jToken.ToObject<long>());
                        }
                        ret = numberlist.ToArray();
                    }
                }
            }
            catch (Exception e)
            {
            }
            return ret;
        }
        /// <summary>
        /// Replaces the array of child snapshotIDS for a Report Master in the info field.
        /// </summary>
        public static string ReplaceYorktownChildrenSnapshotIDS(string currentjson, long[] snapshotids)
        {
            var extraInfo = new JObject();
            if (!string.IsNullOrEmpty(currentjson))
            {
                try
                {
                    extraInfo = JObject.Parse(currentjson);
                    extraInfo.Remove(ExtraInfoType.YorktownReportChildren.ToString());
                }
                catch (Exception e)
                {
                    // This uses the same wrapping as the other Replace methods, so non-JSON text
                    // is kept under Comments.
                    extraInfo.Add(ExtraInfoType.Comments.ToString(), currentjson);
                }
            }
            // A null or empty list leaves the property out after the removal above, so passing no
            // children clears any existing list.
            if (snapshotids != null && snapshotids.Length > 0)
            {
                var jarr = new JArray(snapshotids);
                extraInfo.Add(ExtraInfoType.YorktownReportChildren.ToString(), jarr);
            }
            return JsonConvert.SerializeObject(extraInfo);
        }
    }
}
