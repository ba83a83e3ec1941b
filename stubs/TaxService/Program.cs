// Stand-in for the tax web service's company-name lookup (GET /api/info/check/getName?regNo=...).
// It answers from companies.json: the company's fields with "found": true, or {"found": false}
// for an unknown number. Clients reach it as their HTTP proxy (http_proxy), so the request line
// may carry the service's whole address. Settings: --port (or TAX_STANDIN_PORT, default 18080;
// 0 takes a free one) and --data (default companies.json beside the program). It prints
// "listening on 127.0.0.1:<port>" when ready.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace TaxServiceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = int.Parse(Environment.GetEnvironmentVariable("TAX_STANDIN_PORT") ?? "18080");
            string data = Path.Combine(AppContext.BaseDirectory, "companies.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else
                {
                    Console.Error.WriteLine("unknown setting " + args[i]);
                    return 2;
                }
            }
            JsonObject companies = JsonNode.Parse(File.ReadAllText(data)).AsObject();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client, companies)) { IsBackground = true }.Start();
            }
        }

        private static void Answer(TcpClient client, JsonObject companies)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine()))
                {
                }
                int status = 404;
                string body = "{\"message\":\"not found\"}";
                if (request.Length > 1)
                {
                    Uri uri = new Uri(new Uri("http://localhost/"), request[1]);
                    if (request[0] == "GET" && uri.AbsolutePath == "/api/info/check/getName")
                    {
                        status = 200;
                        body = Lookup(companies, RegNo(uri.Query));
                    }
                }
                byte[] content = Encoding.UTF8.GetBytes(body);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        private static string RegNo(string query)
        {
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                string[] parts = pair.Split('=', 2);
                if (parts.Length == 2 && parts[0].Equals("regNo", StringComparison.OrdinalIgnoreCase)) return Uri.UnescapeDataString(parts[1]).Trim().ToUpperInvariant();
            }
            return string.Empty;
        }

        private static string Lookup(JsonObject companies, string regNo)
        {
            JsonNode company;
            if (!companies.TryGetPropertyValue(regNo, out company)) return "{\"found\":false}";
            JsonObject answer = new JsonObject { ["found"] = true };
            foreach (KeyValuePair<string, JsonNode> field in company.AsObject()) answer[field.Key] = field.Value?.DeepClone();
            return answer.ToJsonString(new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
    }
}
