/*
 * Settings for one user level: an identifier, a login timeout, a name, and privilege lists kept
 * separately for modifying and for visibility.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Cognex.CNSM.Service.Models
{
    public class UserLevel
    {

        public string CognexUID { get; set; }

        public int LoginTimeout  { get; set; }

        public string Name  { get; set; }

        public List<string> PrivilegesModify  { get; set; }
        public List<string> PrivilegesVisible  { get; set; }
    }
}
