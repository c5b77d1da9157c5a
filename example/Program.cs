// The phone's part: points the app at the server, starts it on the phone stand-in (stubs/Dispositivo),
// prints the screen, then runs each input line as a command and prints the screen again.
// dotnet run --project example -- http://127.0.0.1:5080/ [--ios]
using System;
using System.Linq;
using BellaRia;
using BellaRia.API;
using Dispositivo;

var indirizzo = args.FirstOrDefault(a => !a.StartsWith("--"));
if (indirizzo != null)
    ApiRestClient.Indirizzo = indirizzo.TrimEnd('/') + "/";
var telefono = new Telefono(args.Contains("--ios"));
Console.WriteLine(telefono.Avvia(() => new App()));
string riga;
while ((riga = Console.ReadLine()) != null)
{
    if (riga.Trim().Length == 0)
        continue;
    Console.WriteLine("> " + riga);
    Console.WriteLine(telefono.Esegui(riga));
}
