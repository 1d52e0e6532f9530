// Stand-in for the game's server (not the real one): starts it on 127.0.0.1.
// Usage: dotnet run --project stubs/GameServer -- [port] [seed.json]
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace Dalvodor.Siege.GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
			string seedPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
			new GameServer(JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath))).Start(port);
			Console.WriteLine($"Game server stand-in listening on http://127.0.0.1:{port}/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
