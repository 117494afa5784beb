/*
 * Maps the NEWPMS PostgreSQL database for Entity Framework Core, exposing three tables: users,
 * LINE Notify registrations and per-user menu rights. Each context instance reads its connection
 * string from the application config when it is configured, and its key setup tells EF how to
 * identify rows. Callers create a short-lived context per query and dispose it afterwards.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace dblib
{
    //NEWPMS資料庫 (PostgreSQL, web.config 連線字串 NEWPMSEntities)
    public class NEWPMSEntities : DbContext
    {
        public DbSet<SYS_userdat> SYS_userdat { get; set; }
        public DbSet<LineNotify> LineNotify { get; set; }
        public DbSet<SYS_usermenu> SYS_usermenu { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The "NEWPMSEntities" entry must exist in the config file, because the indexer yields
            // null for a missing name.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["NEWPMSEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<SYS_userdat>().HasKey(a => a.USER_ID);
            // Neither column alone identifies a registration; the pair (Client_ID, CREATE_ID) is
            // the key.
            modelBuilder.Entity<LineNotify>().HasKey(b => new { b.Client_ID, b.CREATE_ID });
            // A row is identified by the (USER_ID, MENU_ID) pair, which is the pair CheckUserMenu
            // filters on.
            modelBuilder.Entity<SYS_usermenu>().HasKey(m => new { m.USER_ID, m.MENU_ID });
        }
    }

    //使用者
    public class SYS_userdat
    {
        public string MsgId { get; set; }
        public string USER_ID { get; set; }
        public string USER_PASSWD { get; set; }
        public string USER_NAME { get; set; }
        public string USER_DEPT { get; set; }
        public string USER_MEMO { get; set; }
        public short USER_PREM { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
        public string NO_STORE { get; set; }
        public string CANCEL { get; set; }
        public string TEL1 { get; set; }
        public string TEL2 { get; set; }
        public string EMAIL { get; set; }
        public string IMG { get; set; }
        public string Client_ID { get; set; }
    }

    //LINE Notify 註冊 (每位使用者每個通報對象一筆)
    public class LineNotify
    {
        public string access_token { get; set; }
        public string authorize_code { get; set; }
        public string Client_ID { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
    }

    //使用者選單權限
    public class SYS_usermenu
    {
        public string USER_ID { get; set; }
        public string MENU_ID { get; set; }
    }
}
