using System;

namespace Telsarel.Libraries
{
    /// <summary>
    /// The environment where the Process exists.
    /// </summary>
    [Flags]
    public enum Environment
    {
        Undefined = 0,

        /// <summary>
        /// Flags values: the first three are single bits and can be combined with |, for example
        /// Development | Test = 3.
        /// </summary>
        Development = 1,
        Test = 2,
        Production = 4,
        /// <summary>
        /// These values are not single bits: 10 has the bits of Test (2) and 8, 18 has Test and 16,
        /// 34 has Test and 32, so HasFlag(Test) is true for Warthog, Trailerhood and Certify.
        /// </summary>
        Warthog = 10,        
        Trailerhood = 18,          
        Certify = 34
    }

    /// <summary>
    /// Values are meant as process exit codes: 0 on success, -1 on an unhandled error.
    /// </summary>
    public enum EnvironmentExitCode
    {
        /// <summary>
        /// The error code for all unhandled exceptions when the application is terminating.
        /// </summary>
        Error = -1,

        /// <summary>
        /// The success code for when the application is terminating.
        /// </summary>
        Success = 0
    }
}
