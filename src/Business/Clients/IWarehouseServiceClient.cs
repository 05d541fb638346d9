/*
 * Contract for asking the warehouse service which permissions a user holds.
 */
using Now.Business.WarehouseService;

namespace Now.Business.Clients
{
    public interface IWarehouseServiceClient
    {
        GetUserPermissionsResult GetUserPermissions(GetUserPermissionsParameters parameters);
    }
}
