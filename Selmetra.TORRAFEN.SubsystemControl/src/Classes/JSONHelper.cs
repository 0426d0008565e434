using Newtonsoft.Json.Linq;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    // helper class to get information from JSON objects

    public static class JSONHelper
    {
        // return true if we have a child with the given name in a given JSON parent object
        public static bool ContainsChild(JObject parent, string childname)
        {
            if (parent == null)
            {
                return false;
            }
            // A property with an explicit null value still counts as present.
            return parent.TryGetValue(propertyName: childname, value: out _);
        }

        // getChildArray finds a child array with the given name in a given JSON parent object
        // if none exists, it returns null

        public static JArray GetChildArray(JObject parent, string arrayname)
        {
            if (parent == null)
            {
                return null;
            }
            JArray arrayresult = null;
            if (parent.TryGetValue(propertyName: arrayname, value: out var item) && item.Type == JTokenType.Array)
            {
                // A non-array value under that name returns null, just as a missing one does.
                arrayresult = item.ToObject<JArray>();
            }
            return arrayresult;
        }

        // return a child string for the parent JSON object
        // returns null if the string does not exist
        public static string FindChildString(JObject parent, string childname)
        {
            string result = null;

            // get the value, if possible
            if (parent.TryGetValue(propertyName: childname, out var item))
            {
                result = item.ToString();
            }
            return result;
        }

        // return a child int for the parent JSON object
        // returns zero if the string does not exist
        public static int FindChildInt(JObject parent, string childname)
        {
            int result = 0;

            // get the value, if possible
            if (parent.TryGetValue(propertyName: childname, out var item))
            {
                // Throws if the value cannot convert to int, and also if the parent is null.
                result = item.ToObject<int>();
            }

            return result;
        }

        // return a child long for the parent JSON object
        // returns zero if the string does not exist
        public static long FindChildLong(JObject parent, string childname)
        {
            if (parent == null)
            {
                return 0;
            }
            long result = 0;
            // get the value, if possible
            if (parent.TryGetValue(propertyName: childname, out var item))
            {
                result = item.ToObject<long>();
            }

            return result;
        }

        // return a child double for the parent JSON object
        // returns zero if the string does not exist
        public static double FindChildDouble(JObject parent, string childname)
        {
            double result = new double();

            // get the value, if possible
            if (parent.TryGetValue(propertyName: childname, out var item))
            {
                // A missing name returns 0, which cannot be told apart from a stored zero.
                result = item.ToObject<double>();
            }
            return result;
        }
    }
}
