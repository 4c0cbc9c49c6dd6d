/*
 * Static helpers for reading settings, symmetric encryption with a key and IV taken from settings,
 * password generation and translation to Arabic over HTTP. The encryption methods pass Key and IV
 * to HomeController's static routines, and Encrypt adds Base64 on top. getConfigValues and upload
 * are instance methods, so callers need a CommonLogic object. getConfigValues loads config rows
 * from the database into a ConfigKeyInfo. upload only forwards to a new UserModel.
 */
using DORNEVIO.Controllers;
using DORNEVIO.Entities;
using DORNEVIO.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DORNEVIO.Helpers
{
    public class CommonLogic
    {
        // the key and IV of HomeController's GetEncryptedValue / GetDecryptedValue, from section "Encryption" of the settings
        internal static readonly byte[] Key = Encoding.UTF8.GetBytes(GetConfiguration()["Encryption:Key"]);
        /// <summary>
        /// Key and IV are read once, when the type initializes. A missing setting hands null to
        /// GetBytes, which throws, and the error surfaces as a TypeInitializationException. Their
        /// length is the setting's UTF-8 byte count, e.g. 16 ASCII characters give 16 bytes.
        /// </summary>
        internal static readonly byte[] IV = Encoding.UTF8.GetBytes(GetConfiguration()["Encryption:IV"]);

        // appsettings.json, then appsettings.{ASPNETCORE_ENVIRONMENT}.json, then environment variables
        public static IConfigurationRoot GetConfiguration()
        {
            // A new root is built on each call, so the files are read again every time, and a
            // later source wins for the same key. appsettings.json is required and Build throws if
            // it is absent. With ASPNETCORE_ENVIRONMENT unset the second name becomes
            // appsettings..json, which is optional and skipped.
            return new ConfigurationBuilder()
               .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
               .AddJsonFile("appsettings.json")
               .AddJsonFile("appsettings." + Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") + ".json", optional: true)
               .AddEnvironmentVariables()
               .Build();
        }

        public static byte[] EncryptStringToBytes(string plainText)
        {
            // Supplies this class's Key and IV, so callers pass only the text.
            return HomeController.EncryptStringToBytes(plainText, Key, IV);
        }

        public static string DecryptStringFromBytes(byte[] cipherText)
        {
            return HomeController.DecryptStringFromBytes(cipherText, Key, IV);
        }

        public static string Encrypt(string plainText)
        {
            // Base64 of the cipher bytes, e.g. 16 bytes become a 24-character string ending in
            // "==".
            return Convert.ToBase64String(EncryptStringToBytes(plainText));
        }

        // a password of its own for each new account, sent to its holder
        public static string NewPassword()
        {
            // GetString draws each of the 10 characters uniformly from the 56 given, using the
            // cryptographic generator, which gives 56^10 (about 3 × 10^17) possible passwords; the
            // set leaves out I, O, l, o, 0 and 1.
            return RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789", 10);
        }

        // the Arabic text from the translation endpoint of section "Translation"
        public static string TranslateText(string text)
        {
            IConfigurationSection translation = GetConfiguration().GetSection("Translation");
            // A new HttpClient for each call, disposed when the method returns.
            using var httpClient = new HttpClient();
            // FormUrlEncodedContent URL-encodes the text, so any characters can be sent in q.
            var request = new FormUrlEncodedContent(new Dictionary<string, string> { ["q"] = text, ["target"] = "ar", ["format"] = "text" });
            // .Result blocks the calling thread until the response arrives.
            HttpResponseMessage response = httpClient.PostAsync(translation["Url"] + "?key=" + translation["ApiKey"], request).Result;
            // A status outside 2xx throws HttpRequestException here, before the body is read.
            response.EnsureSuccessStatusCode();
            // The JSON must hold data.translations with at least one entry; only the first
            // translatedText is returned, and a missing step throws.
            return JObject.Parse(response.Content.ReadAsStringAsync().Result)["data"]["translations"][0]["translatedText"].ToString();
        }

        public ConfigKeyInfo getConfigValues()
        {
            // The context is disposed at the end of the method; ToList reads every row before
            // that.
            using var db = new DornevioDbContext();
            // Properties with no matching row keep their default values.
            var configKeyInfo = new ConfigKeyInfo();
            // Rows come from the stored procedure hth_GetConfigValues. GetProperty matches
            // ConfigKey case-sensitively, and an unknown key yields null, which ?. skips. With a
            // duplicate key the last row's value stays, and a property that is not a string makes
            // SetValue throw.
            foreach (Configs config in db.hth_GetConfigValues.FromSqlRaw("exec hth_GetConfigValues").ToList())
                typeof(ConfigKeyInfo).GetProperty(config.ConfigKey)?.SetValue(configKeyInfo, config.ConfigValue);
            return configKeyInfo;
        }

        public bool upload(IFormFile file, string fullPath, bool isUpdate)
        {
            // A fresh UserModel for each call; the result is whatever its upload returns.
            return new UserModel().upload(file, fullPath, isUpdate);
        }
    }
}
