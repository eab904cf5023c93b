namespace IXTADOR.Shared.Services.ClientResources.DataTransferObjects
{
    /// <summary>
    /// A client (customer) as listed by clientresources/v1/client. Clients without legacy data
    /// are left out of the program's lists.
    /// </summary>
    public class Client
    {
        public string _id { get; set; }

        public object LegacyData { get; set; }
    }
}
