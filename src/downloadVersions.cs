/*
 * Wraps the list of version entries, each with its own dependencies.
 */
using System.Collections.Generic;

namespace simpleCustomerInstall
{
    public class downloadVersions
    {
        public List<downloadVersionItem> versions { get; set; }
    }
}
