/*
 * Plain data holder with two string properties and one flag; it has no logic.
 */
namespace ZalnoNia
{
    public class SHosting
    {
        public string root_folder { get; set; }

        public string root_url { get; set; }

        public bool serv_videos { get; set; }
    }
}
