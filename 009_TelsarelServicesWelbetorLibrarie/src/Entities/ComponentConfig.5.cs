using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Telsarel.Libraries.Logging;

using Telsarel.Services.Welbetor.Libraries.Entities.Enumerations;


namespace Telsarel.Services.Welbetor.Libraries.Entities
{
    /// <summary>
    /// Base class for all configuration classes.
    /// 
    /// This class is [de]serializable, so it can be stored in a db and communicated to UBs.
    /// </summary>
    public partial class ComponentConfig : DynamicConfigBase, Telsarel.Products.Libraries.Contracts.IAuditedEntity
    {

        /// <summary>
        /// Returns a JArray with merged items first, then profile-only items, then existing-only
        /// items. Neither input list's original order is kept.
        /// </summary>
        internal dynamic CombineAndMergeObjectConfigsFromProfile(List<dynamic> profileObjectList, List<dynamic> componentObjectList, InstallationType installationType, Dictionary<string, ProfileFieldExclusionType> profileExcludedFields)
        {
            Logger.Info("Begin: Parameters: profileObjectList={0}, componentObjectList={1}, installationType={2}, profileExcludedFields={3}", profileObjectList, componentObjectList, installationType, profileExcludedFields);

            JArray mergedJArray = new JArray();

            try
            {
                //get all taskDesc list in profile and component
                var profileTaskDeskList = profileObjectList.Select(o => new { Name = o.taskDesc }).ToList();
                // Anonymous types compare by value, so Intersect and Except below match on the
                // taskDesc value. These set operations also collapse repeated names into one
                // entry.
                var componentTaskDescList = componentObjectList.Select(o => new { Name = o.taskDesc }).ToList();

                //for the same taskdesc, combine them.
                var taskDescIntersect = profileTaskDeskList.Intersect(componentTaskDescList).ToList();

                Logger.Info("Objects which are both in the profile and the config (and will be merged): {0}", taskDescIntersect);

                //for the taskdesc in the profile without any taskdesc in the components. add it to the component.
                var taskDescOnlyInProfile = profileTaskDeskList.Except(taskDescIntersect).ToList();

                Logger.Info("Objects which are only in the profile (and will be copied over): {0}", taskDescOnlyInProfile);

                //for the taskdesc in the component without any taskdesc in the profile: keep it as it is.
                var taskDescOnlyInComponent = componentTaskDescList.Except(taskDescIntersect).ToList();

                Logger.Info("Objects which are only in the existing config (and will not be modified): {0}", taskDescOnlyInComponent);

                //for the taskdesc in the profile and the component (has the same taskdesc), we need to merge them.
                foreach (dynamic objectKey in taskDescIntersect)
                {
                    // SingleOrDefault throws if a list holds two objects with the same taskDesc.
                    // The catch below logs and rethrows that error.
                    dynamic profileItem = profileObjectList.SingleOrDefault(o => o.taskDesc == objectKey.Name);
                    dynamic componentItem = componentObjectList.SingleOrDefault(o => o.taskDesc == objectKey.Name);
                    // installationType and profileExcludedFields decide which profile fields
                    // override the component's fields.
                    dynamic mergedItem = MergeSingleObjectConfigFromProfile(profileItem, componentItem, installationType, profileExcludedFields);
                    Logger.Info("Successfully merged object: {0}", objectKey);
                    // The merged item is converted to a JObject before adding. The profile-only
                    // and existing-only items are added as they are.
                    mergedJArray.Add(JObject.FromObject(mergedItem));
                }

                foreach (dynamic objectKey in taskDescOnlyInProfile)
                {
                    mergedJArray.Add(profileObjectList.SingleOrDefault(o => o.taskDesc == objectKey.Name));
                }

                foreach (dynamic objectKey in taskDescOnlyInComponent)
                {
                    mergedJArray.Add(componentObjectList.SingleOrDefault(o => o.taskDesc == objectKey.Name));
                }

                return mergedJArray;
            }
            catch (Exception ex)
            {
                // The exception is rethrown after logging, so callers still see the failure.
                Logger.Info("An error has occurred while combining and merging object configs from a profile.", ex);
                throw;
            }
            finally
            {
                // This runs on both success and failure. After an error it logs whatever was
                // merged before the throw.
                Logger.Info("End: Result={0}", mergedJArray);
            }
        }

    }
}
