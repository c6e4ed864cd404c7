using System;

namespace FenviZo.Plugin.Model
{
    /// <summary>
    /// Marks a data service method that the SDK lists as an action.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportActionAttribute : Attribute
    {
        public string Unit { get; set; }
    }

    /// <summary>
    /// Describes an action's parameter; an empty Name means the parameter's own name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class ParameterAttribute : Attribute
    {
        public string Name { get; set; }

        public double Max { get; set; }

        public double Min { get; set; }

        public string Unit { get; set; }
    }
}
