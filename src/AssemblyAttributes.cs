/*
 * Declares three assembly-level attributes. Each one stores the single string passed to its
 * constructor and exposes it through a read-write property, so reflection over an assembly's
 * custom attributes can read the values back.
 */
using System;

namespace PluginInterface
{
    /// <summary>
    /// AttributeUsage allows only assembly targets, and AllowMultiple keeps its default of false,
    /// so an assembly can carry at most one instance of each attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyModuleName : Attribute
    {
        private string moduleName;

        public AssemblyModuleName(string ModName)
        {
            moduleName = ModName;
        }

        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyModuleNameMon : Attribute
    {
        private string moduleNameMon;

        public AssemblyModuleNameMon(string ModName)
        {
            moduleNameMon = ModName;
        }

        public string ModuleNameMon
        {
            get { return moduleNameMon; }
            set { moduleNameMon = value; }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyWritedBy : Attribute
    {
        private string writedBy;

        public AssemblyWritedBy(string wb)
        {
            writedBy = wb;
        }

        public string WritedBy
        {
            get { return writedBy; }
            set { writedBy = value; }
        }
    }
}
