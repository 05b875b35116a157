// Stand-in for the product's backend server: one dispatcher with a case per path the programs in
// this repo call (SyncInterfaces Urls, VelnoFen CommonOperations, ServiceUtils, WELRAREX FileWatcherBase,
// CommandsListenerLogic, ServerLogsManager, FeatureFlags, Talvezo SQLWatcher, SyncToAll MidaLorToAllService,
// UpdaterBLCommands UpgradeVersion). Reply shapes follow the model classes of SyncInterfaces and SyncToAllServiceCommonModels.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendServer
{
    public class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body;

        public static Reply Json(string json, int status = 200) => new Reply { Status = status, Body = Encoding.UTF8.GetBytes(json) };
        public static Reply Json(JToken json, int status = 200) => Json(json.ToString(Formatting.None), status);
        public static Reply Text(int status, string text) => new Reply { Status = status, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(text) };
    }

    public class Backend
    {
        private readonly int _port;
        private readonly string _authorization;
        private readonly string _session;
        private readonly object _lock = new object();
        private readonly Dictionary<string, int> _documents = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private int _commandsCacheId;

        public Backend(int port, string stateDir, string user, string password)
        {
            _port = port;
            Store = new Store(stateDir);
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            // DRFileSyncApp (ZaldeNia) sends no Basic header: it carries the add-in's web session as cookies
            _session = password;
        }

        public Store Store { get; }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                var path = "/" + request.Url.AbsolutePath.Trim('/');
                var open = path == "/health" || path.StartsWith("/files/", StringComparison.Ordinal);
                reply = open || request.Headers["Authorization"] == _authorization || request.Cookies["sessionid"]?.Value == _session
                    ? Dispatch(request.HttpMethod, path, request.QueryString, request.ContentType, body)
                    : Reply.Text(401, "Unauthorized");
                if (reply.Status == 401)
                {
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"backend stand-in\"");
                }
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.ToString());
            }

            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {request.Url.PathAndQuery} -> {reply.Status}");
            try
            {
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("reply failed: " + e.Message);
            }
        }

        public Reply Dispatch(string method, string path, NameValueCollection query, string contentType, byte[] body)
        {
            var text = Encoding.UTF8.GetString(body);
            var route = Route(path, out var arg);

            switch (method + " " + route)
            {
                case "GET health":
                    return Reply.Text(200, "OK");

                // VelnoFen CommonOperations.DoLogin: {MachineKey, ..., DeviceType} -> {"permissions":[...]}
                case "POST api/badge/login":
                    Store.Write(Store.Received("login", Store.Stamp() + ".json"), text);
                    return Reply.Json(Store.ReadOrNull(Store.Seed("login.json")) ?? "{\"permissions\":[]}");

                // ServiceUtils / FileSyncAgent FoldersConfiguration: [ServerDirectory]; PUT needs a non-empty 2xx body
                case "GET api/badge/*/directories_v2":
                    return Reply.Json(Store.ReadOrNull(Store.Received("directories", Uri.UnescapeDataString(arg) + ".json"))
                                      ?? Store.ReadOrNull(Store.Seed("directories.json")) ?? "[]");
                case "PUT api/badge/*/directories_v2":
                    Store.Write(Store.Received("directories", Uri.UnescapeDataString(arg) + ".json"), text);
                    return Reply.Json(text);
                case "PUT api/badge/update_directories_status":
                    Store.Write(Store.Received("directories_status", Store.Stamp() + ".json"), text);
                    return Reply.Json(text == "" ? "{}" : text);

                // WELRAREX FileWatcherBase: GET -> [SyncLocation]; POST SetSyncLocations{machine_id, locations} in pages
                case "GET api/documents/locations":
                    return Reply.Json(Store.ReadOrNull(Store.Received("locations", query["machine_id"] + ".json"))
                                      ?? Store.ReadOrNull(Store.Seed("locations.json")) ?? "[]");
                case "POST api/documents/locations":
                    return Reply.Json(MergeLocations(query["machine_id"], JObject.Parse(text)));

                // One path, two polls: the file poll (poll_recognizer) and the integrations poll (Drivers_list)
                case "POST api/documents/sync_service_polling/v2":
                {
                    var poll = JObject.Parse(text);
                    if (poll["poll_recognizer"] == null)
                    {
                        Store.Write(Store.Received("polling", "last_integrations.json"), text);
                        var list = Store.ReadOrNull(Store.Seed("integrations.json")) ?? "[]";
                        return Reply.Json(new JObject { ["data_queries_response_code"] = 200, ["data_queries_list"] = JToken.Parse(list) });
                    }
                    Store.Write(Store.Received("polling", "last_file.json"), text);
                    var reply = new JObject();
                    PollList(reply, "sync", (double?)poll["sync_lu_stamp"] ?? 0);
                    PollList(reply, "org", (double?)poll["org_lu_stamp"] ?? 0);
                    return Reply.Json(reply);
                }

                // MidaLorBase uploads (WELRAREX FileSyncer, Talvezo SQLSyncer): multipart -> CreateDocumentResponse
                case "POST api/documents/sync_upload_version":
                    return Reply.Json(Upload(query, contentType, body));
                case "GET api/documents/check_document_by_location_uuid":
                case "POST api/documents/check_document_by_location_uuid":
                case "GET api/documents/versions/check_document_by_badge_uuid":
                case "POST api/documents/versions/check_document_by_badge_uuid":
                {
                    Store.Write(Store.Received("check_document", Store.Stamp() + ".json"),
                        new JObject { ["path"] = path, ["query"] = QueryJson(query), ["body"] = text }.ToString());
                    int id;
                    lock (_lock)
                    {
                        _documents.TryGetValue(query["f_name"] ?? "", out id);
                    }
                    return Reply.Json(Store.ReadOrNull(Store.Seed("check_document.json"))
                                      ?? new JObject { ["status"] = 200, ["document_id"] = id }.ToString(Formatting.None));
                }
                case "PUT api/documents/relocate_filebox":
                    Store.Write(Store.Received("relocate", Store.Stamp() + ".json"), text);
                    return Reply.Json("{}");

                // WELRAREX FileWatcherBase.DoTestDownloadUpload: [{url, desc, md5}], then a multipart "test_file"
                case "GET api/get_test_download_files":
                    return Reply.Json(TestDownloadFiles());
                case "POST api/test_upload":
                    foreach (var part in Multipart.Parse(contentType, body).Where(f => f.FileName != null))
                    {
                        Store.Write(Store.Received("test_upload", Store.Stamp() + "_" + Store.Safe(part.FileName)), part.Data);
                    }
                    return Reply.Json("{}");

                // WELRAREX ServerLogsManager: ServerLogs{machine_id, machine_host, device_type, logs:[...]}
                case "POST api/logs/add_log":
                    Store.Write(Store.Received("logs", Store.Stamp() + ".json"), text);
                    return Reply.Json("{}");

                // WELRAREX CommandsListenerLogic: {client_code, commands_cache_id} -> PollingResponse
                case "POST api/badge/polling_cache_commands":
                    return Reply.Json(HandOutCommands());
                case "PUT api/badge/commands/*":
                    Store.Write(Store.Received("command_results", arg + ".json"), text);
                    return Reply.Json(text == "" ? "{}" : text);

                // Talvezo SQLWatcher
                case "POST api/data_integrations/queries/*/render":
                {
                    Store.Write(Store.Received("render", arg + "_" + Store.Stamp() + ".json"), text);
                    var rendered = Store.ReadOrNull(Store.Seed("render", arg + ".json"));
                    return rendered != null ? Reply.Json(rendered) : Reply.Text(404, "no seed/render/" + arg + ".json");
                }
                case "POST api/data_integrations/sync_service_test":
                    Store.Write(Store.Received("test_connection", Store.Stamp() + ".json"), text);
                    return Reply.Json("{}");
                case "POST api/documents/*/data_query_error":
                    Store.Write(Store.Received("data_query_errors", arg + "_" + Store.Stamp() + ".json"), text);
                    return Reply.Json("{}");
                case "POST api/documents/sync_service/outbox_sas":
                {
                    Store.Write(Store.Received("outbox_sas", Store.Stamp() + ".json"), text);
                    var sas = Store.ReadOrNull(Store.Seed("outbox_sas.txt"));
                    return sas != null ? Reply.Json(new JObject { ["outbox_sas"] = sas.Trim() }) : Reply.Text(404, "no seed/outbox_sas.txt");
                }

                // WELRAREX FeatureFlags.SyncServerBackendApiClient
                case "GET api/feature-flags/context":
                    return Reply.Json(Store.ReadOrNull(Store.Seed("feature_flags_context.json"))
                                      ?? "{\"context\":{\"deployment\":\"local\",\"organizationId\":\"1\",\"userId\":\"1\"},\"jwt\":\"stand-in\"}");
                case "POST api/feature-flags/*":
                {
                    var seeded = JObject.Parse(Store.ReadOrNull(Store.Seed("feature_flags.json")) ?? "{}");
                    var flags = new JObject();
                    foreach (var name in arg.Split(',').Select(Uri.UnescapeDataString))
                    {
                        flags[name] = seeded.Value<bool?>(name) ?? false;
                    }
                    return Reply.Json(flags);
                }

                // Plain download of a seeded file (UpdaterBLCommands UpgradeVersion installer, test downloads)
                case "GET files/*":
                {
                    var file = Store.Seed("files", Uri.UnescapeDataString(arg));
                    return File.Exists(file)
                        ? new Reply { ContentType = "application/octet-stream", Body = File.ReadAllBytes(file) }
                        : Reply.Text(404, "no seed/files/" + arg);
                }

                default:
                    return Reply.Text(404, "the backend stand-in has no route " + method + " " + path);
            }
        }

        /// <summary>Paths with one variable segment map to their template ("*" for the segment, given back still URL-escaped in arg).</summary>
        private static readonly string[] Templates =
        {
            "api/badge/*/directories_v2", "api/badge/commands/*", "api/data_integrations/queries/*/render",
            "api/documents/*/data_query_error", "api/feature-flags/context", "api/feature-flags/*", "files/*",
        };

        private static string Route(string path, out string arg)
        {
            var segments = path.Trim('/').Split('/');
            foreach (var template in Templates)
            {
                var parts = template.Split('/');
                if (parts.Length == segments.Length && parts.Select((t, i) => t == "*" || t == segments[i]).All(ok => ok))
                {
                    var star = Array.IndexOf(parts, "*");
                    arg = star >= 0 ? segments[star] : null;
                    return template;
                }
            }
            arg = null;
            return path.Trim('/');
        }

        private static JObject QueryJson(NameValueCollection query)
        {
            var json = new JObject();
            foreach (var key in query.AllKeys.Where(k => k != null))
            {
                json[key] = query[key];
            }
            return json;
        }

        /// <summary>
        /// Adds one list of the file poll: code 200 with the seeded list while the client's stamp is older than the
        /// seed file's write time (whole seconds, so the stamp round-trips exactly), else 304 with an empty list.
        /// </summary>
        private void PollList(JObject reply, string kind, double clientStamp)
        {
            // The sync list also holds the files uploaded to a folder (received/sync_list.json), as the server lists them.
            var files = new[] { Store.Seed(kind + "_list.json"), Store.Received(kind + "_list.json") }.Where(File.Exists).ToList();
            var stamp = files.Count > 0 ? files.Max(f => Math.Floor((File.GetLastWriteTimeUtc(f) - new DateTime(1970, 1, 1)).TotalSeconds)) : 0;
            var changed = files.Count > 0 && stamp > clientStamp;
            reply[kind + "_list"] = changed ? new JArray(files.SelectMany(f => JArray.Parse(File.ReadAllText(f)))) : new JArray();
            reply[kind + "_last_update_stamp"] = stamp;
            reply[kind + "_response_code"] = changed ? 200 : 304;
        }

        /// <summary>A file uploaded to a sync folder (location_uuid, path, filename) joins the sync list, unless listed already.</summary>
        private void AddToSyncList(JObject fields, int documentId)
        {
            string location = (string)fields["location_uuid"], path = (string)fields["path"], name = (string)fields["filename"];
            if (location == null || path == null || name == null)
            {
                return;
            }
            var file = Store.Received("sync_list.json");
            var list = JArray.Parse(Store.ReadOrNull(file) ?? "[]");
            var seeded = JArray.Parse(Store.ReadOrNull(Store.Seed("sync_list.json")) ?? "[]");
            if (list.Concat(seeded).Any(e => string.Equals((string)e["location"], location, StringComparison.OrdinalIgnoreCase)
                                             && string.Equals((string)e["filename"], name, StringComparison.OrdinalIgnoreCase)))
            {
                return;
            }
            list.Add(new JObject
            {
                ["id"] = documentId.ToString(), ["location"] = location, ["uuid"] = location, ["filename"] = name,
                ["path"] = path, ["auto_sync"] = true, ["is_archive"] = false
            });
            Store.Write(file, list.ToString());
        }

        private string MergeLocations(string machine, JObject sent)
        {
            machine = machine ?? (string)sent["machine_id"];
            lock (_lock)
            {
                var file = Store.Received("locations", machine + ".json");
                var all = JArray.Parse(Store.ReadOrNull(file) ?? "[]");
                foreach (var location in (sent["locations"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    all.Where(l => (string)l["uuid"] == (string)location["uuid"]).ToList().ForEach(l => l.Remove());
                    all.Add(location);
                }
                Store.Write(file, all.ToString());
            }
            return "{}";
        }

        /// <summary>Keeps the file part and the fields; replies a CreateDocumentResponse with a new version id.</summary>
        private JObject Upload(NameValueCollection query, string contentType, byte[] body)
        {
            var parts = Multipart.Parse(contentType, body);
            var fileName = query["f_name"] ?? parts.FirstOrDefault(f => f.FileName != null)?.FileName ?? "upload";
            int versionId, documentId;
            lock (_lock)
            {
                versionId = Directory.Exists(Store.Received("uploads"))
                    ? Directory.GetFiles(Store.Received("uploads"), "*.fields.json").Length + 1
                    : 1;
                if (!_documents.TryGetValue(fileName, out documentId))
                {
                    documentId = _documents[fileName] = _documents.Count + 1;
                }
                var fields = new JObject { ["query"] = QueryJson(query) };
                foreach (var part in parts)
                {
                    if (part.FileName != null)
                    {
                        Store.Write(Store.Received("uploads", versionId + "_" + Store.Safe(fileName)), part.Data);
                        fields["file:" + part.Name] = part.FileName;
                    }
                    else
                    {
                        fields[part.Name ?? ""] = part.Text;
                    }
                }
                Store.Write(Store.Received("uploads", versionId + "_" + Store.Safe(fileName) + ".fields.json"), fields.ToString());
                AddToSyncList(fields, documentId);
            }

            var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            return new JObject
            {
                ["document"] = new JObject { ["id"] = documentId, ["name"] = fileName, ["latest_version_id"] = versionId, ["create_time"] = now },
                ["document_version"] = new JObject { ["id"] = versionId, ["document"] = documentId, ["name"] = fileName, ["create_time"] = now }
            };
        }

        private JArray TestDownloadFiles()
        {
            var list = new JArray();
            var folder = Store.Seed("files");
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                {
                    using (var md5 = MD5.Create())
                    {
                        var name = Path.GetFileName(file);
                        list.Add(new JObject
                        {
                            ["url"] = $"http://127.0.0.1:{_port}/files/{Uri.EscapeDataString(name)}",
                            ["desc"] = name,
                            ["md5"] = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", "").ToLowerInvariant()
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>Hands out every seeded command once and moves its file to seed/commands/handed/.</summary>
        private JObject HandOutCommands()
        {
            var commands = new JArray();
            lock (_lock)
            {
                var folder = Store.Seed("commands");
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var command = JObject.Parse(File.ReadAllText(file));
                        if (command["details"] is JObject || command["details"] is JArray)
                        {
                            command["details"] = command["details"].ToString(Formatting.None);
                        }
                        commands.Add(command);
                        var handed = Store.Seed("commands", "handed", Path.GetFileName(file));
                        Directory.CreateDirectory(Path.GetDirectoryName(handed));
                        File.Delete(handed);
                        File.Move(file, handed);
                    }
                }
                if (commands.Count > 0)
                {
                    _commandsCacheId++;
                }
            }
            return new JObject
            {
                ["commands_response_code"] = commands.Count > 0 ? 200 : 304,
                ["commands_cache_id"] = _commandsCacheId.ToString(),
                ["commands_data"] = commands
            };
        }
    }
}
