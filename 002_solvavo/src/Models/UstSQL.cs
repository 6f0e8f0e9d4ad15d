/*
 * MySQL connection string that PolaczZbaza uses to look up account database settings.
 */
namespace solvavo.Models
{
    public class UstSQL
    {
        public static string PolaczeniezBazaSqlPanel = @"SERVER=panel-db.example ;PORT=3380 ;DATABASE=<database> ;UID=<user> ;PASSWORD=<password> ;CharSet =utf8;";
}
}
