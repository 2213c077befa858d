/*
 * Flat record of one profile's settings: a UNC network path, viewer address, database and
 * upload-service strings, plus project leader, description and email, all as plain settable
 * properties.
 */
namespace TelnoTo.Shared
{
    /// <summary>
    /// Customer profile as the server stores it.
    /// </summary>
    public class Profile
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
    }
}
