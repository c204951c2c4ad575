/*
 * Describes a user interface class by name, class, assembly and path; only ClassName and
 * AssemblyName carry DataMember, so Name and Path are left out of data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Cognex.CogNode.Data
{
    [DataContract]
    class UIInfo
    {
        internal UIInfo(string name, string classname, string assemblyname, string path)
        {
            Name = name;
            ClassName = classname;
            AssemblyName = assemblyname;
            Path = path;        
        }

        [DataMember]
        public string ClassName {get; set;}
        [DataMember]
        public string AssemblyName {get; set;}
        public string Path {get; set;}
        public string Name { get; set; }

    }
}
