// Stand-in for the product's backend REST server. It is not the product's server: it answers,
// on 127.0.0.1 only, the paths that the programs in this repo call, keeps what they send as files
// and serves back what a tester seeded, so their own code runs end to end on this machine.
//
// Start:  mono BackendServer.exe <port> <stateDir> <user> <password>
//         Listens on http://127.0.0.1:<port>/. Every path except GET /health and GET /files/<name>
//         needs "Authorization: Basic base64(<user>:<password>)" (the programs' HttpBasicAuthenticator
//         and AuthenticationHeaderValue send it), or the add-in session cookie "sessionid=<password>"
//         (DRFileSyncApp sends the session the add-in logs it in with); anything else gets 401.
//
// State folder (<stateDir>); every file is optional, a missing seed gives the reply noted.
//   seed/login.json              reply to POST /api/badge/login        (default {"permissions":[]})
//   seed/directories.json        [ServerDirectory] for GET .../directories_v2 until the machine PUTs its own
//   seed/locations.json          [SyncLocation] for GET /api/documents/locations until the machine POSTs its own
//   seed/sync_list.json          [SyncLocation] "sync_list" of the file poll; its write time is the stamp:
//   seed/org_list.json           [SyncLocation] "org_list";  code 200 while the client's stamp is older, else 304
//   seed/integrations.json       [FileboxIntegration] "data_queries_list" of the integrations poll (code 200)
//   seed/commands/*.json         one CommandData {id, action, details, update_time} each, handed out once by
//                                POST /api/badge/polling_cache_commands (by file name order), then moved to
//                                seed/commands/handed/. "details" may be an object; it is sent as a JSON string.
//   seed/render/<queryId>.json   reply to POST /api/data_integrations/queries/<queryId>/render,
//                                e.g. {"rendered_query":"select 1"} (missing: 404)
//   seed/outbox_sas.txt          SAS URL replied as {"outbox_sas":...} by POST /api/documents/sync_service/outbox_sas (missing: 404)
//   seed/check_document.json     reply to the check_document_* paths (default {"status":200,"document_id":<id or 0>})
//   seed/feature_flags.json      {"flag":true,...}; POST /api/feature-flags/<names> answers each name asked (missing name: false)
//   seed/feature_flags_context.json  reply to GET /api/feature-flags/context (default a local context)
//   seed/files/<name>            served by GET /files/<name> without auth (installer download, test downloads);
//                                GET api/get_test_download_files lists them as {url, desc, md5}
// Received (written by the stand-in; <ts> is a UTC time stamp plus a sequence number):
//   received/login/<ts>.json                     login bodies
//   received/directories/<machine>.json          last PUT of directories_v2 (then served by GET)
//   received/directories_status/<ts>.json        PUT update_directories_status bodies
//   received/locations/<machine>.json            locations POSTed, merged by uuid (then served by GET)
//   received/polling/last_file.json, last_integrations.json   last poll body of each kind
//   received/uploads/<version>_<file>            uploaded file (raw bytes of the multipart file part)
//   received/uploads/<version>_<file>.fields.json  the other form fields plus the query string
//   received/sync_list.json                      the files uploaded to a sync folder, served in the file poll's
//                                                "sync_list" after the seeded ones
//   received/test_upload/<ts>_<file>             files of POST api/test_upload
//   received/relocate/<ts>.json                  PUT relocate_filebox bodies
//   received/logs/<ts>.json                      POST add_log bodies
//   received/command_results/<id>.json           PUT /api/badge/commands/<id> bodies
//   received/render/<queryId>_<ts>.json          render request bodies
//   received/test_connection/<ts>.json           POST api/data_integrations/sync_service_test bodies
//   received/data_query_errors/<fileboxId>_<ts>.json  POST api/documents/<id>/data_query_error bodies
//   received/outbox_sas/<ts>.json                outbox SAS request bodies
//   received/check_document/<ts>.json            check_document_* requests (query string and body)
using System;
using System.Net;
using System.Threading;

namespace BackendServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: BackendServer.exe <port> <stateDir> <user> <password>");
                return 2;
            }

            var backend = new Backend(port, args[1], args[2], args[3]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/ state={backend.Store.Root}");

            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => backend.Handle(context));
            }

            return 0;
        }
    }
}
