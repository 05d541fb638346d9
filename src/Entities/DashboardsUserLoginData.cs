using System;

namespace Now.Entities
{
    /// <summary>
    /// The signed-in user's record that the forms ticket carries as JSON.
    /// </summary>
    public class DashboardsUserLoginData
    {
        public string Fullname { get; set; }

        public string Login { get; set; }

        public DateTime? LoggedTime { get; set; }

        public DateTime? ExpiredTime { get; set; }

        public string UserID { get; set; }

        public int[] Permissions { get; set; }
    }
}
