// Stand-in for the SynoRia image service: a small HTTP server that the SkyPath client reaches as its HTTP proxy (http_proxy=http://127.0.0.1:PORT).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SynoRiaServer
{
    static class Program
    {
        private const string Usage =
            "usage: mono SynoRiaServer.exe [--port N] [--user name:password]... [--users FILE]\n" +
            "       [--seed-image user:path[:folder]]... [--app-version V] [--resources Resources.resx] [--verbose]\n" +
            "--port 0 (the default) takes a free port; the first line printed names the port.";

        private static bool _verbose;

        static int Main(string[] args)
        {
            int port = 0;
            string resx = null, appVersion = "1.0.0", usersFile = null;
            var users = new System.Collections.Generic.List<string>();
            var seeds = new System.Collections.Generic.List<string>();
            Service service;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port": port = int.Parse(args[++i]); break;
                        case "--user": users.Add(args[++i]); break;
                        case "--users": usersFile = args[++i]; break;
                        case "--seed-image": seeds.Add(args[++i]); break;
                        case "--app-version": appVersion = args[++i]; break;
                        case "--resources": resx = args[++i]; break;
                        case "--verbose": _verbose = true; break;
                        default: throw new ArgumentException("unknown option " + args[i]);
                    }
                }
                if (usersFile != null)
                    foreach (var line in File.ReadAllLines(usersFile))
                        if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#")) users.Add(line.Trim());
                service = new Service(new Wire(resx ?? Wire.FindResx()), appVersion);
                foreach (var user in users) service.AddUser(user);
                foreach (var seed in seeds) service.Seed(seed);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException || ex is IOException
                                       || ex is System.Xml.XmlException)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SynoRiaServer listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (true)
            {
                var client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client, service));
            }
        }

        private static void Serve(TcpClient client, Service service)
        {
            using (client)
            using (var network = client.GetStream())
            {
                // Reads go through a buffer; writes go straight to the socket.
                var stream = new BufferedStream(network);
                try
                {
                    var request = HttpRequest.Read(stream, network);
                    if (request == null) return;
                    HttpResponse response;
                    try
                    {
                        response = service.Handle(request);
                    }
                    catch (Exception ex)
                    {
                        response = HttpResponse.Text(ex.ToString(), 500, "Internal Server Error");
                    }
                    if (_verbose)
                        Console.Error.WriteLine("{0} {1} [{2}] -> {3} {4} {5}", request.Method, request.Url, string.Join(",", request.Form.Keys),
                            response.Code, response.ContentType, response.ContentType.StartsWith("text") || response.ContentType.StartsWith("application/json")
                                ? System.Text.Encoding.UTF8.GetString(response.Body, 0, Math.Min(300, response.Body.Length)) : response.Body.Length + " bytes");
                    response.Write(network);
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception ex)
                {
                    // A connection cut short or a request that cannot be read ends only that connection.
                    if (_verbose) Console.Error.WriteLine(ex.Message);
                }
            }
        }
    }
}
