// Stand-in for PouSmash's game server: start-up, arguments and the HTTP loop.
//
// GameServer [PORT] [--chi N] [--tutorial-step N] [--levels-passed N] [--spells N]
//            [--maintenance] [--required-version X] [--latest-version X]
//   PORT                  port on localhost (default 3000, the game's Local environment)
//   --chi N               chi energy a newly registered user starts with (default 100)
//   --tutorial-step N     tutorial step of a new user (default 0; 100 = tutorial finished)
//   --levels-passed N     a new user has levels 1..N passed with 3 stars (default 0)
//   --spells N            amount of every spell a new user owns (default 1)
//   --maintenance         /data/serverStatus.json answers ServerStatus 1 (under construction)
//   --required-version X  clients older than X must update (default 0: none)
//   --latest-version X    clients older than X are offered an update (default 0: none)

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using PouSmashLibrary.Data.Helpers.Enums;

namespace GameServer
{
    public class Settings
    {
        public int Port = 3000;
        public int Chi = 100;
        public int TutorialStep;
        public int LevelsPassed;
        public int Spells = 1;
        public bool Maintenance;
        public double RequiredVersion;
        public double LatestVersion;

        public static Settings Parse(string[] args)
        {
            var settings = new Settings();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                Func<string> next = () => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value after " + arg);
                switch (arg)
                {
                    case "--chi": settings.Chi = int.Parse(next()); break;
                    case "--tutorial-step": settings.TutorialStep = int.Parse(next()); break;
                    case "--levels-passed": settings.LevelsPassed = Math.Clamp(int.Parse(next()), 0, GameConfig.LevelCount); break;
                    case "--spells": settings.Spells = int.Parse(next()); break;
                    case "--maintenance": settings.Maintenance = true; break;
                    case "--required-version": settings.RequiredVersion = double.Parse(next(), CultureInfo.InvariantCulture); break;
                    case "--latest-version": settings.LatestVersion = double.Parse(next(), CultureInfo.InvariantCulture); break;
                    default:
                        if (!int.TryParse(arg, out settings.Port))
                        {
                            throw new ArgumentException("unknown argument " + arg);
                        }
                        break;
                }
            }
            return settings;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture,
                "port {0}, new users: chi {1}, tutorial step {2}, levels passed {3}, spells {4} each; maintenance {5}; required version {6}, latest version {7}",
                Port, Chi, TutorialStep, LevelsPassed, Spells, Maintenance, RequiredVersion, LatestVersion);
        }
    }

    // An answer that is not 200: the status and the ServerReturnCode the client reads from BaseDTO.
    public class ApiError : Exception
    {
        public readonly int Status;
        public readonly ErrorCodes Code;

        public ApiError(ErrorCodes code, int status = 400) : base(code.ToString())
        {
            Code = code;
            Status = status;
        }
    }

    public class Request
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Form = new Dictionary<string, string>();

        public string Get(string name)
        {
            string value;
            return Form.TryGetValue(name, out value) && value.Length > 0 ? value : null;
        }

        public string Str(string name, ErrorCodes missing = ErrorCodes.MissingParameter)
        {
            return Get(name) ?? throw new ApiError(missing);
        }

        public int Int(string name, ErrorCodes missing = ErrorCodes.MissingParameter)
        {
            int value;
            if (!int.TryParse(Str(name, missing), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new ApiError(missing);
            }
            return value;
        }

        public bool Flag(string name)
        {
            return Get(name) == "1";
        }
    }

    public static class Program
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateFormatString = "yyyy-MM-ddTHH:mm:ss",
            NullValueHandling = NullValueHandling.Ignore
        };

        public static void Main(string[] args)
        {
            Start(args).Loop.Join();
        }

        // Listens on a background thread until the listener is closed (the tests stop it so, and may start it again
        // with the server it had, so its users are kept).
        public static (Server Server, HttpListener Listener, Thread Loop) Start(string[] args, Server server = null)
        {
            var settings = Settings.Parse(args);
            server = server ?? new Server(settings);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + settings.Port + "/");
            listener.Start();
            Console.WriteLine("PouSmash game server stand-in on http://localhost:" + settings.Port + "/");
            Console.WriteLine(settings);

            var loop = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                    {
                        return; // closed
                    }
                    try
                    {
                        Serve(server, context);
                    }
                    catch (Exception exception)
                    {
                        Console.WriteLine("{0} {1} failed: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, exception.Message);
                    }
                }
            }) { IsBackground = true };
            loop.Start();
            return (server, listener, loop);
        }

        static void Serve(Server server, HttpListenerContext context)
        {
            var request = ReadRequest(context.Request);
            int status = 200;
            string body;
            try
            {
                body = JsonConvert.SerializeObject(server.Handle(request), Json);
            }
            catch (ApiError error)
            {
                status = error.Status;
                body = JsonConvert.SerializeObject(new { ServerReturnCode = (int)error.Code });
            }

            string user = request.Get("userId") ?? request.Get("id");
            Console.WriteLine("{0} {1} {2}{3}", request.Method, request.Path, status, user == null ? "" : " (user " + user + ")");

            // A HEAD (a bundle's size request) gets the Content-Length of the answer without its body.
            var response = context.Response;
            var bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            // Each answer closes its connection, so no client keeps one to a server that has since stopped and restarted.
            response.KeepAlive = false;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            if (request.Method != "HEAD")
            {
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        static Request ReadRequest(HttpListenerRequest httpRequest)
        {
            var request = new Request { Method = httpRequest.HttpMethod, Path = httpRequest.Url.AbsolutePath };
            AddFields(request.Form, httpRequest.Url.Query.TrimStart('?'));
            if (httpRequest.HasEntityBody)
            {
                using (var reader = new StreamReader(httpRequest.InputStream, Encoding.UTF8))
                {
                    AddFields(request.Form, reader.ReadToEnd());
                }
            }
            return request;
        }

        static void AddFields(Dictionary<string, string> form, string encoded)
        {
            foreach (string pair in encoded.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((equals < 0 ? pair : pair.Substring(0, equals)).Replace('+', ' '));
                string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                form[key] = value;
            }
        }
    }
}
