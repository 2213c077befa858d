/*
 * Holds one profile's settings as plain settable properties: an id and name, a network path, a
 * viewer address, two service or database strings, and contact, description and logo text. No
 * validation attributes are applied here.
 */
namespace TelnoTo.Client.Models
{
    public class ProfileModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public string UncNetworkPath { get; set; }
        public string ViewerAddress { get; set; }   

        public string StabibaseDb { get; set; }
        public string UploadService { get; set; }

        public string ProjectLeader { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string LogoUri { get; set; }
    }
}
