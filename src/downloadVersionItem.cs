/*
 * Pairs a version number string with its list of dependency items.
 */
using System.Collections.Generic;

namespace simpleCustomerInstall
{
    public class downloadVersionItem
    {
        public string versionNumber { get; set; }
        public List<dependencyItem> dependencies { get; set; }

    }
}
