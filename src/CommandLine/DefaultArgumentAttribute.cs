using System;

namespace CommandLine
{

    /// <summary>
    /// There must be only one DefaultAttribute, and it gets the unnamed values passed after the switches.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultArgumentAttribute : ArgumentAttribute
    {

        /// <summary>
        /// The only way to construct a DefaultArgumentAttribute requires the expected type.  Can be &lt;List of type&gt;.
        /// </summary>
        /// <param name="type">Expected argument type</param>
        public DefaultArgumentAttribute(ArgumentType type) : base(type)
        {
        }

    }
}
