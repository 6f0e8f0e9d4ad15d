/*
 * sqlite-net row type keyed by an id that SQLite assigns; the counts and litres are stored as
 * whole integers.
 */
namespace solvavo.Models
{
    public class ButelkiClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int butelki_Id { get; set; }
        public string butelki_ean { get; set; }
        public string butelki_nazwa { get; set; }
        public int butelki_puste { get; set; }
        public int butelki_pelne { get; set; }
        public int butelki_litry { get; set; }
    }
}
