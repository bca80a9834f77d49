// Stand-in for the cloud API server (the real one can't be had here): a small loopback web server
// that answers exactly the calls WebApi (004) makes, on the same paths and query names, in the
// forms WebApi and its *Response classes parse. State lives in memory, seeded from a JSON data file
// (cardsr-data.json: client id, minimum version, teams, members); every answer is computed from the
// request and that state. Uploaded cards are saved under the folder given as UploadFolder.
// Start: dotnet run --project stubs/CardsRServer -- --urls http://127.0.0.1:5080 [--DataFile F] [--UploadFolder D]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace CardsRServer
{
    /// <summary>A member of the data file.</summary>
    public class MemberData
    {
        public long ZUID { get; set; }
        public string FullName { get; set; }
        public string PrimaryEmail { get; set; }
        public string Password { get; set; }
        public int RelsRole { get; set; }
        public List<long> TeamIds { get; set; } = new List<long>();
        public string IDm { get; set; }
    }

    /// <summary>A team of the data file.</summary>
    public class TeamData
    {
        public long TeamId { get; set; }
        public string Name { get; set; }
        public int TeamHierarchyNo { get; set; }
    }

    /// <summary>The data file, and the server's state.</summary>
    public class ServerState
    {
        public string ClientId { get; set; }
        public string MinimumVersion { get; set; }
        public int ExpiresIn { get; set; }
        public List<TeamData> Teams { get; set; } = new List<TeamData>();
        public List<MemberData> Members { get; set; } = new List<MemberData>();

        public string UploadFolder;
        public readonly Dictionary<string, (MemberData Member, DateTimeOffset ExpiresAt)> AccessTokens = new Dictionary<string, (MemberData, DateTimeOffset)>();
        public readonly Dictionary<string, MemberData> RefreshTokens = new Dictionary<string, MemberData>();
        public int UploadCount;
    }

    public static class CardsRServerApp
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds the server; the caller starts it.</summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            string dataFile = builder.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "cardsr-data.json");
            ServerState state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            state.UploadFolder = builder.Configuration["UploadFolder"] ?? Path.Combine(Path.GetTempPath(), "cardsr-uploads");
            WebApplication app = builder.Build();

            app.MapGet("/rest/api/check/app/version", (string Version) =>
            {
                bool ok = System.Version.TryParse(Version, out Version asked) && asked >= System.Version.Parse(state.MinimumVersion);
                return Results.Text($"RESULT={(ok ? "true" : "false")}\r\n", "text/plain; charset=utf-8");
            });

            app.MapGet("/accounts/rest/oauth/create/token", (string EMAIL_ID, string PASSWORD, string CLIENT_ID) =>
            {
                lock (state)
                {
                    MemberData member = state.Members.FirstOrDefault(m => string.Equals(m.PrimaryEmail, EMAIL_ID, StringComparison.OrdinalIgnoreCase));
                    string status = CLIENT_ID != state.ClientId ? "1000" : member == null ? "2001" : member.Password != PASSWORD ? "2010" : "0";
                    if (status != "0")
                    {
                        return Results.Json(new Dictionary<string, string> { { "Status", status } });
                    }
                    string refreshToken = Guid.NewGuid().ToString("N");
                    state.RefreshTokens[refreshToken] = member;
                    return IssueAccessToken(state, member, refreshToken);
                }
            });

            app.MapGet("/accounts/rest/oauth/get/token", (string REFRESH_TOKEN, string CLIENT_ID) =>
            {
                lock (state)
                {
                    if (REFRESH_TOKEN == null || !state.RefreshTokens.TryGetValue(REFRESH_TOKEN, out MemberData member))
                    {
                        return Results.StatusCode(StatusCodes.Status401Unauthorized);
                    }
                    if (CLIENT_ID != state.ClientId)
                    {
                        return Results.Json(new Dictionary<string, string> { { "Status", "1000" } });
                    }
                    return IssueAccessToken(state, member, REFRESH_TOKEN);
                }
            });

            app.MapGet("/cardsR/rest/oauth/api/get/user/role", (HttpRequest request) =>
                Authorized(state, request, user => Xml(new XElement("UserRoleResponse", new XElement("Status", 0), new XElement("RelsRole", user.RelsRole)))));

            app.MapGet("/cardsR/rest/oauth/api/get/team/list", (HttpRequest request) =>
                Authorized(state, request, user => Xml(new XElement("TeamsResponse", new XElement("Status", 0),
                    new XElement("Teams", state.Teams.Where(t => user.TeamIds.Contains(t.TeamId)).Select(t =>
                        new XElement("Team", new XElement("TeamId", t.TeamId), new XElement("Name", t.Name), new XElement("TeamHierarchyNo", t.TeamHierarchyNo))))))));

            app.MapPost("/cardsR/rest/oauth/api/get/member/list", async (HttpRequest request) =>
            {
                JsonElement body = await ReadJson(request);
                return Authorized(state, request, user =>
                {
                    long teamId = body.GetProperty("TeamId").GetInt64();
                    JsonElement sort = body.GetProperty("MemberSortCondition");
                    string search = body.TryGetProperty("UserSearchCondition", out JsonElement searchCondition) ? searchCondition.GetProperty("SearchString").GetString() : "";
                    List<MemberData> found = state.Members
                        .Where(m => (teamId == -1 || m.TeamIds.Contains(teamId)) && m.FullName.Contains(search ?? ""))
                        .OrderBy(m => m.ZUID).ToList();
                    return Xml(new XElement("MembersResponse", new XElement("Status", 0), new XElement("MaxCount", found.Count),
                        new XElement("Members", found.Skip(sort.GetProperty("Index").GetInt32()).Take(sort.GetProperty("Size").GetInt32()).Select(MemberXml))));
                });
            });

            app.MapPost("/cardsR/rest/oauth/api/get/idmuser", async (HttpRequest request) =>
            {
                JsonElement body = await ReadJson(request);
                return Authorized(state, request, user =>
                {
                    string idm = body.GetProperty("IDm").GetString();
                    MemberData holder = string.IsNullOrEmpty(idm) ? null : state.Members.FirstOrDefault(m => m.IDm == idm);
                    return Xml(new XElement("DefaultIdmUserResponse", new XElement("Status", 0), holder == null ? null : MemberXml(holder)));
                });
            });

            app.MapPost("/cardsR/rest/oauth/api/set/user/idm", async (HttpRequest request) =>
            {
                JsonElement body = await ReadJson(request);
                return Authorized(state, request, user =>
                {
                    string idm = body.GetProperty("IDm").GetString();
                    string email = body.GetProperty("PrimaryEmail").GetString();
                    MemberData member = state.Members.FirstOrDefault(m => string.Equals(m.PrimaryEmail, email, StringComparison.OrdinalIgnoreCase));
                    // A refused entry is Status 2, its MessageType telling why (1: unknown email, 2: wrong password, 3: no card id).
                    int messageType = member == null ? 1 : member.Password != body.GetProperty("Password").GetString() ? 2 : string.IsNullOrEmpty(idm) ? 3 : 0;
                    if (messageType == 0)
                    {
                        state.Members.Where(m => m.IDm == idm).ToList().ForEach(m => m.IDm = "");
                        member.IDm = idm;
                    }
                    return Xml(new XElement("DefaultIdmUserResponse", new XElement("Status", messageType == 0 ? 0 : 2),
                        new XElement("MessageType", messageType), messageType == 0 ? MemberXml(member) : null));
                });
            });

            app.MapPost("/cardsR/rest/oauth/api/card/ocr/authorized", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                return Authorized(state, request, user =>
                {
                    IFormFile front = form.Files["file"];
                    IFormFile back = form.Files["file_back"];
                    bool knownOwner = long.TryParse(form["owner"], out long owner) && state.Members.Any(m => m.ZUID == owner);
                    int status = !knownOwner ? 1 : (front == null || front.Length == 0 || back == null || back.Length == 0) ? 2 : 0;
                    if (status == 0)
                    {
                        string folder = Path.Combine(state.UploadFolder, (++state.UploadCount).ToString("D4"));
                        Directory.CreateDirectory(folder);
                        foreach (IFormFile file in new[] { front, back })
                        {
                            using (FileStream stream = File.Create(Path.Combine(folder, file.Name + "_" + Path.GetFileName(file.FileName))))
                            {
                                file.CopyTo(stream);
                            }
                        }
                        File.WriteAllLines(Path.Combine(folder, "fields.txt"), form.Keys.Select(key => $"{key}={form[key]}"));
                    }
                    return Xml(new XElement("CardsRResponse", new XElement("Status", status)));
                });
            });

            return app;
        }

        /// <summary>Issues an access token for the member, in the JSON form AccessTokenResponse reads.</summary>
        private static IResult IssueAccessToken(ServerState state, MemberData member, string refreshToken)
        {
            string accessToken = Guid.NewGuid().ToString("N");
            DateTimeOffset expiresAt = DateTimeOffset.UtcNow.AddSeconds(state.ExpiresIn);
            state.AccessTokens[accessToken] = (member, expiresAt);
            return Results.Json(new Dictionary<string, string>
            {
                { "Status", "0" },
                { "AccessToken", accessToken },
                { "RefreshToken", refreshToken },
                { "ExpiresIn", state.ExpiresIn.ToString() },
                { "ExpiresAt", expiresAt.ToUnixTimeMilliseconds().ToString() }
            });
        }

        /// <summary>Runs the answer for the Bearer token's member; 401 when the token is missing, unknown or expired.</summary>
        private static IResult Authorized(ServerState state, HttpRequest request, Func<MemberData, IResult> answer)
        {
            string header = request.Headers.Authorization.ToString();
            string token = header.StartsWith("Bearer ") ? header.Substring(7) : "";
            lock (state)
            {
                if (!state.AccessTokens.TryGetValue(token, out var entry) || entry.ExpiresAt <= DateTimeOffset.UtcNow)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }
                return answer(entry.Member);
            }
        }

        private static async Task<JsonElement> ReadJson(HttpRequest request)
        {
            using (StreamReader reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                return JsonDocument.Parse(await reader.ReadToEndAsync()).RootElement;
            }
        }

        private static XElement MemberXml(MemberData member)
        {
            return new XElement("Member", new XElement("ZUID", member.ZUID), new XElement("PrimaryEmail", member.PrimaryEmail),
                new XElement("FullName", member.FullName), string.IsNullOrEmpty(member.IDm) ? null : new XElement("IDm", member.IDm),
                new XElement("TeamIds", member.TeamIds.Select(id => new XElement("TeamId", id))));
        }

        /// <summary>An XML answer with the declaration line that WebResultSet.Parse looks for.</summary>
        private static IResult Xml(XElement root)
        {
            return Results.Text("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + root, "application/xml; charset=utf-8");
        }
    }
}
