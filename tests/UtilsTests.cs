/*
 * Tests the CPF and CNPJ check-digit validators, PBKDF2 and older MD5 password verification, and
 * plan pricing. Each test calls one static helper and compares its result with fixed expected
 * values; the older-format test builds its stored hash with OldFormat.
 */
using System.Security.Cryptography;
using System.Text;
using Melrarex.Application.Utils;
using Melrarex.Domain.Enums;
using Xunit;

namespace Melrarex.Tests;

public class UtilsTests
{
    [Theory]
    [InlineData("529.982.247-25", true)]
    [InlineData("529.982.247-24", false)]
    [InlineData("111.111.111-11", false)]
    [InlineData("5299822472", false)]
    public void Cpf_is_checked_by_its_digits(string cpf, bool valid)
    {
        Assert.Equal(valid, CpfNormalize.IsValid(cpf));
    }

    [Theory]
    [InlineData("11.222.333/0001-81", true)]
    [InlineData("11.222.333/0001-82", false)]
    [InlineData("22.222.222/2222-22", false)]
    [InlineData("11.222.333/0001-8", false)]
    public void Cnpj_is_checked_by_its_digits(string cnpj, bool valid)
    {
        Assert.Equal(valid, CnpjNormalize.IsValid(cnpj));
    }

    [Fact]
    public void Pbkdf2_hash_verifies_only_its_password()
    {
        var hash = PasswordHasher.HashPassword("segredo");
        Assert.StartsWith("pbkdf2:", hash);
        Assert.True(PasswordHasher.VerifyPassword("segredo", hash));
        Assert.False(PasswordHasher.VerifyPassword("outra", hash));
    }

    [Fact]
    public void Older_year_md5_password_verifies()
    {
        // The stored value is built at test time with the same year-salted scheme that
        // VerifyPassword must still accept.
        Assert.True(PasswordHasher.VerifyPassword("segredo", OldFormat("segredo", 2020)));
        Assert.False(PasswordHasher.VerifyPassword("outra", OldFormat("segredo", 2020)));
    }

    [Theory]
    [InlineData(LicensePlan.Basic, LicenseBilling.Yearly, 720, 250)]
    [InlineData(LicensePlan.Plus, LicenseBilling.Monthly, 220, 1000)]
    public void Plan_gives_price_and_member_limit(LicensePlan plan, LicenseBilling billing, decimal price, int limit)
    {
        Assert.Equal((price, limit), LicensePricing.GetPlanDetails(plan, billing));
    }

    [Fact]
    public void Unknown_plan_throws()
    {
        // Nine is cast to LicensePlan, so the call gets a plan value with no pricing case.
        Assert.Throws<ArgumentException>(() => LicensePricing.GetPlanDetails((LicensePlan)9, LicenseBilling.Monthly));
    }

    /// <summary>
    /// A password as the older format stored it: "year:md5(password + md5(year))".
    /// </summary>
    public static string OldFormat(string password, int year)
    {
        static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLower();
        // For year 2020, this yields "2020:" followed by 32 lowercase hex digits.
        return $"{year}:{Md5(password + Md5(year.ToString()))}";
    }
}
