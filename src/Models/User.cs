/*
 * A plain pair of a string Uuid and an integer Wgid.
 */
namespace BrinoLia.UI.Models
{
    public class User
    {
        public string Uuid { get; set; }
        public int Wgid { get; set; }
    }
}
