/*
 * sqlite-net row type with an auto-assigned id. Every other column, prices and stock included, is
 * a string, so any arithmetic on them must parse first.
 */
namespace solvavo.Models
{
    public class PluClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int plu_Id { get; set; }
        public string plu_ean { get; set; }
        public string plu_pluid { get; set; }
        public string plu_plunr { get; set; }
        public string plu_nazwa { get; set; }
        public string plu_cenas { get; set; }
        public string plu_cenaz { get; set; }
        public string plu_stany { get; set; }
        public string plu_jm { get; set; }
    }
}
