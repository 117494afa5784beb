/*
 * Shared helpers: a null-safe string conversion, and a menu-right check that counts SYS_usermenu
 * rows for one user and menu in its own context.
 */
using System;
using System.Linq;

namespace mainlib
{
    public class mainfunc
    {
        //null 或 DBNull 回傳空字串
        public string ISDBNULLT(object obj)
        {
            if (obj == null || obj == DBNull.Value)
                return "";
            return obj.ToString();
        }

        //使用者選單權限筆數 (0 = 無權限)
        public int CheckUserMenu(string userId, string sel)
        {
            using (dblib.NEWPMSEntities PMSEntities = new dblib.NEWPMSEntities())
            {
                // Count runs as one query on the database before the context is disposed.
                return (from m in PMSEntities.SYS_usermenu
                        where m.USER_ID == userId && m.MENU_ID == sel
                        select m).Count();
            }
        }
    }
}
