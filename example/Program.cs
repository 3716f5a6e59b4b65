/*
 * With a file path argument, prints that plain-text license encrypted; otherwise prints the
 * company, user, thread count and validity of the current license.
 */
using System;
using System.IO;
using key;

namespace example
{
    // 调用方示例：无参数时读取旁边的授权，给出明文授权文件路径时输出加密文本
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                Console.WriteLine(LicenseManager.EncryptLicense(File.ReadAllText(args[0])));
                // Returning here skips the license readout.
                return;
            }

            Console.WriteLine(LicenseManager.Company());
            Console.WriteLine(LicenseManager.User());
            Console.WriteLine(LicenseManager.Thread());
            Console.WriteLine(LicenseManager.isEffective());
        }
    }
}
