/*
 * Reduces CPF text to its digits and validates an eleven-digit CPF, whose last two digits are
 * mod-11 check digits over descending weights.
 */
using System.Text.RegularExpressions;

namespace Melrarex.Application.Utils;

public class CpfNormalize
{
    public static string cpfNormalizeRegex(string cpf)
    {
        if (string.IsNullOrEmpty(cpf)) return string.Empty;
        return Regex.Replace(cpf, @"\D", "");
    }

    public static bool IsValid(string cpf)
    {
        if (string.IsNullOrWhiteSpace(cpf))
            return false;

        string clean = cpfNormalizeRegex(cpf);

        if (clean.Length != 11)
            return false;

        // A number made of one repeated digit is rejected outright.
        if (clean.Distinct().Count() == 1)
            return false;

        int sum = 0;

        for (int i = 0; i < 9; i++)
            sum += (clean[i] - '0') * (10 - i);

        // The digit is (sum × 10) mod 11, with 10 mapped to 0; e.g. sum 100 gives 1000 mod 11 =
        // 10, so the digit is 0. The second pass weights the first ten digits from 11 down to 2.
        int firstDigit = (sum * 10) % 11;
        if (firstDigit == 10) firstDigit = 0;

        if (firstDigit != clean[9] - '0')
            return false;

        sum = 0;

        for (int i = 0; i < 10; i++)
            sum += (clean[i] - '0') * (11 - i);

        int secondDigit = (sum * 10) % 11;
        if (secondDigit == 10) secondDigit = 0;

        if (secondDigit != clean[10] - '0')
            return false;

        return true;
    }
}
