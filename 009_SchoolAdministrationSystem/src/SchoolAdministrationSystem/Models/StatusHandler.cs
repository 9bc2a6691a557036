namespace SchoolAdministrationSystem.Models
{
    public static class StatusHandler
    {
        /// <summary>
        /// The Bootstrap colour class of a status button; an unknown status is grey.
        /// </summary>
        public static string StatusFocus(string status)
        {
            switch (status?.ToLower())
            {
                case "active":
                case "accepted":
                    return "btn-success";
                case "pending":
                    return "btn-warning";
                case "disabled":
                case "rejected":
                    return "btn-danger";
                default:
                    return "btn-secondary";
            }
        }
    }
}
