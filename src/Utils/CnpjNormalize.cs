/*
 * Reduces CNPJ text to its digits and checks the two trailing check digits of a fourteen-digit
 * CNPJ, using the standard weighted mod-11 scheme.
 */
using System.Text.RegularExpressions;

namespace Melrarex.Application.Utils;

public class CnpjNormalize
{
    public static string cnpjNormalizeRegex(string cnpj)
    {
        // Null or empty input gives an empty string; otherwise every non-digit character, such as
        // dots, slashes, dashes and spaces, is removed.
        if (string.IsNullOrEmpty(cnpj)) return string.Empty;
        return Regex.Replace(cnpj, @"\D", "");
    }

    public static bool IsValid(string cnpj)
    {
        if (string.IsNullOrWhiteSpace(cnpj))
            return false;

        string clean = cnpjNormalizeRegex(cnpj);

        if (clean.Length != 14)
            return false;

        // A number made of one repeated digit, such as all zeros, is rejected outright.
        if (clean.Distinct().Count() == 1)
            return false;

        int[] m1 = { 5,4,3,2,9,8,7,6,5,4,3,2 };
        int[] m2 = { 6,5,4,3,2,9,8,7,6,5,4,3,2 };

        int sum = 0;
        for (int i = 0; i < 12; i++)
            sum += (clean[i] - '0') * m1[i];

        // Each check digit is 0 when the weighted sum mod 11 is 0 or 1, and otherwise 11 minus the
        // remainder; e.g. a remainder of 3 gives 8. The second sum covers the first 13 digits,
        // including the first check digit.
        int rest = sum % 11;
        int d1 = rest < 2 ? 0 : 11 - rest;

        if (d1 != clean[12] - '0')
            return false;

        sum = 0;
        for (int i = 0; i < 13; i++)
            sum += (clean[i] - '0') * m2[i];

        rest = sum % 11;
        int d2 = rest < 2 ? 0 : 11 - rest;

        if (d2 != clean[13] - '0')
            return false;

        return true;
    }
}
