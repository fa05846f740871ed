/*
 * Checks the form of text that the back end is given, with plain rules and no network lookup.
 */
using System.Text.RegularExpressions;

namespace BaseClass
{
    public static class Validator
    {
        /// <summary>
        /// True for an address such as "alice@example.com": one "@", no spaces, and a dot in the
        /// domain part.
        /// </summary>
        public static bool CheckEmail(string sEmail)
        {
            return Regex.IsMatch(sEmail, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
