/*
 * sqlite-net settings row. WysylkaSpisPage reads PanelidUzyt only from the first row the query
 * returns, and it never reads the other columns.
 */
namespace solvavo.Models
{
    public class UstawieniaClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int UstId { get; set; }
        public string PanelUzyt { get; set; }
        public string PanelHaslo { get; set; }
        public string PanelidUzyt { get; set; }
        public int alko { get; set; }
        public int std { get; set; }
        public int spr { get; set; }
        public string WagaDevice { get; set; }
    }
}
