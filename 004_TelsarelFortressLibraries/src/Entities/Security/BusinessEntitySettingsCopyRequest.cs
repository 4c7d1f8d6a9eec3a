/*
 * Names a setting by group and name, plus the business entity ids to copy it to.
 */
using System.Collections.Generic;

namespace Telsarel.Fortress.Libraries.Entities.Security
{
    public class BusinessEntitySettingsCopyRequest
    {
        public string SettingName { get; set; }

        public string SettingGroup { get; set; }

        public List<int> TargetBusinessEntityIds { get; set; }
    }
}
