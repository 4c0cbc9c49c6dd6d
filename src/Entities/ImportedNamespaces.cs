// Namespaces imported by existing files (using directives) that hold no types.
namespace DORNEVIO.Entities.QueryModel { }
namespace DORNEVIO.Entities.CustomJson { }
namespace DORNEVIO.VM { }
namespace DorneVioServices.VM { }
