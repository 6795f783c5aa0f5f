// The console player: `dotnet run --project example -- [--data DIR] [--lang ja|en|zh]`, then one command a line.
using System;
using System.IO;

class Program
{
	static void Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".monster-partner-rpg");
		string lang = "ja";
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--lang") lang = args[i + 1];
		}
		UnityEngine.Host.Log = line => { };
		Player.Boot(data, lang);
		Console.WriteLine(Player.Help);
		Console.Write(Player.Screen());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			string screen = Player.Command(line);
			if (screen == null) break;
			Console.Write(screen);
		}
		Player.Sntp.Dispose();
	}
}
