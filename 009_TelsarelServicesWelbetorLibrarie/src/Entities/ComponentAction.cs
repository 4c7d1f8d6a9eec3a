/*
 * Plain holder that pairs a component id with a task type, its instruction text and the component
 * status last seen; nothing is set by default.
 */
using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;

namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    public class ComponentAction
    {
        public int              ComponentId                 { get; set; }

        public TaskType         Type                        { get; set; }

        public string           Instructions                { get; set; }

        public ComponentStatus  LastKnownStatus             { get; set; }

        public ComponentAction()
        { }
    }
}
