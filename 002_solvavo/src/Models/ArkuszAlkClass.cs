/*
 * Row type for a sqlite-net table: the attributes make ArkuszAlk_Id the primary key, and SQLite
 * assigns it on insert.
 */
namespace solvavo.Models
{
    public class ArkuszAlkClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int ArkuszAlk_Id { get; set; }
        public int ArkuszAlk_NazwaId { get; set; }
        public string ArkuszAlk_ean { get; set; }
        public string ArkuszAlk_nazwa { get; set; }
        public int ArkuszAlk_litry { get; set; }

        public int ArkuszAlk_pelne { get; set; }
    }
}
