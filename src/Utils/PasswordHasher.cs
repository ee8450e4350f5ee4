/*
 * Hashes passwords with PBKDF2-SHA256 and verifies both that format and an older two-part MD5
 * format. New hashes are stored as prefix, iterations, base64 salt and base64 key joined by
 * colons, with a random 16-byte salt and a 32-byte key. VerifyPassword splits the stored text on
 * colons. Four parts with the prefix go to the PBKDF2 check, two parts go to the legacy check, and
 * anything else fails. Both checks compare bytes in fixed time.
 */
using System.Security.Cryptography;
using System.Text;
using Melrarex.Domain.Enums;

namespace Melrarex.Application.Utils;

public static class PasswordHasher
{
    private const string Pbkdf2Prefix = "pbkdf2";
    private const int SaltSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 100000;

    public static string HashPassword(string password)
    {
        if (string.IsNullOrWhiteSpace(password))
            throw new Exception(ErrorType.InvalidData.ToString());

        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeySize);

        // The services recognise upgraded hashes by the "pbkdf2:" start of this string, so the
        // prefix and separator must stay as they are.
        return $"{Pbkdf2Prefix}:{Iterations}:{Convert.ToBase64String(salt)}:{Convert.ToBase64String(key)}";
    }

    /// <summary>
    /// Legacy scheme: the lowercase hex MD5 of the year's text is appended to the password, and
    /// that string is hashed again the same way.
    /// </summary>
    private static string BuildHash(string password, int year)
    {
        string yearHash = GetMd5(year.ToString());
        string finalHash = GetMd5(password + yearHash);

        return finalHash;
    }

    private static string GetMd5(string input)
    {
        using (var md5 = MD5.Create())
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            return Convert.ToHexString(hashBytes).ToLower();
        }
    }

    private static bool VerifyPbkdf2(string password, string[] parts)
    {
        if (!int.TryParse(parts[1], out int iterations) || iterations <= 0)
            return false;

        try
        {
            byte[] salt = Convert.FromBase64String(parts[2]);
            byte[] expected = Convert.FromBase64String(parts[3]);

            if (expected.Length == 0)
                return false;

            // Uses the iteration count and key length read from the stored text, so hashes made
            // with other settings still verify. Malformed base64 returns false through the catch.
            byte[] actual = Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, expected.Length);

            return CryptographicOperations.FixedTimeEquals(actual, expected);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public static bool VerifyPassword(string password, string storedPassword)
    {
        if (string.IsNullOrWhiteSpace(password) ||
            string.IsNullOrWhiteSpace(storedPassword))
            return false;

        var parts = storedPassword.Split(':');

        if (parts.Length == 4 && parts[0] == Pbkdf2Prefix)
            return VerifyPbkdf2(password, parts);

        if (parts.Length != 2)
            return false;

        // The first part must be an integer; int.Parse throws on anything else instead of
        // returning false.
        int savedYear = int.Parse(parts[0]);
        string savedHash = parts[1];

        string generatedHash = BuildHash(password, savedYear);

        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(generatedHash),
            Encoding.UTF8.GetBytes(savedHash));
    }
}
