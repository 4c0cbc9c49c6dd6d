/*
 * Stores and reads supply requests through one database context held by the instance, and returns
 * a Ret carrying status, message and sometimes data rather than throwing. Save replaces all of the
 * caller's pending requests with a new batch inside a transaction, while AddSupplyRequest only
 * appends a batch. UpdateSupplyRequest edits a single request only if the caller added it, and
 * UpdateStatus changes the status of any request, filling the approval fields only for "Approved".
 * GetById joins requests to users to get the requester's name, and GetAll returns every request
 * with the newest id first.
 */
using DORNEVIO.Entities;
using DORNEVIO.Helpers.JWT;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace DORNEVIO.Models
{
    public class SupplyRequestModel : Helpers.MasterModel
    {
        /// <summary>
        /// All methods share this one context, so entities loaded or added by one call stay tracked
        /// for later calls on the same instance.
        /// </summary>
        DornevioDbContext db = new DornevioDbContext();
        public Ret Save(SupplyRequestInfo collection, JwtStatus jwData)
        {
            try
            {
                // The removal and the inserts share this transaction. If adding the new batch
                // throws, Commit is skipped and disposing the uncommitted transaction rolls back
                // the removal, so the user keeps their old pending requests.
                using var transaction = db.Database.BeginTransaction();
                // Only the caller's own requests that are still "Pending" are replaced. For
                // example, a user with three pending requests and one approved request who saves
                // two items ends up with two pending requests and the one approved request.
                var result = db.SupplyRequest.Where(x => x.Status == "Pending" && x.AddedBy == jwData.UserId).ToList();

                if (result.Any())
                {
                    db.SupplyRequest.RemoveRange(result);
                    db.SaveChanges();
                }

                // If the collection or its list is null, this loop throws, the catch returns
                // status false, and nothing is committed.
                foreach (var item in collection.supplyRequestEntities)
                {
                    SupplyRequestEntity supplyRequestEntity = new SupplyRequestEntity
                    {
                        ItemCode = item.ItemCode,
                        Description = item.Description,
                        Quantity = item.Quantity,
                        Status = "Pending",
                        AddedBy = jwData.UserId,
                        CreatedDate = item.CreatedDate
                    };
                    db.SupplyRequest.Add(supplyRequestEntity);
                }
                // All new rows are written in one SaveChanges call before the commit makes both
                // steps permanent.
                db.SaveChanges();
                transaction.Commit();
                return new Ret { status = true, message = SaveSuccessMessage(0, "Supply Request") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret UpdateSupplyRequest(SupplyRequestEntity collection, JwtStatus jwData)
        {
            try
            {
                // Matching on AddedBy limits edits to the caller's own request. If there is no
                // match, FirstOrDefault returns null, the next assignment throws, and the catch
                // reports status false.
                SupplyRequestEntity supplyRequestEntity = db.SupplyRequest.Where(x => x.SupplyRequestId == collection.SupplyRequestId && x.AddedBy == jwData.UserId).FirstOrDefault();

                supplyRequestEntity.ItemCode = collection.ItemCode;
                supplyRequestEntity.Description = collection.Description;
                supplyRequestEntity.Quantity = collection.Quantity;
                // Any edit puts the request back to Pending, whatever its status was before.
                supplyRequestEntity.Status = "Pending";
                supplyRequestEntity.AddedBy = jwData.UserId;
                supplyRequestEntity.CreatedDate = collection.CreatedDate;

                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(1, "Supply Request") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetById(int Id)
        {
            try
            {
                var result = from a in db.SupplyRequest
                             join b in db.Users on a.AddedBy equals b.UserId
                             select new
                             {
                                 SupplyRequestId = a.SupplyRequestId,
                                 ItemCode = a.ItemCode,
                                 Description = a.Description,
                                 Quantity = a.Quantity,
                                 Status = a.Status,
                                 AddedBy = a.AddedBy,
                                 CreatedDate = a.CreatedDate,
                                 ApprovedDate = a.ApprovedDate,
                                 ApprovedBy = a.ApprovedBy,
                                 RequestedBy = b.UserName,
                             };

                 // The filter is composed into the query before it runs, so the join and the id
                 // match are evaluated together. The inner join drops any request whose AddedBy
                 // matches no user.
                 result = result.Where(x => x.SupplyRequestId == Id);

                return new Ret { status = true, message = FetchMessage(result, "Supply Request"), data = result };
            }
            catch 
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret GetAll()
        {
            try
            {
                // ToList runs the query here, so the returned data is a finished list rather than
                // a deferred query.
                var result = db.SupplyRequest.OrderByDescending(x => x.SupplyRequestId).ToList();
                return new Ret { status = true, message = FetchMessage(result, "Supply Request"), data = result };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        public Ret UpdateStatus(int Id, string Status, JwtStatus jwData)
        {
            try
            {
                SupplyRequestEntity supplyRequestEntity = db.SupplyRequest.Where(x => x.SupplyRequestId == Id).FirstOrDefault();

                if (supplyRequestEntity != null)
                {
                    supplyRequestEntity.Status = Status;
                    // Setting "Approved" stamps the current local time and the caller's id. Any
                    // other status, such as "Rejected" or "Pending", clears both fields to null.
                    supplyRequestEntity.ApprovedDate = Status == "Approved" ? DateTime.Now : null;
                    supplyRequestEntity.ApprovedBy = Status == "Approved" ? jwData.UserId : null;
                    db.SaveChanges();
                }

                // An unknown id gives the same false result and message as an exception.
                return supplyRequestEntity != null ? new Ret { status = true, message = UpdateStatusMessage("Supply Request") } : new Ret { status = false, message = NoDataMessage() };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }

        /// <summary>
        /// Unlike Save, this runs without a transaction and removes nothing, so existing pending
        /// requests stay and the new ones are added alongside them in one SaveChanges.
        /// </summary>
        public Ret AddSupplyRequest(SupplyRequestInfo collection, JwtStatus jwData)
        {
            try
            {
                foreach (var item in collection.supplyRequestEntities)
                {
                    SupplyRequestEntity supplyRequestEntity = new SupplyRequestEntity
                    {
                        ItemCode = item.ItemCode,
                        Description = item.Description,
                        Quantity = item.Quantity,
                        Status = "Pending",
                        AddedBy = jwData.UserId,
                        CreatedDate = item.CreatedDate
                    };
                    db.SupplyRequest.Add(supplyRequestEntity);
                }
                db.SaveChanges();
                return new Ret { status = true, message = SaveSuccessMessage(0, "Supply Request") };
            }
            catch
            {
                return new Ret { status = false, message = NoDataMessage() };
            }
        }
    }
}
