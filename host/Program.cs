/*
 * Reads one command per line, splits off the first word as the command and keeps the rest as its
 * argument, then calls the matching Device method. The screen is printed again after each command,
 * except after blank or unknown lines, whose continue skips the print. quit ends the loop without
 * printing.
 */
using Pelnetix.Host;

// The start: runs the app and takes the user's commands from standard input, one a line, printing
// the screen after each.
var device = new Device();
device.Start();
Console.Write(device.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Trim().Split(' ', 2);
    var argument = parts.Length > 1 ? parts[1] : "";
    Console.WriteLine($"> {line.Trim()}");

    switch (parts[0].ToLowerInvariant())
    {
        case "":
            continue;
        case "quit":
            return;
        case "tap":
            if (!device.Tap(argument))
            {
                Console.WriteLine($"(nothing shows \"{argument}\")");
            }
            break;
        case "type":
            // A quoted field name may contain spaces. For "First name" Ann, the field is First
            // name and the text starts at 10 + 3 = 13, giving Ann. For email a@b, the text starts
            // at 5 + 1 = 6, giving a@b.
            var field = argument.StartsWith('"') ? argument[1..argument.IndexOf('"', 1)] : argument.Split(' ')[0];
            var text = argument.Substring(Math.Min(argument.Length, field.Length + (argument.StartsWith('"') ? 3 : 1)));
            if (!device.Type(field, text))
            {
                Console.WriteLine($"(no field \"{field}\")");
            }
            break;
        case "back":
            device.Back();
            break;
        case "wait":
            // An empty or unparseable argument waits 1 second.
            device.Wait(double.TryParse(argument, out var seconds) ? seconds : 1);
            break;
        case "push":
            device.Push(argument);
            break;
        case "screen":
            break;
        default:
            Console.WriteLine("(commands: tap TEXT, type FIELD TEXT, back, wait SECONDS, screen, push BODY, quit)");
            continue;
    }

    Console.Write(device.Screen());
}
