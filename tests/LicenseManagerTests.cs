/*
 * Exercises LicenseManager through a real license file: each test writes or deletes that file,
 * resets the manager's load flag, then checks what it reports for missing, undecryptable, expired
 * and partly invalid licenses.
 */
using System;
using System.IO;
using System.Reflection;
using key;
using Xunit;

namespace tests
{
    public class LicenseManagerTests
    {
        /// <summary>
        /// Tests share state through this one file, so each starts by calling UseLicense.
        /// </summary>
        private static readonly string LicensePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "license.dat");

        // 写入（或删除）授权文件，并让 LicenseManager 重新加载
        private static void UseLicense(string content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicensePath));
            if (content == null) File.Delete(LicensePath);
            else File.WriteAllText(LicensePath, content);
            // Clearing the private static flag keeps LicenseManager from reusing values loaded by
            // an earlier test.
            typeof(LicenseManager).GetField("_licenseLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        [Fact]
        public void NoLicenseFileIsUnlicensed()
        {
            UseLicense(null);
            Assert.Equal("未授权", LicenseManager.Company());
            Assert.Equal("未授权", LicenseManager.User());
            // Even unlicensed, one thread is reported.
            Assert.Equal(1, LicenseManager.Thread());
            Assert.False(LicenseManager.isEffective());
        }

        [Fact]
        public void FileThatDoesNotDecryptIsDamaged()
        {
            UseLicense("not a licence");
            Assert.Equal("许可证损坏", LicenseManager.Company());
            Assert.Equal("许可证损坏", LicenseManager.User());
            Assert.Equal(1, LicenseManager.Thread());
            Assert.False(LicenseManager.isEffective());
        }

        [Fact]
        public void EncryptedLicenseReadsBack()
        {
            // Uses CRLF-separated key=value lines; the test below uses bare LF.
            UseLicense(LicenseManager.EncryptLicense("Company=甲公司\r\nUser=张三\r\nExpiryDate=2020-06-30 00:00:00\r\nThreadCount=8\r\n"));
            Assert.Equal("甲公司", LicenseManager.Company());
            Assert.Equal("张三", LicenseManager.User());
            Assert.Equal(8, LicenseManager.Thread());
            // The expiry has passed, so the fields read back but the license is not effective.
            Assert.False(LicenseManager.isEffective());
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("0")]
        public void UnparsableValuesFallBack(string threadCount)
        {
            // User is absent, the date unparsable and ThreadCount non-numeric or zero; each falls
            // back to a default.
            UseLicense(LicenseManager.EncryptLicense("Company=甲公司\nExpiryDate=不是日期\nThreadCount=" + threadCount));
            Assert.Equal("未授权", LicenseManager.User());
            Assert.Equal(1, LicenseManager.Thread());
            Assert.False(LicenseManager.isEffective());
        }
    }
}
