/*
 * Formats the device's current local time as invariant-culture strings at four precisions, from
 * the year alone to milliseconds.
 */
using System.Globalization;

namespace JalbeLia.Data.Classes
{
    public static class DateTime
    {
        public static string GetYear()
        {
            // InvariantCulture keeps the digits and separators of each pattern the same whatever
            // the device's locale.
            return System.DateTime.Now.ToString("yyyy", CultureInfo.InvariantCulture);
        }

        //Stored as CreateDate of a local publication, DbPublication.GetDateCreated parses it back
        public static string GetDate()
        {
            return System.DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public static string GetFullDateTime()
        {
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        public static string GetCompleteDate()
        {
            return System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
