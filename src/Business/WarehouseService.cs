/*
 * Request and answer of the user permission query: a user id goes in, and an array of permission
 * ids comes out.
 */
using System;

namespace Now.Business.WarehouseService
{
    public class GetUserPermissionsParameters
    {
        public Guid UserId { get; set; }
    }

    public class GetUserPermissionsResult
    {
        public Permission[] Permissions { get; set; }
    }

    public class Permission
    {
        public int Id { get; set; }
    }
}
