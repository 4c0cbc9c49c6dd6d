/*
 * Reads and updates the stored Zoho Books authentication settings through its own database
 * context. GetZohoAuthentication returns all rows, and UpdateZohoToken writes a new access token
 * into the row whose AuthId is 1. Both log any exception through Serilog and return a Ret with
 * status false and the exception text.
 */
using DORNEVIO.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORNEVIO.Models
{
    public class LocalZohoBookModel
    {
        DornevioDbContext db = new DornevioDbContext();

        public Ret GetZohoAuthentication()
        {
            Ret ret = new Ret();
            try
            {
                List<ZohoBooksEntity> zohoMaster = db.ZohoAuthentication.ToList();
                ret.data = zohoMaster;
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Zoho authentication at " + DateTime.Now.ToString() + " message " + ex.Message);
                ret = new Ret { status = false, message = "Zoho error " + ex.Message };
            }
            return ret;
        }

        public Ret UpdateZohoToken(string refreshed, string AccessToken)
        {
            Ret ret = new Ret();
            try
            {
                // If no row has AuthId 1, the next line throws on null and the catch logs it and
                // returns status false.
                ZohoBooksEntity dataForUpdate = db.ZohoAuthentication.Where(x => x.AuthId == 1).FirstOrDefault();

                dataForUpdate.AccessToken = AccessToken;
                // Only the exact string "Yes" resets the validity time to now; any other value,
                // null included, keeps the stored time even though the token itself is replaced.
                dataForUpdate.TokenValidTime = refreshed == "Yes" ? DateTime.Now : dataForUpdate.TokenValidTime;

                db.SaveChanges();

                ret.status = true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Information("Update Zoho token at " + DateTime.Now.ToString() + " message " + ex.Message);
                ret = new Ret { status = false, message = "Zoho error " + ex.Message };
            }

            return ret;
        }

    }
}
