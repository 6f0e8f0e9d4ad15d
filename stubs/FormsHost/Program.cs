// The start of the app on these machines, in place of the Android head (see Host.cs): commands
// are read line by line from standard input, and the current page is printed after each.
using System;
using System.IO;
using solvavo.Models;

namespace FormsHost
{
    public static class Program
    {
        public static int Main()
        {
            string baza = Environment.GetEnvironmentVariable("SOLVAVO_DB");
            // Without SOLVAVO_DB the file goes under LocalApplicationData, not the Personal folder
            // that MainActivity uses.
            if (string.IsNullOrEmpty(baza))
                baza = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "solvavo.db3");
            string panel = Environment.GetEnvironmentVariable("SOLVAVO_PANEL");
            // MainActivity has no such override. When SOLVAVO_PANEL is set, it is written into
            // UstSQL.PolaczeniezBazaSqlPanel before the app starts.
            if (!string.IsNullOrEmpty(panel)) UstSQL.PolaczeniezBazaSqlPanel = panel;

            try
            {
                var host = new Host(baza) { Wypisz = Console.WriteLine };
                Console.Write(host.Ekran());
                string linia;
                while ((linia = Console.ReadLine()) != null)
                {
                    var slowa = linia.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    if (slowa.Length == 0) continue;
                    string reszta = slowa.Length > 1 ? slowa[1] : "";
                    Console.WriteLine("> " + linia.Trim());
                    try
                    {
                        if (!Polecenie(host, slowa[0], reszta)) return 0;
                    }
                    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                    {
                        Console.WriteLine("Błąd polecenia: " + e.Message);
                        continue;
                    }
                    Console.Write(host.Ekran());
                }
                return 0;
            }
            catch (Exception e)
            {
                // An exception that the app does not catch ends it, as it would on the phone.
                Console.WriteLine("Aplikacja przerwana: " + e);
                return 1;
            }
        }

        private static bool Polecenie(Host host, string polecenie, string reszta)
        {
            string[] czesci = reszta.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (polecenie)
            {
                case "show": break;
                case "tap": host.Dotknij(reszta); break;
                case "type":
                    var wpis = reszta.Split(' ', 2);
                    host.Wpisz(wpis[0], wpis.Length > 1 ? wpis[1] : "");
                    break;
                case "enter": host.Zatwierdz(reszta); break;
                case "row": host.Wiersz(czesci[0], int.Parse(czesci[1])); break;
                case "hold": host.Przytrzymaj(czesci[0], int.Parse(czesci[1]), czesci[2]); break;
                case "back": host.Wstecz(); break;
                case "yes": host.Odpowiedz(true); break;
                case "no": host.Odpowiedz(false); break;
                case "scale": host.Waga.Gramy = int.Parse(reszta); break;
                case "quit": return false;
                default: throw new ArgumentException("Nieznane polecenie: " + polecenie + " (show, tap, type, enter, row, hold, back, yes, no, scale, quit)");
            }
            return true;
        }
    }
}
