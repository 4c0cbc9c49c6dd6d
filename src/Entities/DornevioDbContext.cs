/*
 * EF Core context that exposes the application's tables and stored-procedure result types as DbSet
 * properties and reads its own configuration whenever it is configured. OnConfiguring builds
 * configuration from appsettings.json, an environment-specific settings file and environment
 * variables, then picks a provider from the DatabaseProvider setting. OnModelCreating finds every
 * property whose name starts with hth_ or PKG_ and maps its element type to no table. A new
 * procedure-result set therefore needs one of those prefixes, or EF Core will expect a table for
 * it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using SqlServerStandIn;
using System.Data.Common;
using System.Linq.Expressions;

namespace DORNEVIO.Entities
{
    /// <summary>
    /// No constructor takes options, so all connection setup happens in OnConfiguring.
    /// </summary>
    public class DornevioDbContext : DbContext
    {
        // user
        public virtual DbSet<UserEntity?> Users { get; set; }
        public virtual DbSet<ClinicianPortfolioEntity?> ClinicianPortfolio { get; set; }
        public virtual DbSet<UserSpecialityEntity?> UserSpeciality { get; set; }
        public virtual DbSet<AppointmentEntity?> Appointments { get; set; }
        public virtual DbSet<AppointmentResourcesEntity?> AppointmentResources { get; set; }
        public virtual DbSet<NotificationsEntity?> Notifications { get; set; }
        public virtual DbSet<CountryEntity?> Country { get; set; }
        public virtual DbSet<LanguageEntity?> Language { get; set; }
        /// <summary>
        /// Table mapping is decided by the DbSet property name, not its element type, so renaming
        /// one of these sets changes how its type is mapped.
        /// </summary>
        public virtual DbSet<TodayAppointmentEntity?> hth_GetAllTodayAppointments { get; set; }
        public virtual DbSet<PhysicianSlots?> hth_GetPhysicianSlots { get; set; }
        /// <summary>
        /// This set and the next share one element type; model configuration is per type, so both
        /// get the same mapping.
        /// </summary>
        public virtual DbSet<AvlPhysiciansBetweenGivenSlots?> hth_GetAvlPhysiciansBetweenGivenSlots { get; set; }
        public virtual DbSet<AvlPhysiciansBetweenGivenSlots?> hth_GetAvlPhysiciansBetweenGivenSlotsNew { get; set; }
        public virtual DbSet<AvlDriversBetweenGivenSlots?> hth_GetAvlDriversBetweenGivenSlots { get; set; }
        public virtual DbSet<AvlDriversBetweenGivenSlots?> hth_GetAvlDriversBetweenGivenSlotsNew { get; set; }

        // Loboratory
        public virtual DbSet<LabEntity?> Loborations { get; set; }
        public virtual DbSet<LabTestEntity?> LabTest { get; set; }
        public virtual DbSet<LabDepartmentEntity?> LabDepartment { get; set; }

        //audit log
        public virtual DbSet<AuditLogEntity> AuditLog { get; set; }
        public virtual DbSet<AuditLogInfo> hth_GetAuditLog { get; set; }

        //add pharmacy
        public virtual DbSet<AppointmentPrescriptionEntity?> AppointmentPrescription { get; set; }
        public virtual DbSet<MedicineCategoryEntity?> MedicineCategory { get; set; }
        public virtual DbSet<ManufacturerEntity?> Manufacturer { get; set; }
        public virtual DbSet<AllMedicine> hth_GetAllMedicine { get; set; }
        public virtual DbSet<MedicineEntity?> Medicine { get; set; }

        //Appoitment Transaction
        public virtual DbSet<AppointmentTranEntity?> AppointmentTran { get; set; }
        public virtual DbSet<Configs> hth_GetConfigValues { get; set; }
        /// <summary>
        /// Both this set and the next yield AllAppointmentInfo, so the loop in OnModelCreating maps
        /// that type twice, with the same result.
        /// </summary>
        public virtual DbSet<AllAppointmentInfo> hth_GetAllAppointmentsByRole { get; set; }
        public virtual DbSet<AllAppointmentInfo> hth_GetAllAppointmentsByRoleNew { get; set; }
        public virtual DbSet<SupplyRequestEntity?> SupplyRequest { get; set; }

        //Medicine inventory
        public virtual DbSet<MedicineStock?> hth_GetMedicineStockDetails { get; set; }
        public virtual DbSet<AvailableMedicine?> hth_GetAllAvailableMedicine { get; set; }
        public virtual DbSet<LabTestDropDown> hth_GetFilteredLabTests { get; set; }
        public virtual DbSet<LabTestDropDown> hth_GetLabTestsByPackageId { get; set; }

        // patient Details New 
        public virtual DbSet<PatientDetails> PatientDetails { get; set; }
        public virtual DbSet<PatientDetailsInfo> PKG_GetPatientDetailsInfo { get; set; }
        public virtual DbSet<AppointmentVitalsEntity?> AppointmentVitals { get; set; }
        public virtual DbSet<AppointmentAllergiesEntity?> AppointmentAllergies { get; set; }

        public virtual DbSet<AmbulanceEntity?> Ambulance { get; set; }
        public virtual DbSet<DriverEntity?> Driver { get; set; }
        public virtual DbSet<ServiceEntity?> Service { get; set; }
        public virtual DbSet<PortfolioEntity?> Portfolio { get; set; }
        public virtual DbSet<AppointmentDashboard> hth_AppointmentDashboard { get; set; }
        public virtual DbSet<PatientVitalsEntity?> PatientVitals { get; set; }
        
        public virtual DbSet<PatientEducationEntity?> PatientEducation { get; set; }
        public virtual DbSet<AppointmentCarePlanEntity?> AppointmentCarePlan { get; set; }
       
        public virtual DbSet<ClinicalPhotographyEntity?> ClinicalPhotography { get; set; }
        public virtual DbSet<EndorsementFileEntity?> EndorsementFile { get; set; }
        public virtual DbSet<OfferEntity?> Offer { get; set; }
        public virtual DbSet<FavouriteMedicineEntity?> FavouriteMedicine { get; set; }
        public virtual DbSet<ChatEntity?> Chat { get; set; }
        public virtual DbSet<PatientAddressEntity?> PatientAddress { get; set; }
        public virtual DbSet<AppointmentPaymentEntity?> AppointmentPayment { get; set; }
        public virtual DbSet<ZohoBooksEntity?> ZohoAuthentication { get; set; }
        public virtual DbSet<PatientNoteEntity?> PatientNote { get; set; }
        /// <summary>
        /// CommoneRes is mapped to no table through this prefixed name, so it can only be read from
        /// raw SQL.
        /// </summary>
        public virtual DbSet<CommoneRes> hth_CancelAppointments { get; set; }
        public virtual DbSet<AppointmentOptionalEntity?> AppointmentOptional { get; set; }
        public virtual DbSet<PackageServices> PackageServices { get; set; }
        /// <summary>
        /// PackageAppointment's jsonString is [NotMapped], so only Status is read from this result.
        /// </summary>
        public virtual DbSet<PackageAppointment> PKG_CREATE_APPOINTMENTS_FOR_PACKAGE { get; set; }
        public virtual DbSet<ConsultationDocuments?> ConsultationDocuments { get; set; }
        public virtual DbSet<GetFamilyMembersEntity> PKG_Get_Patient_Family_Members { get; set; }
        public virtual DbSet<UserFamilyMembersEntity?> UserFamilyMembers { get; set; }

        /// <summary>
        /// Runs when each context instance first needs its options, so every new context reads the
        /// JSON files and the environment again.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The base path is the application's base directory, not the working directory, and
            // appsettings.json is required, so a missing file throws on Build. With
            // ASPNETCORE_ENVIRONMENT set to Development the second file is
            // appsettings.Development.json; with it unset the name becomes appsettings..json,
            // which is optional and skipped. Later sources override earlier ones, so environment
            // variables win.
            IConfigurationRoot configuration = new ConfigurationBuilder()
               .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
               .AddJsonFile("appsettings.json")
               .AddJsonFile("appsettings." + Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") + ".json", optional: true)
               .AddEnvironmentVariables()
               .Build();

            // An ordinal, case-sensitive match: only the exact value SqlServerStandIn picks that
            // provider. Any other value or a missing key falls through to SQL Server with retry on
            // failure, under which user-started transactions must run inside the execution
            // strategy. Both paths use the IdentityConnection string.
            if (configuration["DatabaseProvider"] == "SqlServerStandIn")
                optionsBuilder.UseSqlServerStandIn(configuration.GetConnectionString("IdentityConnection"));
            else
            optionsBuilder.UseSqlServer(configuration.GetConnectionString("IdentityConnection"), options => options.EnableRetryOnFailure());
        }

        /// <summary>
        /// Entity types are otherwise discovered from the DbSet properties and their attributes,
        /// such as [Key] and [Keyless].
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // procedure results, read only through FromSqlRaw("exec ..."), get no table of their own
            foreach (var set in GetType().GetProperties().Where(x => x.Name.StartsWith("hth_") || x.Name.StartsWith("PKG_")))
                modelBuilder.Entity(set.PropertyType.GetGenericArguments()[0]).ToTable((string)null);
        }
    }
}
