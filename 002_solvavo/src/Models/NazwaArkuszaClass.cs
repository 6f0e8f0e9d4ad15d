/*
 * sqlite-net row type naming a sheet; its date and kind are kept as plain strings.
 */
namespace solvavo.Models
{
    public class NazwaArkuszaClass
    {
        // Auto incremented
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int nazwaArk_Id { get; set; }
        public string nazwaArk_Nazwa { get; set; }
        public string nazwaArk_Data { get; set; }
        public string nazwaArk_Rodzaj { get; set; }
    }
}
