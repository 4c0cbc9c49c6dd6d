namespace Valvavik.Helpers
{
    // AppointmentModel holds one as a field and calls none of its members; the audit rows are AuditLogEntity.
    public class AuditLog
    {
    }
}
