/*
 * Drives the catalogue endpoints end to end through the api fixture. Each test logs in as
 * administrator and saves records through a Save route. It then finds the saved row by a name of
 * its own in a GetAll or list answer and reads it back by id, checking uploads, status changes,
 * duplicate refusals and lookups. Rows and Row unwrap the data array of an answer, and Upload
 * posts a form carrying an Id field and a picture file. Services, medicines and labs refer to a
 * portfolio, category, manufacturer or department by id, so those tests save the referenced record
 * first and look up its id.
 */
using DORNEVIO.Entities;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace Dornevio.Tests
{
    /// <summary>
    /// The class belongs to the "api" collection, so xUnit does not run it alongside the other
    /// classes of that collection, and the fixture arrives through the primary constructor.
    /// </summary>
    [Collection("api")]
    public class CatalogueTests(ApiFactory api)
    {
        /// <summary>
        /// Yields the elements of the answer's data array, or nothing when data is any other kind,
        /// so callers can count, search or take Max without checking the kind first.
        /// </summary>
        private static IEnumerable<JsonElement> Rows(JsonElement answer)
        {
            // the procedures' callers answer an empty object where there are no rows
            var data = answer.GetProperty("data");
            return data.ValueKind == JsonValueKind.Array ? data.EnumerateArray() : [];
        }

        /// <summary>
        /// Picks the one row whose column holds value as a string. Single throws when no row or
        /// more than one row matches, which fails the test, so every name looked up this way must
        /// occur once in the answer.
        /// </summary>
        private static JsonElement Row(JsonElement answer, string column, string value)
        {
            return Rows(answer).Single(x => x.GetProperty(column).GetString() == value);
        }

        /// <summary>
        /// Sends the id as the form's Id text field and the file as Image named picture.png. The
        /// refusal checks pass a null token and expect a false status.
        /// </summary>
        private async Task<JsonElement> Upload(string path, int id, string token)
        {
            return await api.Upload(path, new() { ["Id"] = id.ToString() }, "Image", "picture.png", token);
        }

        [Fact]
        public async Task C1_Portfolios()
        {
            string token = await api.AdminToken();
            Assert.True((await api.Post("Portfolio/Save", new { PortfolioName = "Physiotherapy", OrderBy = 1 }, token)).GetProperty("status").GetBoolean());
            // The new id is not taken from the Save answer but read from the GetAll row that
            // carries this portfolio name.
            int id = Row(await api.Post("Portfolio/GetAll", new { }, token), "PortfolioName", "Physiotherapy").GetProperty("PortfolioId").GetInt32();

            var image = await Upload("Portfolio/AddPortfolioImage", id, token);
            // The stored name is the upload's base name, a portfolio suffix and the id, keeping
            // the extension: for id 5 the data is picture_portfolio5.png.
            Assert.Equal("picture_portfolio" + id + ".png", image.GetProperty("data").GetString());
            // The same upload without a token answers a false status.
            Assert.False((await Upload("Portfolio/AddPortfolioImage", id, null)).GetProperty("status").GetBoolean());
            // A form without its file is posted only for its effect on the stored image, which
            // GetById checks below; its answer is not asserted.
            await api.Post("Portfolio/AddPortfolioImage", ApiFactory.NoFile(new() { ["Id"] = id.ToString() }), token);
            // A file named by ApiFactory.TooLongName makes the upload answer a false status.
            Assert.False((await api.Upload("Portfolio/AddPortfolioImage", new() { ["Id"] = id.ToString() }, "Image", ApiFactory.TooLongName, token)).GetProperty("status").GetBoolean());
            var byId = await api.Post("Portfolio/GetById", new { Id = id }, token);
            // After the refused and the file-less uploads, GetById still shows the name from the
            // first upload.
            Assert.Equal("picture_portfolio" + id + ".png", byId.GetProperty("data").GetProperty("Image").GetString());
        }

        [Fact]
        public async Task C2_ServicesAndPackagesOfAPortfolio()
        {
            // The stored access token is marked as valid up to two hours ago, which makes the
            // service saves below call the token endpoint with the refresh token before they reach
            // Zoho.
            api.SetZohoAccessToken("expired-token", DateTime.Now.AddHours(-2));
            string token = await api.AdminToken();
            // Unlike C1, no OrderBy is sent, so that field is optional for Save.
            await api.Post("Portfolio/Save", new { PortfolioName = "Home Nursing" }, token);
            int portfolioId = Row(await api.Post("Portfolio/GetAll", new { }, token), "PortfolioName", "Home Nursing").GetProperty("PortfolioId").GetInt32();
            // IsPackage 0 saves a plain service with its own charge, and the message differs from
            // the one a package save answers.
            var saved = await api.Post("Service/Save", new { ServiceName = "Wound dressing", PortfolioId = portfolioId, Charge = 150, IsPackage = 0 }, token);
            Assert.Equal("Service saved successfully.", saved.GetProperty("message").GetString());
            int serviceId = Row(await api.Post("Service/GetByPortfolioId", new { Id = portfolioId }, token), "ServiceName", "Wound dressing").GetProperty("ServiceId").GetInt32();
            // An image upload for the service without a token is refused just as for a portfolio.
            Assert.False((await Upload("Service/AddServiceImage", serviceId, null)).GetProperty("status").GetBoolean());
            await Upload("Service/AddServiceImage", serviceId, token);
            // As in C1, a form without its file and an overlong file name must leave the stored
            // image untouched.
            await api.Post("Service/AddServiceImage", ApiFactory.NoFile(new() { ["Id"] = serviceId.ToString() }), token);
            Assert.False((await api.Upload("Service/AddServiceImage", new() { ["Id"] = serviceId.ToString() }, "Image", ApiFactory.TooLongName, token)).GetProperty("status").GetBoolean());
            // The service suffix differs from the portfolio one: for id 8 the image is
            // picture_service8.png.
            Assert.Equal("picture_service" + serviceId + ".png", (await api.Post("Service/GetById", new { Id = serviceId }, token)).GetProperty("data").GetProperty("Image").GetString());

            // IsPackage 1 saves a package whose PackageServices hold one visit of the plain
            // service on day 1 without teleconsultation, and no Charge is sent for it.
            var package = await api.Post("Service/Save", new { ServiceName = "Dressing week", PortfolioId = portfolioId, IsPackage = 1,
                PackageServices = new[] { new { ServiceId = serviceId, VisitDay = "1", TeleConsultation = "No" } } }, token);
            Assert.Equal("Package saved successfully.", package.GetProperty("message").GetString());
            // GetAll nests each package's PackageServices in its row, so the first entry must
            // point back at the plain service.
            var all = Row(await api.Post("Service/GetAll", new { }, token), "ServiceName", "Dressing week");
            Assert.Equal(serviceId, all.GetProperty("PackageServices")[0].GetProperty("ServiceId").GetInt32());
            int packageId = all.GetProperty("ServiceId").GetInt32();
            // GetById adds the portfolio name and gives each visit its package, service and
            // portfolio ids, with VisitDay and TeleConsultation coming back as the strings sent.
            var byId = (await api.Post("Service/GetById", new { Id = packageId }, token)).GetProperty("data");
            Assert.Equal("Home Nursing", byId.GetProperty("PortfolioName").GetString());
            var visit = byId.GetProperty("PackageServices").EnumerateArray().Single();
            Assert.Equal(packageId, visit.GetProperty("PackageId").GetInt32());
            Assert.Equal(serviceId, visit.GetProperty("ServiceId").GetInt32());
            Assert.Equal(portfolioId, visit.GetProperty("PortfolioId").GetInt32());
            Assert.Equal("1", visit.GetProperty("VisitDay").GetString());
            Assert.Equal("No", visit.GetProperty("TeleConsultation").GetString());

            // each gets its Zoho item, after a refresh of the expired access token; an update goes to that item
            var services = await ApiFactory.Until(() => api.Post("Service/GetByPortfolioId", new { Id = portfolioId }, token),
                x => Rows(x).All(row => row.GetProperty("ZohoServiceId").ValueKind == JsonValueKind.String));
            // Once every row of the portfolio carries a string ZohoServiceId, the item id of the
            // plain service is kept for the update check below.
            string itemId = Row(services, "ServiceName", "Wound dressing").GetProperty("ZohoServiceId").GetString();
            // Received answers the recorded outgoing requests, each with its method, path, body,
            // status and answer.
            var requests = (await api.Received()).GetProperty("requests").EnumerateArray();
            // the two saves refresh at once: the token stored is the one of either refresh
            var refreshes = requests.Where(x => x.GetProperty("path").GetString() == "/oauth/v2/token"
                && x.GetProperty("body").TryGetProperty("refresh_token", out var sent) && sent.GetString() == "CHANGE_ME_REFRESH_TOKEN").ToList();
            // The single ZohoAuthentication row must hold an access_token that one of those
            // refresh answers returned.
            using (var db = api.Db())
                Assert.Contains(db.ZohoAuthentication.Single().AccessToken, refreshes.Select(refresh => refresh.GetProperty("answer").GetProperty("access_token").GetString()));

            // Saving again with the existing ServiceId and a charge of 175 updates the service,
            // which sends a PUT for its Zoho item.
            await api.Post("Service/Save", new { ServiceId = serviceId, ServiceName = "Wound dressing", PortfolioId = portfolioId, Charge = 175, IsPackage = 0 }, token);
            // Matches a PUT whose path is the item's path followed by a query string; requiring
            // the ? keeps item 12 from also matching item 123.
            Func<JsonElement, bool> itemUpdate = r => r.GetProperty("method").GetString() == "PUT" && r.GetProperty("path").GetString().StartsWith("/books/v3/items/" + itemId + "?");
            // Waits until such a PUT is recorded, then requires that there is exactly one of them.
            var update = (await ApiFactory.Until(api.Received, x => x.GetProperty("requests").EnumerateArray().Any(itemUpdate)))
                .GetProperty("requests").EnumerateArray().Single(itemUpdate);
            Assert.StartsWith("/books/v3/items/" + itemId + "?", update.GetProperty("path").GetString());
            Assert.Equal(200, update.GetProperty("status").GetInt32());
            // The new charge of 175 travels as the rate of the item.
            Assert.Equal(175, update.GetProperty("body").GetProperty("rate").GetDecimal());
        }

        [Fact]
        public async Task C3_Offers()
        {
            string token = await api.AdminToken();
            // An offer is saved with an empty image and carries no name to look it up by.
            Assert.True((await api.Post("Offer/Save", new { Image = "" }, token)).GetProperty("status").GetBoolean());
            // The offer just saved is taken to be the one with the highest OfferId in the GetAll
            // list.
            int id = Rows(await api.Post("Offer/GetAll", new { }, token)).Max(x => x.GetProperty("OfferId").GetInt32());
            await Upload("Offer/AddOfferImage", id, token);
            // Only the prefix is checked here; the full stored name is checked once the refusals
            // below have run.
            Assert.StartsWith("picture", (await api.Post("Offer/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Image").GetString());
            // a failed upload and a form without its file keep the stored image; an update keeps who added the offer
            Assert.False((await api.Upload("Offer/AddOfferImage", new() { ["Id"] = id.ToString() }, "Image", ApiFactory.TooLongName, token)).GetProperty("status").GetBoolean());
            await api.Post("Offer/AddOfferImage", ApiFactory.NoFile(new() { ["Id"] = id.ToString() }), token);
            // The offer suffix is spelt with a capital O, unlike the portfolio and service ones:
            // for id 3 the image is picture_Offer3.png.
            Assert.Equal("picture_Offer" + id + ".png", (await api.Post("Offer/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Image").GetString());
            // The update sends back the current image name, so the save itself leaves the stored
            // image as it is.
            Assert.Equal(42, await api.AddedByAfter("Offer", "OfferId", id, () => api.Post("Offer/Save", new { OfferId = id, Image = "picture_Offer" + id + ".png" }, token)));
        }

        [Fact]
        public async Task C4_LabsWithTheirTechnicianRefusingADuplicateName()
        {
            string token = await api.AdminToken();
            int technicianId;
            // The technician is written straight to the database, and the UserId generated on
            // SaveChanges becomes the lab's LabTechnicianId.
            using (var db = api.Db())
            {
                var technician = new UserEntity { UserName = "Lab Technician", RoleId = 7 };
                db.Users.Add(technician);
                db.SaveChanges();
                technicianId = technician.UserId;
            }
            await api.Post("LabDepartment/Save", new { LabDeptName = "Microbiology" }, token);
            int deptId = Row(await api.Post("LabDepartment/GetAll", new { }, token), "LabDeptName", "Microbiology").GetProperty("LabDeptId").GetInt32();
            // The same anonymous object is posted twice, so the second save differs from the first
            // only in coming after it.
            var lab = new { LabName = "North Lab", Location = "Riyadh", LabDeptId = deptId, LabTechnicianId = technicianId, Status = "Active" };

            Assert.True((await api.Post("Lab/Save", lab, token)).GetProperty("status").GetBoolean());
            var duplicate = await api.Post("Lab/Save", lab, token);
            // The second save with the same LabName answers false with the duplicate-name message.
            Assert.False(duplicate.GetProperty("status").GetBoolean());
            Assert.Equal("Lab Name already exists.", duplicate.GetProperty("message").GetString());

            // GetAll joins in the technician's user name and the department name for each lab.
            var row = Row(await api.Post("Lab/GetAll", new { }, token), "LabName", "North Lab");
            Assert.Equal("Lab Technician", row.GetProperty("LabTechnicianName").GetString());
            Assert.Equal("Microbiology", row.GetProperty("LabDeptName").GetString());
            await api.Post("Lab/UpdateStatus", new { Id = row.GetProperty("LabId").GetInt32(), Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("Lab/GetById", new { Id = row.GetProperty("LabId").GetInt32() }, token)).GetProperty("data").GetProperty("Status").GetString());
            int labId = row.GetProperty("LabId").GetInt32();
            // The update sends neither Location nor LabTechnicianId, and AddedByAfter gets
            // Loborations and LabId with this lab id; as in the other tests it must yield 42.
            Assert.Equal(42, await api.AddedByAfter("Loborations", "LabId", labId, () => api.Post("Lab/Save", new { LabId = labId, lab.LabName, lab.LabDeptId, Status = "Active" }, token)));

            // Id 99999 belongs to no lab, and the answer is the no-data message with an empty data
            // object.
            var missing = await api.Post("Lab/GetById", new { Id = 99999 }, token);
            Assert.Equal("No data found.", missing.GetProperty("message").GetString());
            Assert.Empty(missing.GetProperty("data").EnumerateObject());
        }

        [Fact]
        public async Task C5_LabDepartments()
        {
            string token = await api.AdminToken();
            await api.Post("LabDepartment/Save", new { LabDeptName = "Biochemistry", Status = "Active" }, token);
            var again = await api.Post("LabDepartment/Save", new { LabDeptName = "Biochemistry", Status = "Active" }, token);
            // The refusal of a second department with the same name is checked as a status and
            // message tuple.
            Assert.Equal((false, "Lab Department already exists."), (again.GetProperty("status").GetBoolean(), again.GetProperty("message").GetString()));
            var row = Row(await api.Post("LabDepartment/GetAll", new { }, token), "LabDeptName", "Biochemistry");
            int id = row.GetProperty("LabDeptId").GetInt32();
            await api.Post("LabDepartment/UpdateStatus", new { Id = id, Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("LabDepartment/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Status").GetString());
            // The update re-sends the department's own name along with its LabDeptId.
            Assert.Equal(42, await api.AddedByAfter("LabDepartment", "LabDeptId", id, () => api.Post("LabDepartment/Save", new { LabDeptId = id, LabDeptName = "Biochemistry", Status = "Active" }, token)));
        }

        [Fact]
        public async Task C6_LabTestsAndTheTestsOfALabPackage()
        {
            string token = await api.AdminToken();
            // A cost of 80.5 is sent to check below that a fractional cost comes back unchanged.
            await api.Post("LabTest/Save", new { LabTestName = "Lipid profile", Cost = 80.5, Status = "Active" }, token);
            await api.Post("LabTest/Save", new { LabTestName = "HbA1c", Cost = 60, Status = "Active" }, token);
            var all = await api.Post("LabTest/GetAll", new { }, token);
            int lipid = Row(all, "LabTestName", "Lipid profile").GetProperty("LabTestId").GetInt32();
            int hba1c = Row(all, "LabTestName", "HbA1c").GetProperty("LabTestId").GetInt32();
            // The link of Lipid profile to package 41 is inserted directly; ExecuteSqlRaw turns
            // {0} into a parameter holding the lipid id.
            using (var db = api.Db())
                db.Database.ExecuteSqlRaw("INSERT INTO LabPackageTest (LabPackageId, LabTestId) VALUES (41, {0})", lipid);

            // GetLabTestsByPackageId lists the tests linked to package 41, which here is the Lipid
            // profile alone, with its cost as a decimal.
            var inPackage = await api.Post("LabTest/GetLabTestsByPackageId", new { Id = 41 }, token);
            Assert.Equal(80.5m, Row(inPackage, "LabTestName", "Lipid profile").GetProperty("Cost").GetDecimal());
            Assert.Single(Rows(inPackage));
            // GetAllFilteredLabTests with the package id lists tests outside that package: HbA1c
            // is in the list, Lipid profile is not.
            var filtered = Rows(await api.Post("LabTest/GetAllFilteredLabTests", new { Id = 41 }, token)).Select(x => x.GetProperty("LabTestId").GetInt32()).ToList();
            Assert.Contains(hba1c, filtered);
            Assert.DoesNotContain(lipid, filtered);

            await api.Post("LabTest/UpdateStatus", new { Id = hba1c, Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("LabTest/GetById", new { Id = hba1c }, token)).GetProperty("data").GetProperty("Status").GetString());
            // Once HbA1c is InActive it drops out of the filtered list as well, so the list leaves
            // out inactive tests too.
            Assert.DoesNotContain(Rows(await api.Post("LabTest/GetAllFilteredLabTests", new { Id = 41 }, token)), x => x.GetProperty("LabTestId").GetInt32() == hba1c);
            // The update sends HbA1c back as Active with the same cost.
            Assert.Equal(42, await api.AddedByAfter("LabTest", "LabTestId", hba1c, () => api.Post("LabTest/Save", new { LabTestId = hba1c, LabTestName = "HbA1c", Cost = 60, Status = "Active" }, token)));
        }

        [Fact]
        public async Task C7_Manufacturers()
        {
            string token = await api.AdminToken();
            await api.Post("Manufacturer/Save", new { ManufacturerName = "Gulf Pharma", Status = "Active" }, token);
            // GetAll is posted with Id 0, as it is for medicine categories below.
            int id = Row(await api.Post("Manufacturer/GetAll", new { Id = 0 }, token), "ManufacturerName", "Gulf Pharma").GetProperty("ManufacturerId").GetInt32();
            // UpdateStatus takes the id and the new status text, and GetById shows the change.
            await api.Post("Manufacturer/UpdateStatus", new { Id = id, Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("Manufacturer/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Status").GetString());
            Assert.Equal(42, await api.AddedByAfter("Manufacturer", "ManufacturerId", id, () => api.Post("Manufacturer/Save", new { ManufacturerId = id, ManufacturerName = "Gulf Pharma", Status = "Active" }, token)));
        }

        [Fact]
        public async Task C8_MedicineCategories()
        {
            string token = await api.AdminToken();
            await api.Post("MedicineCategory/Save", new { CategoryName = "Antibiotic", Status = "Active" }, token);
            // Categories are looked up by CategoryName and carry their id as MedicineCategoryId.
            int id = Row(await api.Post("MedicineCategory/GetAll", new { Id = 0 }, token), "CategoryName", "Antibiotic").GetProperty("MedicineCategoryId").GetInt32();
            await api.Post("MedicineCategory/UpdateStatus", new { Id = id, Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("MedicineCategory/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Status").GetString());
            // The update re-sends the category name with its id and Active.
            Assert.Equal(42, await api.AddedByAfter("MedicineCategory", "MedicineCategoryId", id, () => api.Post("MedicineCategory/Save", new { MedicineCategoryId = id, CategoryName = "Antibiotic", Status = "Active" }, token)));
        }

        [Fact]
        public async Task C9_MedicinesTheirStockAndTheAvailableOnes()
        {
            string token = await api.AdminToken();
            await api.Post("MedicineCategory/Save", new { CategoryName = "Antipyretic", Status = "Active" }, token);
            await api.Post("Manufacturer/Save", new { ManufacturerName = "Riyadh Labs", Status = "Active" }, token);
            // Category and manufacturer are saved above, and their ids are found by the names just
            // used.
            int categoryId = Row(await api.Post("MedicineCategory/GetAll", new { Id = 0 }, token), "CategoryName", "Antipyretic").GetProperty("MedicineCategoryId").GetInt32();
            int manufacturerId = Row(await api.Post("Manufacturer/GetAll", new { Id = 0 }, token), "ManufacturerName", "Riyadh Labs").GetProperty("ManufacturerId").GetInt32();
            // The medicine refers to both ids and starts with a quantity of 40.
            await api.Post("Medicine/Save", new { MedicineName = "Ibuprofen", MedicineCategoryId = categoryId, ManufacturerId = manufacturerId, Quantity = 40, Status = "Active" }, token);

            // GetAll resolves the category and manufacturer ids to their names.
            var row = Row(await api.Post("Medicine/GetAll", new { }, token), "MedicineName", "Ibuprofen");
            Assert.Equal("Antipyretic", row.GetProperty("CategoryName").GetString());
            Assert.Equal("Riyadh Labs", row.GetProperty("ManufacturerName").GetString());
            // GetMedicineStock reports the quantity of 40 saved above.
            Assert.Equal(40, Row(await api.Post("Medicine/GetMedicineStock", new { }, token), "MedicineName", "Ibuprofen").GetProperty("Quantity").GetInt32());
            // GetAllAvailableMedicine lists Ibuprofen while it is Active and leaves it out once
            // UpdateStatus makes it InActive.
            Assert.Contains(Rows(await api.Post("Medicine/GetAllAvailableMedicine", new { }, token)), x => x.GetProperty("MedicineName").GetString() == "Ibuprofen");

            int id = row.GetProperty("MedicineId").GetInt32();
            await api.Post("Medicine/UpdateStatus", new { Id = id, Status = "InActive" }, token);
            Assert.Equal("InActive", (await api.Post("Medicine/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("Status").GetString());
            Assert.DoesNotContain(Rows(await api.Post("Medicine/GetAllAvailableMedicine", new { }, token)), x => x.GetProperty("MedicineName").GetString() == "Ibuprofen");
            // The update keeps the InActive status along with the other fields.
            Assert.Equal(42, await api.AddedByAfter("Medicine", "MedicineId", id, () => api.Post("Medicine/Save", new { MedicineId = id, MedicineName = "Ibuprofen", MedicineCategoryId = categoryId, ManufacturerId = manufacturerId, Quantity = 40, Status = "InActive" }, token)));
        }

        [Fact]
        public async Task C10_FavouriteMedicines()
        {
            string token = await api.AdminToken();
            // Both medicines are saved with no category or manufacturer.
            await api.Post("Medicine/Save", new { MedicineName = "Amoxicillin", Status = "Active" }, token);
            await api.Post("Medicine/Save", new { MedicineName = "Cetirizine", Status = "Active" }, token);
            var all = await api.Post("Medicine/GetAll", new { }, token);
            int first = Row(all, "MedicineName", "Amoxicillin").GetProperty("MedicineId").GetInt32();
            int second = Row(all, "MedicineName", "Cetirizine").GetProperty("MedicineId").GetInt32();

            // MedicineIds is a single comma-separated string, for ids 12 and 13 the text "12,13".
            await api.Post("Home/SaveFavouriteMedicine", new { MedicineIds = first + "," + second }, token);
            Assert.Equal(2, Rows(await api.Post("Home/GetFavouriteMedicine", new { }, token)).Count());
            // AddRemoveFavouriteMedicine on an id that is already a favourite removes it, leaving
            // only Cetirizine.
            await api.Post("Home/AddRemoveFavouriteMedicine", new { Id = first }, token);
            Assert.Equal("Cetirizine", Rows(await api.Post("Home/GetFavouriteMedicine", new { }, token)).Single().GetProperty("MedicineName").GetString());
        }

        [Fact]
        public async Task C11_SupplyRequests()
        {
            string token = await api.AdminToken();
            // Requests go as a supplyRequestEntities list, here one request for 10 gloves under
            // item code GLV-1.
            await api.Post("SupplyRequest/AddSupplyRequest", new { supplyRequestEntities = new[] { new { ItemCode = "GLV-1", Description = "Gloves", Quantity = 10 } } }, token);
            // a failing save keeps the pending requests; no token, no list
            Assert.False((await api.Post("SupplyRequest/Save", new { supplyRequestEntities = new object[] { null } }, token)).GetProperty("status").GetBoolean());
            Assert.Equal("Invalid token. Please login again.", (await api.Post("SupplyRequest/GetAll", new { })).GetProperty("message").GetString());
            int id = Row(await api.Post("SupplyRequest/GetAll", new { }, token), "ItemCode", "GLV-1").GetProperty("SupplyRequestId").GetInt32();
            await api.Post("SupplyRequest/UpdateStatus", new { Id = id, Status = "Rejected" }, token);
            // GetById answers its data as an array, here of a single row.
            var rejected = Rows(await api.Post("SupplyRequest/GetById", new { Id = id }, token)).Single();
            // A rejected request has a null ApprovedBy.
            Assert.Equal(("Rejected", JsonValueKind.Null), (rejected.GetProperty("Status").GetString(), rejected.GetProperty("ApprovedBy").ValueKind));
            // UpdateStatus for an id no request has answers a false status.
            Assert.False((await api.Post("SupplyRequest/UpdateStatus", new { Id = 99999, Status = "Approved" }, token)).GetProperty("status").GetBoolean());
            // The quantity of the rejected request is changed to 12 before it is approved.
            await api.Post("SupplyRequest/UpdateSupplyRequest", new { SupplyRequestId = id, ItemCode = "GLV-1", Description = "Gloves", Quantity = 12 }, token);
            await api.Post("SupplyRequest/UpdateStatus", new { Id = id, Status = "Approved" }, token);

            var row = Rows(await api.Post("SupplyRequest/GetById", new { Id = id }, token)).Single();
            Assert.Equal(12, row.GetProperty("Quantity").GetInt32());
            Assert.Equal("Approved", row.GetProperty("Status").GetString());
            // RequestedBy gives the user name of the administrator who added the request.
            Assert.Equal("Administrator", row.GetProperty("RequestedBy").GetString());
        }

        [Fact]
        public async Task C12_DriversRefusingATakenMobile()
        {
            string token = await api.AdminToken();
            // Mobile is sent as this encoded string, and the second save with the same value is
            // refused for the taken number.
            var driver = new { DriverName = "Omar", Mobile = "b21hcg==", DrivingLicenceNumber = "DL-77", LiecenceType = "Heavy" };
            Assert.True((await api.Post("Driver/Save", driver, token)).GetProperty("status").GetBoolean());
            var taken = await api.Post("Driver/Save", driver, token);
            Assert.Equal("User already exist with this mobile number.", taken.GetProperty("message").GetString());

            // GetAll gives the driver's UserId, which is the id GetById takes.
            int userId = Row(await api.Post("Driver/GetAll", new { }, token), "DriverName", "Omar").GetProperty("UserId").GetInt32();
            Assert.Equal("DL-77", (await api.Post("Driver/GetById", new { Id = userId }, token)).GetProperty("data").GetProperty("DrivingLicenceNumber").GetString());
        }

        [Fact]
        public async Task C13_Ambulances()
        {
            string token = await api.AdminToken();
            await api.Post("Ambulance/Save", new { AmbulanceNumber = "AMB-9", AmbulanceType = "ALS", Status = "Active" }, token);
            int id = Row(await api.Post("Ambulance/GetAll", new { }, token), "AmbulanceNumber", "AMB-9").GetProperty("AmbulanceId").GetInt32();
            // Saving with the AmbulanceId changes the type from ALS to BLS and answers the update
            // message instead of a new one.
            var updated = await api.Post("Ambulance/Save", new { AmbulanceId = id, AmbulanceNumber = "AMB-9", AmbulanceType = "BLS", Status = "Active" }, token);
            Assert.Equal("Ambulance updated successfully.", updated.GetProperty("message").GetString());
            Assert.Equal("BLS", (await api.Post("Ambulance/GetById", new { Id = id }, token)).GetProperty("data").GetProperty("AmbulanceType").GetString());
            // The update re-sends the values just saved for this ambulance.
            Assert.Equal(42, await api.AddedByAfter("Ambulance", "AmbulanceId", id, () => api.Post("Ambulance/Save", new { AmbulanceId = id, AmbulanceNumber = "AMB-9", AmbulanceType = "BLS", Status = "Active" }, token)));
        }
    }
}
