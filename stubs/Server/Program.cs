// Replacement of the event web service for this project: runs EventServer from the command line.
// Usage: Server [dataFolder] [port]   (defaults: the data folder beside the executable, port 5080)
namespace uCongress.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            using var server = new EventServer(folder, port);
            Console.WriteLine($"Event service listening on http://127.0.0.1:{port}/xEvent/vws/ (data: {folder})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
