/*
 * sqlite-net row type for sheet lines; WysylkaSpisPage uploads every row whose Arkusz_NazwaId
 * equals the selected sheet id.
 */
namespace solvavo.Models
{
    public class ArkuszStdClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Arkusz_Id { get; set; }
        public int Arkusz_NazwaId { get; set; }
        public string Arkusz_ean { get; set; }
        public string Arkusz_nazwa { get; set; }
        /// <summary>
        /// Quantity is a double, but the price is a string and is sent to MySQL unchanged.
        /// </summary>
        public double Arkusz_ilosc { get; set; }
        public string Arkusz_cena { get; set; }
    }
}
