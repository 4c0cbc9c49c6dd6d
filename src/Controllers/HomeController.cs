/*
 * Serves a JSON API under api/Home. Most actions read the Authorization header and have
 * MasterModel.CheckToken judge it. Only when the token is neither expired nor rejected is the work
 * passed to a HomeModel method, often with the data CheckToken returned. Each result Ret is
 * reshaped into an HTTP 200 body of resCode, IstokenExpired, resMessage and data, and most actions
 * turn exceptions into the same 200 shape with resCode "Error". A second group encrypts and
 * decrypts strings with Rijndael in CBC mode using the CommonLogic key and IV, and LoginDecrypt
 * decrypts its Base64 header before the usual token check.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers;
using DORNEVIO.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using static System.Net.WebRequestMethods;

namespace DORNEVIO.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class HomeController : Controller
    {


        /// <summary>
        /// ASP.NET Core creates a controller per request by default, so these model instances are
        /// not shared between requests.
        /// </summary>
        private MasterModel masterModel = new MasterModel();

        private HomeModel model = new HomeModel();

        #region Language & Country list

        [HttpPost("GetCountryList")]
        public IActionResult GetCountryList()
        {
            // Header lookup is case-insensitive, so "Authorization" here and "authorization"
            // elsewhere read the same header; a missing header converts to a null string.
            string token = Request.Headers["Authorization"];
            Ret isTokenExp = masterModel.CheckToken(token);
            Ret checkaccess = masterModel.CheckAceess(true);
            // The list is fetched and returned whatever CheckToken reports; only its
            // IstokenExpired flag reaches the response.
            var apiresult = model.GetCountryList();
            // IstokenExpired is nullable, so a null from CheckToken is reported as false and
            // clients always receive a boolean.
            return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });
        }

        [HttpPost("GetLanguageList")]
        public IActionResult GetLanguageList()
        {
            string token = Request.Headers["Authorization"];
            Ret isTokenExp = masterModel.CheckToken(token);
            Ret checkaccess = masterModel.CheckAceess(true);
            // Follows GetCountryList: the language list is returned regardless of the token
            // outcome.
            var apiresult = model.GetLanguageList();
            return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });
        }

        #endregion

        [HttpPost("GetNotifications")]
        public IActionResult GetNotifications()
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // This is the gate used by the protected actions: an expired or rejected token
                // makes the CheckToken result itself the response, so its status, message and data
                // go back to the client and HomeModel is never called. A valid token passes
                // CheckToken's data on to the model.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.GetNotifications(isTokenExp.data);
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });

            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when present, so a wrapped error
                // shows its underlying cause. The status code stays 200, and resCode becomes the
                // string "Error" instead of the boolean status used on success, so clients must
                // inspect resCode.
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        /// <summary>
        /// id = Notification Id
        /// </summary>
        /// <param name="onlyid"></param>
        /// <returns></returns>
        [HttpPost("UpdateRedNotifications")]
        public IActionResult UpdateRedNotifications(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // The Id from the request body is passed together with the data CheckToken
                // produced for this token.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.UpdateRedNotifications(onlyid.Id, isTokenExp.data);
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });

            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        #region Fevourite Medicine

        [HttpPost("SaveFavouriteMedicine")]
        public IActionResult SaveFavouriteMedicine(FavouriteMedicineInfo entity)
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // The posted entity reaches the model only after the token gate, along with the
                // token's data.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.SaveFavouriteMedicine(entity, isTokenExp.data);
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });

            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost("GetFavouriteMedicine")]
        public IActionResult GetFavouriteMedicine()
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // Unlike SaveFavouriteMedicine, this model call receives no token data.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.GetFavouriteMedicine();
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });

            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost("AddRemoveFavouriteMedicine")]
        public IActionResult AddRemoveFavouriteMedicine(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // Passes the posted Id and the token's data; the same gate as the other protected
                // actions applies.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.AddRemoveFavouriteMedicine(onlyid.Id, isTokenExp.data);
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });

            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        #endregion

        [HttpPost("UpdateEncryptedData")]
        public IActionResult UpdateEncryptedData(OnlyId onlyid)
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // Only the posted Id is passed to the model, without token data.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.UpdateEncryptedData(onlyid.Id);
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });
            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        [HttpPost("GetAuditLog")]
        public IActionResult GetAuditLog()
        {
            try
            {
                string token = Request.Headers["authorization"];
                Ret isTokenExp = masterModel.CheckToken(token);
                // The model call takes no arguments; the token gate decides only whether it runs.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.GetAuditLog();
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });
            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }

        #region Encryipt - Decrypt (Old)

        [HttpGet("GetDecryptedValue")]
        public ActionResult<string> GetDecryptedValue(string cipherText)
        {
            // Only IstokenExpired == true returns early here; any other CheckToken outcome
            // continues to decryption.
            Ret isTokenExp = masterModel.CheckToken(Request.Headers["Authorization"]);
            if (isTokenExp.IstokenExpired == true)
                return Ok(new { resCode = isTokenExp.status, IstokenExpired = true, resMessage = isTokenExp.message });
            byte[] key = CommonLogic.Key;
            byte[] iv = CommonLogic.IV;
            // Invalid Base64 throws FormatException, and with no try block here it propagates out
            // of the action.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            // The returned string converts implicitly to ActionResult<string>; a decryption
            // failure comes back as the literal "keyError".
            return DecryptStringFromBytes(cipherBytes, key, iv);
        }

        /// <summary>
        /// Reverses EncryptStringToBytes: given the same key and IV, Base64 output from
        /// GetEncryptedValue decoded back to bytes yields the original text.
        /// </summary>
        internal static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            // An empty array is rejected the same way as null, with ArgumentNullException.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (key == null || key.Length <= 0)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null || iv.Length <= 0)
            {
                throw new ArgumentNullException("key");
            }
            string plaintext = null;
            using (var rijAlg = new System.Security.Cryptography.RijndaelManaged())
            {
                rijAlg.Mode = System.Security.Cryptography.CipherMode.CBC;
                rijAlg.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = key;
                rijAlg.IV = iv;

                System.Security.Cryptography.ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);
                try
                {
                    // The ciphertext is read through a CryptoStream and a StreamReader, so padding
                    // is removed and the bytes are decoded as text in one pass.
                    using (var msDecrypt = new MemoryStream(cipherText))
                    {
                        using (var csDecrypt = new System.Security.Cryptography.CryptoStream(msDecrypt, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                {
                    // Any failure while reading, such as a wrong key or corrupt padding, is
                    // swallowed and replaced by the marker "keyError", so callers must compare
                    // against that string rather than expect an exception.
                    plaintext = "keyError";
                }
            }

            return plaintext;
        }

        [HttpGet("GetEncryptedValue")]
        public ActionResult<string> GetEncryptedValue(string cipherText)
        {
            byte[] key = CommonLogic.Key;
            byte[] iv = CommonLogic.IV;
            // Example: "hello" is written as 5 UTF-8 bytes, PKCS7 pads it to one 16-byte block,
            // and Base64 turns that into 24 characters; a 16-byte input grows to 32 bytes because
            // PKCS7 always adds padding.
            byte[] encrypted = EncryptStringToBytes(cipherText, key, iv);
            return Convert.ToBase64String(encrypted);
        }

        internal static byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iv)
        {
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (key == null || key.Length <= 0)
            {
                throw new ArgumentNullException("key");
            }
            if (iv == null || iv.Length <= 0)
            {
                throw new ArgumentNullException("key");
            }
            byte[] encrypted;

            using (var rijAlg = new System.Security.Cryptography.RijndaelManaged())
            {
                rijAlg.Mode = System.Security.Cryptography.CipherMode.CBC;
                rijAlg.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = key;
                rijAlg.IV = iv;

                System.Security.Cryptography.ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new System.Security.Cryptography.CryptoStream(msEncrypt, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        using (var swEncrypt = new System.IO.StreamWriter(csEncrypt))
                        {
                            // StreamWriter writes UTF-8 without a byte-order mark, which the
                            // StreamReader in DecryptStringFromBytes reads back.
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs after the StreamWriter is disposed, because disposing it
                        // also disposes the CryptoStream, which writes the final padded block;
                        // reading earlier would miss that block.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }
            return encrypted;
        }

        #endregion

        [HttpPost("LoginTest")]
        public IActionResult LoginTest(LoginEntity entity)
        {
            try
            {
                var apiresult = model.LoginTest(entity);
                // LoginTest needs no token: the model result is returned directly, and its data is
                // wrapped in ApiRespData only when status is true, otherwise data is null.
                return Ok(new { resCode = apiresult.status, IstokenExpired = false, resMessage = apiresult.message, data = (apiresult.status) ? new ApiRespData<object>(apiresult.data) : null });
            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }


        [HttpPost("LoginDecrypt")]
        public IActionResult LoginDecrypt()
        {
            try
            {
                string token = Request.Headers["Authorization"];
                // The header is expected to be Base64 ciphertext of the token; it is decoded and
                // decrypted with CommonLogic before CheckToken sees it, and decoding or decryption
                // errors land in the catch below.
                byte[] tokenBytes = Convert.FromBase64String(token);
                string decryptedToken = CommonLogic.DecryptStringFromBytes(tokenBytes);
                Ret isTokenExp = masterModel.CheckToken(decryptedToken);
                // Once the decrypted token passes, this runs the same audit-log lookup as
                // GetAuditLog.
                var apiresult = (isTokenExp.IstokenExpired == true || isTokenExp.status == false) ? isTokenExp : model.GetAuditLog();
                return Ok(new { resCode = apiresult.status, IstokenExpired = isTokenExp.IstokenExpired ?? false, resMessage = apiresult.message, data = apiresult.data });
            }
            catch (Exception ex)
            {
                return Ok(new { resCode = "Error", resMessage = "Failed to load data. Error: " + (ex.InnerException ?? ex).Message });
            }
        }
    }
}
