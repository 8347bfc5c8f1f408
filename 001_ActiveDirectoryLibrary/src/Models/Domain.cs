/*
 * Data model holding a domain's name and its mode as text.
 */
namespace ActiveDirectoryLibrary.Models
{
    public class Domain
    {
        public string Name { get; set; }
        public string DomainMode { get; set; }
    }
}
