using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DravoNor.FB.ApeosPlus.CardsR.Database;
using DravoNor.FB.ApeosPlus.CardsR.Web;
using Xunit;

namespace DravoNor.FB.ApeosPlus.CardsR.Tests
{
    /// <summary>
    /// Joins the collection so that xUnit passes the one shared CardsRServerFixture to the
    /// constructor.
    /// </summary>
    [Collection("CardsRServer")]
    public class WebApiTests
    {
        private readonly CardsRServerFixture _server;

        public WebApiTests(CardsRServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void CheckVersionComparesWithTheMinimumVersion()
        {
            WebApi api = _server.CreateApi();
            // One version is above the server's minimum and one below it, read through
            // ResultIsTrue and ResultIsFalse.
            Assert.True(api.CheckVersion("1.2.0.0").ResultIsTrue);
            Assert.True(api.CheckVersion("0.9.0.0").ResultIsFalse);
        }

        [Fact]
        public void SignInThenRefreshGivesANewAccessToken()
        {
            WebApi api = _server.CreateApi();
            AccessTokenResponse res = api.GetAccessToken("yamada@example.com", "yamada-pw", CardsRServerFixture.ClientId);
            Assert.Equal("0", res.Status);
            Assert.False(string.IsNullOrEmpty(res.RefreshToken));
            // ExpiresAt comes as a string of Unix milliseconds, and the token must expire about an
            // hour from now, give or take a minute.
            DateTimeOffset expiresAt = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(res.ExpiresAt));
            Assert.InRange(expiresAt, DateTimeOffset.UtcNow.AddMinutes(59), DateTimeOffset.UtcNow.AddMinutes(61));

            AccessTokenResponse refreshed = api.GetAccessTokenByRefreshToken(res.RefreshToken, CardsRServerFixture.ClientId);
            Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
            Assert.False(string.IsNullOrEmpty(refreshed.AccessToken));
            // A refresh must hand out an access token different from the one sign-in gave.
            Assert.NotEqual(res.AccessToken, refreshed.AccessToken);

            AccessTokenResponse wrong = api.GetAccessToken("yamada@example.com", "bad", CardsRServerFixture.ClientId);
            // A wrong password is not an HTTP error: the call returns 200 with status 2010 and no
            // token, while an unknown refresh token gets 401.
            Assert.Equal((HttpStatusCode.OK, "2010", null), (wrong.StatusCode, wrong.Status, wrong.AccessToken));
            Assert.Equal(HttpStatusCode.Unauthorized, api.GetAccessTokenByRefreshToken("unknown", CardsRServerFixture.ClientId).StatusCode);

            // A base64-style refresh token reaches the server unchanged.
            string url = api.GetUrlOfReGetAuthToken("a+b/c==&d", CardsRServerFixture.ClientId);
            // Unescaped, the characters +, /, = and & would change the meaning of a query string;
            // parsing the query back must give the token unchanged.
            Assert.Equal("a+b/c==&d", System.Web.HttpUtility.ParseQueryString(new Uri(url).Query)["REFRESH_TOKEN"]);
        }

        [Fact]
        public void UserRoleAndTeamListAreTheSignedInUsers()
        {
            WebApi api = _server.CreateApi();
            // Each call answers for whoever signed in last: the role for the first sign-in, and
            // the team list after the default user signs in.
            _server.SignIn(api, "sato@example.com", "sato-pw");
            UserRoleResponse role = api.GetUserRole();
            Assert.Equal((0, 2), (role.Status, role.RoleId));

            _server.SignIn(api);
            TeamsResponse teams = api.GetTeamList();
            Assert.Equal(new[] { "営業部", "開発部" }, teams.Teams.Select(t => t.Name));
            Assert.Equal(new[] { 10L, 20L }, teams.Teams.Select(t => t.Id));
        }

        [Fact]
        public void MemberListFollowsMaxCountWhileOneTimeListTakesOnePage()
        {
            WebApi api = _server.CreateApi();
            _server.SignIn(api);
            // Even with pages of 2, GetMemberList returns all five members of team 10.
            MembersResponse all = api.GetMemberList(new MembersRequest { TeamId = 10, LimitCount = 2 });
            Assert.Equal(new[] { 1001L, 1002L, 1003L, 1004L, 1005L }, all.Members.Select(m => m.Id));
            // A member can belong to several teams; the first one is in both 10 and 20.
            Assert.Equal(new long[] { 10, 20 }, all.Members[0].TeamIds);

            // The one-time list fetches a single page: StartIndex 2 with LimitCount 2 gives the
            // third and fourth members, while TotalCount still reports all five.
            MembersResponse page = api.GetOneTimeMemberList(new MembersRequest { TeamId = 10, LimitCount = 2, StartIndex = 2 });
            Assert.Equal(5, page.TotalCount);
            Assert.Equal(new[] { 1003L, 1004L }, page.Members.Select(m => m.Id));

            // SearchText without a TeamId matches members by name across all teams.
            MembersResponse found = api.GetMemberList(new MembersRequest { SearchText = "田" });
            Assert.Equal(new[] { "山田 太郎", "田中 三郎" }, found.Members.Select(m => m.Name));
        }

        [Fact]
        public void CardLookupAndRegistration()
        {
            WebApi api = _server.CreateApi();
            _server.SignIn(api);
            FelicaResponse known = api.GetFelicaMember(new FelicaRequest { FelicaId = "0102030405060708" });
            // An unknown card id still returns status 0, with an empty member (Id 0, FelicaId
            // null) rather than no member object.
            Assert.Equal((0, 1001L, "0102030405060708"), (known.Status, known.Member.Id, known.Member.FelicaId));
            FelicaResponse unknown = api.GetFelicaMember(new FelicaRequest { FelicaId = "FFFFFFFFFFFFFFFF" });
            Assert.Equal((0, 0L, null), (unknown.Status, unknown.Member.Id, unknown.Member.FelicaId));

            FelicaResponse refused = api.SetFelicaMember(new FelicaRequest { FelicaId = "0011223344556677", Email = "ito@example.com", Password = "bad" });
            // A wrong password is refused with status 2 and message type 2. With the right one the
            // card is bound, and the lookup that follows finds member 2001.
            Assert.Equal((2, 2), (refused.Status, refused.MessageType));
            FelicaResponse registered = api.SetFelicaMember(new FelicaRequest { FelicaId = "0011223344556677", Email = "ito@example.com", Password = "ito-pw" });
            Assert.Equal((0, "0011223344556677"), (registered.Status, registered.Member.FelicaId));
            Assert.Equal(2001L, api.GetFelicaMember(new FelicaRequest { FelicaId = "0011223344556677" }).Member.Id);
        }

        [Fact]
        public void UploadSendsBothImagesAndTheFields()
        {
            WebApi api = _server.CreateApi();
            _server.SignIn(api);
            string fore = Path.Combine(_server.Folder, "fore.jpg");
            string back = Path.Combine(_server.Folder, "back.jpg");
            File.WriteAllBytes(fore, new byte[] { 1, 2, 3 });
            // One three-byte image and one 70000-byte image, both of which the server must store
            // byte for byte.
            File.WriteAllBytes(back, new byte[70000]);

            CardsRResponse res = api.Upload(new CardsRRequest { ForeImage = fore, BackImage = back, OwnerId = 1002, ShareId = 1, LanguageId = 2, Tags = "客先\r\n展示会", IsOldSrc = 1 });
            Assert.Equal((HttpStatusCode.OK, 0), (res.HttpStatusCode, res.Status));
            // Single holds because this is the only successful upload into the shared upload
            // folder; the rejected upload below comes after this check.
            string folder = Directory.GetDirectories(_server.UploadFolder).Single();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "file_fore.jpg")));
            Assert.Equal(70000, new FileInfo(Path.Combine(folder, "file_back_back.jpg")).Length);
            // Tags separated by CRLF arrive as a TagNameList XML with each tag wrapped in CDATA.
            Assert.Equal(new[] { "owner=1002", "share=1", "lang=2", "tag=<TagNameList><TagName><![CDATA[客先]]></TagName><TagName><![CDATA[展示会]]></TagName></TagNameList>", "old=1" },
                File.ReadAllLines(Path.Combine(folder, "fields.txt")));

            // An owner id the server doesn't know gives a nonzero status.
            Assert.NotEqual(0, api.Upload(new CardsRRequest { ForeImage = fore, BackImage = back, OwnerId = 9999 }).Status);
        }

        [Fact]
        public void UnknownTokenGivesUnauthorizedAndRaisesRequestFailed()
        {
            WebApi api = _server.CreateApi();
            // The call with a token the server never issued must come back 401 and raise
            // RequestFailed exactly once, carrying that status.
            api.SetAccessToken("unknown");
            List<WebRequestFailedEventArgs> failures = new List<WebRequestFailedEventArgs>();
            api.RequestFailed += (sender, e) => failures.Add(e);

            Assert.Equal(HttpStatusCode.Unauthorized, api.GetTeamList().HttpStatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.Single(failures).HttpStatus);
        }

        [Fact]
        public void UnreachableAddressGivesAFailedResult()
        {
            // The test expects nothing to listen on loopback port 1, so the request fails without
            // an HTTP status, and the WebException is kept in the response.
            WebApi api = new LoopbackWebApi("http://127.0.0.1:1", Path.Combine(_server.Folder, "unreachable.db"));
            VersionCheckResponse res = api.CheckVersion("1.0.0.0");
            Assert.False(res.HttpStatusIsOk);
            Assert.IsType<WebException>(res.Exception);
            Assert.False(api.GetTeamList().HttpStatusIsOk);
        }

        [Fact]
        public void ProxyAskingForCredentialsIsAnsweredWithTheStoredOnes()
        {
            LoopbackWebApi api = _server.CreateApi(throughProxy: true);
            string db = api.ProxyDBPath;
            List<WebRequestFailedEventArgs> failures = new List<WebRequestFailedEventArgs>();
            api.RequestFailed += (sender, e) => failures.Add(e);

            // Without stored proxy credentials sign-in gets 407 and the proxy's scheme, BASIC, is
            // saved in the database. The next call fails the same way, and only one RequestFailed
            // is raised across both failing calls.
            Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, _server.SignIn(api).StatusCode);
            Assert.Equal("BASIC", SystemData.GetProxyAuthType(db));
            Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, api.GetTeamList().HttpStatusCode);
            Assert.Equal(HttpStatusCode.ProxyAuthenticationRequired, Assert.Single(failures).HttpStatus);

            // Storing the user name and password under these keys in the same database is enough
            // for the next requests to get through the proxy.
            SystemData.SetValue("ProxyUserName", CardsRServerFixture.ProxyUser, db);
            SystemData.SetValue("ProxyUserPW", CardsRServerFixture.ProxyPassword, db);
            Assert.Equal("0", _server.SignIn(api).Status);
            Assert.Equal(2, api.GetTeamList().Teams.Count);
        }
    }
}
