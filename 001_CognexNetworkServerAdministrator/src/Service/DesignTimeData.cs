/*
 * Supplies fixed sample collections of users, user levels, privileges, products, a device
 * directory tree and backup names, each built fresh by a static getter so every read returns a
 * new, independent instance. The privilege entries form a tree through their parent UID, and the
 * user level entries name privilege UIDs from that tree in their modify lists. The one piece of
 * shared state is the EffectiveUserLevels property: reading Directory appends two entries to it,
 * so that property must already hold a collection before Directory is read, and it grows by two
 * entries on every read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.ViewModels;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.Models;

namespace Cognex.NetworkServer.Administrator.Client.Service
{
    /// <summary>
    /// Holds only static members and caches nothing, so changes made to a returned collection are
    /// lost on the next read of the same property.
    /// </summary>
    public static class DesignTimeData
    {
        public static FilteredObservableCollection<User> Users
        {
            get
            {
                // Five users that share every field except the UID, enough rows to fill a list or
                // grid; the password-reset flag is false for all of them.
                ObservableCollection<User> users = new ObservableCollection<User>()
                {
                    new User{CognexUID = "1", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder", RequirePasswordReset = false},
                    new User{CognexUID = "2", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder", RequirePasswordReset = false},
                    new User{CognexUID = "3", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder", RequirePasswordReset = false},
                    new User{CognexUID = "4", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder", RequirePasswordReset = false},
                    new User{CognexUID = "5", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder", RequirePasswordReset = false},
                };
                // Wraps the plain collection in the filtering collection type, passing null as its
                // second constructor argument.
                return new FilteredObservableCollection<User>(users, null);
            }
            
        }

        /// <summary>
        /// Same shape as Users but built from LocalUser, where no password-reset flag is set.
        /// </summary>
        public static FilteredObservableCollection<LocalUser> EmergencyUsers
        {
            get
            {
                ObservableCollection<LocalUser> eusers = new ObservableCollection<LocalUser>()
                {
                    new LocalUser{CognexUID = "1", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder"},
                    new LocalUser{CognexUID = "2", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder"},
                    new LocalUser{CognexUID = "3", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder"},
                    new LocalUser{CognexUID = "4", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder"},
                    new LocalUser{CognexUID = "5", GivenName = "Alex", Surname = "Sample", Login = "asample", Password="password-placeholder"},
                };
                // Wrapped the same way as Users, again with null as the second constructor
                // argument.
                return new FilteredObservableCollection<LocalUser>(eusers, null);
            }

        }

       /// <summary>
       /// Three levels whose modify lists hold privilege UIDs from Privileges: the first holds the
       /// root "ALL", the second the two product-level branches "IS" and "ISE", and the third four
       /// leaf entries spread across those two branches.
       /// </summary>
       public static ObservableCollection<UserLevel> UserLevels
        {
            get
            {
                ObservableCollection<UserLevel> userLevels = new ObservableCollection<UserLevel>()
                {
                    new UserLevel(){Name="Administrator",CognexUID="121", PrivilegesModify=new List<string>(){"ALL"} },
                    new UserLevel(){Name="Operator",CognexUID="122", PrivilegesModify=new List<string>(){"IS","ISE"} },
                    new UserLevel(){Name="Basic",CognexUID="123", PrivilegesModify=new List<string>(){"ISE.CFG","ISE.JOBEDITOR","IS.CFG", "IS.MNT"} }
                };
                // Returned as a plain observable collection, unlike Users and EmergencyUsers,
                // which are wrapped.
                return userLevels;
            }
        }

       /// <summary>
       /// A flat list that encodes a three-level tree: each entry points to its parent by UID, and
       /// child UIDs are their parent's UID plus a dotted suffix, e.g. "IS.CFG" sits under "IS",
       /// which sits under "ALL".
       /// </summary>
       public static List<CognexPrivilege> Privileges
        {
            get
            {
                return new List<CognexPrivilege>()
                {
                    new CognexPrivilege()
                    {
                        // The root entry; its empty parent UID marks it as having no parent, and
                        // it carries one name and one description like every other entry.
                        Name="ALL",
                        CognexUID="ALL",
                        ParentCognexUID=string.Empty,
                        PrivilegeDescriptions= new List<string>(){"All Privileges"},
                        PrivilegeNames=new List<string>(){"All Privileges"}

                    },
                    new CognexPrivilege()
                    {
                        Name="CDS",
                        CognexUID="CDS",
                        ParentCognexUID="ALL",
                        PrivilegeDescriptions= new List<string>(){"Server Privileges"},
                        PrivilegeNames=new List<string>(){"Server Privileges"}
                    },
                    new CognexPrivilege()
                    {
                        Name="CDS.OPS",
                        CognexUID="CDS.OPS",
                        ParentCognexUID="CDS",
                        PrivilegeDescriptions= new List<string>(){"Server Operations"},
                        PrivilegeNames=new List<string>(){"Server Operations"}
                    },
                    new CognexPrivilege()
                    {
                        Name="CDS.USERMANAGREMENT",
                        CognexUID="CDS.USERMANAGEMENT",
                        ParentCognexUID="CDS",
                        PrivilegeDescriptions=new List<string>(){"Server Usermanagement"},
                        PrivilegeNames=new List<string>(){"Server Usdermanagement"}
                    },
                    new CognexPrivilege()
                    {
                        Name="IS",
                        CognexUID="IS",
                        ParentCognexUID="ALL",
                        PrivilegeDescriptions=new List<string>(){"Insight Privileges"},
                        PrivilegeNames=new List<string>(){"Insight Privileges"}
                    },
                    new CognexPrivilege()
                    {
                        Name="IS.CFG",
                        CognexUID="IS.CFG",
                        ParentCognexUID="IS",
                        PrivilegeDescriptions=new List<string>(){"Insight Configuration"},
                        PrivilegeNames=new List<string>(){"Insight Configuration"}
                    },
                    new CognexPrivilege()
                    {
                        Name="IS.IMAGE",
                        CognexUID="IS.IMAGE",
                        ParentCognexUID="IS",
                        PrivilegeDescriptions=new List<string>(){"Insight Imaging"},
                        PrivilegeNames=new List<string>(){"Insight Imaging"}
                    },
                    new CognexPrivilege()
                    {
                        Name="IS.MNT",
                        CognexUID="IS.MNT",
                        ParentCognexUID="IS",
                        PrivilegeDescriptions=new List<string>(){"Insight Mount"},
                        PrivilegeNames=new List<string>(){"Insight Mount"}
                    },
                    new CognexPrivilege()
                    {
                        Name="ISE",
                        CognexUID="ISE",
                        ParentCognexUID="ALL",
                        PrivilegeDescriptions=new List<string>(){"Insight Explorer Privileges"},
                        PrivilegeNames=new List<string>(){"Insight Explorer Privileges"}
                    },
                    new CognexPrivilege()
                    {
                        Name="ISE.CFG",
                        CognexUID="ISE.CFG",
                        ParentCognexUID="ISE",
                        PrivilegeDescriptions=new List<string>(){"Insight Explorer Configuration"},
                        PrivilegeNames=new List<string>(){"Insight Explorer Configuration"}
                    },
                    new CognexPrivilege()
                    {
                        Name="ISE.JOBEDITOR",
                        CognexUID="ISE.JOBEDITOR",
                        ParentCognexUID="ISE",
                        PrivilegeDescriptions=new List<string>(){"Insight Explorer Job Editor"},
                        PrivilegeNames=new List<string>(){"Insight Explorer Job Editor"}
                    }
                };
            }
        }
       
       /// <summary>
       /// Three products, each with only a name and a UID set and nothing else.
       /// </summary>
       public static List<CognexProduct> Products
        {
            get
            {
                return new List<CognexProduct>()
                {
                    new CognexProduct()
                    {
                        Name="InSight",
                        CognexUID="ALL",
                    },
                    new CognexProduct()
                    {
                        Name="ISE",
                        CognexUID="CDS",
                    },
                    new CognexProduct()
                    {
                        Name="Cognex Directory Server",
                        CognexUID="CDS.OPS",
                    }
                };
            }
        }

        /// <summary>
        /// Builds a device tree with a directory node holding two line nodes, each with its own
        /// devices, and puts two product nodes beside the directory node at the top level; reading
        /// it also appends to EffectiveUserLevels.
        /// </summary>
        public static ObservableCollection<DirectoryNode> Directory
        {
            get
            {
                var root = new ObservableCollection<DirectoryNode>();
                // Nodes created with only a name; the Devices collection of each node holds its
                // children, so these five become children of this line node.
                var dir1 = new DirectoryNode { Name = "Line1" };
                dir1.Devices.Add(new DirectoryNode { Name = "Camera 1" });
                dir1.Devices.Add(new DirectoryNode { Name = "Camera 2" });
                dir1.Devices.Add(new DirectoryNode { Name = "Camera 3" });
                dir1.Devices.Add(new DirectoryNode { Name = "VisionView 1" });
                dir1.Devices.Add(new DirectoryNode { Name = "VisionView 2" });

                // A second line node with three devices of its own; both line nodes become
                // children of the same directory node below.
                var dir2 = new DirectoryNode { Name = "Line1" };
                dir2.Devices.Add(new DirectoryNode() { Name = "Camera 11" });
                dir2.Devices.Add(new DirectoryNode() { Name = "Camera 13" });
                dir2.Devices.Add(new DirectoryNode() { Name = "Camera 14" });

                // Built around a device group object rather than given only a name; the two
                // product nodes below are built the same way, around product objects.
                var directory = new DirectoryNode(new CognexDeviceGroup{ Name = "Directory" });
                directory.Devices.Add(dir1);
                directory.Devices.Add(dir2);

                var ise = new DirectoryNode(new CognexProduct { Name = "ISE", CognexUID = "ISE" });
                var cds = new DirectoryNode(new CognexProduct { Name = "CDS", CognexUID = "CDS" });

                // Top-level order is the directory node first, then the two product nodes.
                root.Add(directory);
                root.Add(ise);
                root.Add(cds);

                // One grant is placed at "Line1", the name both line nodes carry, and the next at
                // "Root"; each read of Directory adds both again, so two reads leave four entries.
                var ball = new EffectiveUserLevel { GrantLocation = "Line1", UserLevel = "Administrator", UserName = "John Doe" };

                EffectiveUserLevels.Add(ball);

                var aball = new EffectiveUserLevel { GrantLocation = "Root", UserLevel = "Operator", UserName = "Jack London" };

                EffectiveUserLevels.Add(aball);

                return root;
            }
        }

        /// <summary>
        /// Auto-property with no initializer, so it stays null until a collection is assigned to
        /// it; Directory adds to it and relies on that assignment.
        /// </summary>
        public static ObservableCollection<EffectiveUserLevel> EffectiveUserLevels{ get; set;}

       /// <summary>
       /// Three backup names in insertion order, in a new collection on each read.
       /// </summary>
       public static ObservableCollection<string> Backup
        {
            get 
            { 
                ObservableCollection<string> result = new ObservableCollection<string>();
                result.Add("Server Backup 2012-09-27");
                result.Add("Server Backup 2012-09-28");
                result.Add("Server Backup 2012-10-02");

                return result;
            }
        }
    }
}
