/*
 * Holds one page of User results; the constructor starts at page 0 of 0 with page size 100 and an
 * empty, non-null list.
 */
using System.Collections.Generic;

namespace Cognex.CNSM.Service.Models
{
    public class AdUserListResponse
    {
        public AdUserListResponse()
        {
            Page = 0;
            Pages = 0;
            PageSize = 100;
            Users = new List<User>();
        }

        public int Page { get; set; }
        public int Pages { get; set; }
        public int PageSize { get; set; }
        public List<User> Users { get; set; }
    }
}
