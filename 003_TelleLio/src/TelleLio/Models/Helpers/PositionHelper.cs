/*
 * Treats UserPermissions values as bit flags stored as plain longs, combining them with bitwise OR
 * and testing them with AND; an empty list builds 0.
 */
using TelleLio.Models.Enums;
using System.Collections.Generic;

namespace TelleLio.Models.Helpers
{
    public class PositionHelper
    {
        /// <summary>
        /// True only when every bit of pPerm is set: permissions 6 hold 4 but not 5, and a pPerm of
        /// 0 always passes.
        /// </summary>
        public static bool HasPermission(long pPermissions, UserPermissions pPerm)
        {
            long check = (int)pPerm;
            return (((pPermissions) & check) == check);
        }

        public static UserPermissions BuildPermissions(List<UserPermissions> pPerms)
        {

            long perm = 0;

            foreach (UserPermissions p in pPerms)
            {
                perm |= (int)p;
            }

            return (UserPermissions)perm;
        }


        public static UserPermissions FromDB(long pPerms)
        {
            return (UserPermissions)pPerms;
        }


        public static long ToDB(UserPermissions pPerms)
        {
            return (long)pPerms;
        }
    }
}
