/*
 * Task instructions carrying a revision id as a public field.
 */
namespace Telsarel.Services.Welbetor.Libraries.Entities.TaskInstructions
{
    /// <summary>
    /// UpdateConfigInstructions
    /// </summary>
    public class UpdateConfigInstructions : TaskInstructionsBase
    {
        /// <summary>
        /// A public field, which Newtonsoft serializes by default just like a property.
        /// </summary>
        public int RevisionId;
    }
}
