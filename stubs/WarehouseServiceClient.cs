// Stand-in for the warehouse service, a server that cannot be had: it answers the user's
// permissions from a file that maps user ids to permission ids, whose path is the setting
// WarehouseService.PermissionsFile (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraririxKernel;
using DraririxKernel.Extensions;
using Now.Business.WarehouseService;

namespace Now.Business.Clients
{
    public class WarehouseServiceClient : IWarehouseServiceClient
    {
        public GetUserPermissionsResult GetUserPermissions(GetUserPermissionsParameters parameters)
        {
            var file = File.ReadAllText(DraririxConfig.AppSettings.GetPath("WarehouseService.PermissionsFile"));
            int[] ids;
            file.DeserializeFromJson<Dictionary<Guid, int[]>>().TryGetValue(parameters.UserId, out ids);
            return new GetUserPermissionsResult
            {
                Permissions = (ids ?? new int[0]).Select(id => new Permission { Id = id }).ToArray()
            };
        }
    }
}
