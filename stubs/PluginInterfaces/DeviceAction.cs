// Stand-in for the host program's plug-in interface library: the description of a device action.
namespace Thorlabs.PluginInterfaces
{
    public enum BaseType
    {
        eVoid,
        eInt,
        eDouble,
        eString,
        eEnum,
    }

    public class DeviceAction
    {
        public string Name { get; set; } = string.Empty;
        public BaseType ReturnType { get; set; }
        public string? Unit { get; set; }
        public List<ActionParameter> Parameters { get; set; } = new List<ActionParameter>();
    }

    public class ActionParameter
    {
        public string Name { get; set; } = string.Empty;
        public double Max { get; set; }
        public double Min { get; set; }
        public string? Unit { get; set; }
        public BaseType ParamType { get; set; }

        /// <summary>For an enum parameter: "name,value" pairs joined by ",".</summary>
        public string? EnumDefinition { get; set; }
    }
}
