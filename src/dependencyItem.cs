/*
 * Holds one dependency's download URL, executable name, type and display name as strings.
 */
namespace simpleCustomerInstall
{
    public class dependencyItem
    {
        public string downloadURL { get; set; }
        public string exeName { get; set; }
        public string type { get; set; }
        public string displayName { get; set; }
    }
}
