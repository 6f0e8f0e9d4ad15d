/*
 * Provides the base for the page tests. Each test instance gets a fresh SQLite file path, and
 * helpers create tables and insert rows into it, build the account settings row and read tables
 * back. After seeding, the test calls Start to launch the host on that file. The panel connection
 * string is written into a static setting in the constructor, and the file is deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FormsHost;
using solvavo.Models;
using SQLite;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solvavo.Tests
{
    // Each test starts the app as the host does, on a SQLite file of its own.
    public abstract class TestAplikacji : IDisposable
    {
        /// <summary>
        /// An environment variable can override the panel connection string; otherwise a local
        /// default is used.
        /// </summary>
        public static readonly string Panel = Environment.GetEnvironmentVariable("SOLVAVO_PANEL")
            ?? "SERVER=127.0.0.1;PORT=3306;DATABASE=panel;UID=solvavo;PASSWORD=solvavo;CharSet=utf8;";

        /// <summary>
        /// A new GUID is created per test instance, so no two tests share a database file.
        /// </summary>
        protected readonly string Baza = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
        protected Host Host;

        protected TestAplikacji()
        {
            UstSQL.PolaczeniezBazaSqlPanel = Panel;
        }

        /// <summary>
        /// Seeding goes to the same file, so tests insert their rows before calling this.
        /// </summary>
        protected void Start() => Host = new Host(Baza);

        protected void Dodaj<T>(params T[] wiersze)
        {
            using (var db = new SQLiteConnection(Baza))
            {
                // The table is created first because the file starts empty.
                db.CreateTable<T>();
                db.InsertAll(wiersze);
            }
        }

        protected List<T> Tabela<T>() where T : new()
        {
            using (var db = new SQLiteConnection(Baza))
            {
                // Creating the table means that reading a table never written in this test returns
                // an empty list.
                db.CreateTable<T>();
                return db.Table<T>().ToList();
            }
        }

        /// <summary>
        /// The flags switch the menu buttons: alko for alcohol counting, std for standard counting
        /// and spr for the price checker.
        /// </summary>
        protected void Konto(int alko = 0, int std = 0, int spr = 0) =>
            Dodaj(new UstawieniaClass { PanelUzyt = "sklep", PanelHaslo = "haslo", PanelidUzyt = "7", alko = alko, std = std, spr = spr });

        protected T Pole<T>(string nazwa) where T : Element => Host.Strona.FindByName<T>(nazwa);

        /// <summary>
        /// Returns the display text of each row in the named ListView on the current page, in
        /// on-screen order.
        /// </summary>
        protected List<string> Wiersze(string lista) => Host.Wiersze(Pole<ListView>(lista)).Select(Host.TekstWiersza).ToList();

        public void Dispose() => File.Delete(Baza);
    }
}
