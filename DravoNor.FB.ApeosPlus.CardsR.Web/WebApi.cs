/*
 * Calls a set of HTTP endpoints under one base address and turns each reply into a typed response
 * object. Each public API method builds its URL from the shared Stage and sends it through HttpGet
 * or HttpPost. It then parses the returned WebResultSet as XML or JSON, or on failure returns an
 * empty response that carries only the status. Both transport methods read proxy settings from the
 * database at ProxyDBPath, and on a 407 reply they store the proxy scheme the server named, so the
 * next call picks matching credentials. The single instance from GetInstance holds Stage,
 * ProxyDBPath and AccessToken, so those setters must run before the API calls that need them.
 * AccessTokenResponse, at the end, parses token replies in either format.
 */
#region 使用する名前空間の定義

using DravoNor.FB.ApeosPlus.CardsR.Database;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;

#endregion

#region DravoNor.FB.ApeosPlus.CardsR.Web名前空間

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{

    #region WebApi WebAPIクラス

    /// <summary>WebAPIクラス</summary>
    public class WebApi
    {

        #region 固定値の定義

        /// <summary>WebAPIのURL({0}にステージ名)</summary>
        private const string HttpUrl = "https://cardsr{0}.api.example";

        /// <summary>ログ出力機能</summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region 型の定義

        /// <summary>CardsR、通信のコンテンツタイプ</summary>
        public enum ContentType
        {
            /// <summary>JSON</summary>
            json,
            /// <summary>XML</summary>
            xml,
            /// <summary>ありえない値</summary>
            unknown
        }

        #endregion

        #region デリゲート、イベント

        /// <summary>イベントハンドラの定義</summary>
        /// <param name="sender">送信者(非使用)。</param>
        /// <param name="e">WebRequest通信失敗イベントの引数。</param>
        public delegate void RequestFailedEventHandler(object sender ,WebRequestFailedEventArgs e);

        /// <summary>WebRequest通信失敗イベント</summary>
        public event RequestFailedEventHandler RequestFailed;

        #endregion

        #region 静的メソッド

        /// <summary>インスタンスの取得</summary>
        /// <returns>WebApiクラスのインスタンス</returns>
        public static WebApi GetInstance ()
        {
            // Creates the shared instance on the first call. Later calls return the same object,
            // so the stage, proxy path and token set through it are seen by every caller in the
            // process.
            if (_instance == null)
            {
                _instance = new WebApi();
            }
            return _instance;
        }

        #endregion

        #region プロパティ

        /// <summary>WebAPIのステージ</summary>
        public string Stage { get; private set; }

        /// <summary>プロキシ設定を含んでいるDBのパス</summary>
        public string ProxyDBPath { get; private set; }

        #endregion

        #region インスタンスの初期化

        /// <summary>コンストラクタ</summary>
        internal WebApi ()
        {
            // An empty stage fills the {0} of HttpUrl with nothing, which gives the base address
            // without a suffix. ProxyDBPath and AccessToken stay null until their setters run.
            Stage = "";
        }

        #endregion

        #region インスタンスのメソッド

        /// <summary>WebAPIのステージの設定</summary>
        /// <param name="stage">WebAPIのステージ名。</param>
        public void SetStage (string stage)
        {
            // Stage is read each time a URL is built, so a change affects only requests made after
            // it.
            Stage = stage;
        }

        /// <summary>プロキシ設定を含んでいるDBのパスを設定</summary>
        /// <param name="path">プロキシ設定を含んでいるDBのパス。</param>
        public void SetProxyDBPath (string path)
        {
            // Every HttpGet and HttpPost passes this path to SystemData to read and store proxy
            // settings, so it should be set before the first request.
            ProxyDBPath = path;
        }

        /// <summary>アクセスログンで取得した接続キーを保持</summary>
        public string AccessToken { get; private set; }

        /// <summary>アクセスログンで取得した接続キーを設定</summary>
        /// <param name="accessToken">アクセスログンで取得した接続キー。</param>
        public void SetAccessToken (string accessToken)
        {
            // The stored token is sent as a Bearer header by GetUserRole, GetTeamList and every
            // HttpPost. GetAccessToken and GetAccessTokenByRefreshToken return a token but do not
            // store it here, so the caller must pass it in.
            AccessToken = accessToken;
        }

        /// <summary>URLでエスケープしてはいけない文字をエスケープする。</summary>
        /// <param name="urlValue">URLに追加する文字列もしくはURLの一部。</param>
        /// <returns>エスケープ済み文字列</returns>
        internal static string UrlValueEncode (string urlValue)
        {
            // EscapeDataString runs first, then any !, ', (, ) or * it left is replaced by its
            // percent form; for example "a(b)" becomes "a%28b%29". The replacement text holds only
            // % and hex digits, which no later Replace touches, so the order of the chain does not
            // matter. A null value makes EscapeDataString throw ArgumentNullException.
            return Uri.EscapeDataString(urlValue).Replace("!","%21").Replace("'","%27").Replace("(","%28").Replace(")","%29").Replace("*","%2A");
        }

        #endregion

        #region バージョンチェックのAPI

        /// <summary>バージョンチェックのURIを組み立てる。</summary>
        /// <param name="version">チェック対象のバージョン。</param>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfVersionCheck (string version)
        {
            // The version is inserted without UrlValueEncode, and Typed has a fixed value, so only
            // the version varies between calls.
            return $"{string.Format(HttpUrl, Stage)}/rest/api/check/app/version?Typed=UPLOADER&Version={version}";
        }

        /// <summary>バージョンチェックを行い、結果を返す。</summary>
        /// <param name="version">チェック対象バージョン。</param>
        /// <returns>チェック結果。</returns>
        public VersionCheckResponse CheckVersion (string version)
        {
            // Passes no token and ContentType.unknown, so neither an Authorization nor a
            // Content-Type header is sent. The null encoding is never read, because GetContentType
            // returns before it touches the encoding. Failure events are suppressed for this call.
            Log.DebugFormat("VersionCheck({0})", version);

            // URLを組み立て
            string url = GetUrlOfVersionCheck(version);
            // アクセスの実行
            WebResultSet result = HttpGet(url, null, null, false, ContentType.unknown);
            // 応答されたテキストをパース
            if (result.HttpStatusIsOk)
            {
                // The text is parsed only on an OK status. The status is set here explicitly
                // because the parser receives only the body text.
                VersionCheckResponse response = VersionCheckResponse.CreateInstanceFromText(result.Data);
                response.StatusCode = HttpStatusCode.OK;
                return response;
            }
            else
            {
                // On failure the object has no parsed fields, only the transport status and
                // exception, for example a status of 0 with the WebException when the host cannot
                // be reached.
                return new VersionCheckResponse()
                {
                    StatusCode = result.StatusCode,
                    Exception = result.Exception
                };
            }
        }

        #endregion

        #region アクセストークン取得のAPI

        /// <summary>アクセストークン取得のURIを組み立てる。</summary>
        /// <param name="email">メールアドレス。</param>
        /// <param name="password">パスワード</param>
        /// <param name="clientId">クライアントID</param>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfGetAccessToken (string email, string password, string clientId)
        {
            // Email, password and client id each pass through UrlValueEncode, so characters such
            // as + or @ arrive intact in the query. The credentials therefore travel in the URL
            // query string.
            return $"{string.Format(HttpUrl, Stage)}/accounts/rest/oauth/create/token?EMAIL_ID={UrlValueEncode(email)}&PASSWORD={UrlValueEncode(password)}&CLIENT_ID={UrlValueEncode(clientId)}";
        }

        /// <summary>アクセストークンの取得を行い、結果を返す。</summary>
        /// <param name="email">ユーザーのメールアドレス。</param>
        /// <param name="password">ユーザーのパスワード。</param>
        /// <param name="clientId">クライアントID。</param>
        /// <returns>アクセストークンを返信したレスポンスクラス。</returns>
        public AccessTokenResponse GetAccessToken (string email, string password, string clientId)
        {
            // The password is replaced by a fixed mask before logging. HttpGet logs only the part
            // of the URL before '?', which keeps the credential query out of the debug log as
            // well.
            Log.DebugFormat("GetAccessToken({0},{1},{2})", email, "***", clientId);

            // URLを組み立て
            string url = GetUrlOfGetAccessToken(email, password, clientId);
            // アクセスの実行
            WebResultSet result = HttpGet(url, "", Encoding.UTF8, false, ContentType.json);
            // 応答されたXMLテキストをパース
            AccessTokenResponse response = new AccessTokenResponse();
            // On a non-OK status the empty response created above is kept, so callers still get an
            // object and can read StatusCode and Exception.
            if (result.HttpStatusIsOk)
            {
                // The parser is chosen by the result's IsXml flag, not by the JSON content type
                // sent with the request, so either reply format is accepted.
                if (result.IsXml)
                {
                    response = response.CreateInstanceFromXml(result.Data);
                }
                else
                {
                    response = response.CreateInstanceFromJson(result.Data);
                }
            }
            // These are assigned after parsing because both parsers build a fresh object that
            // never carries transport data. Without them a successful call would report the
            // default status value 0.
            response.StatusCode = result.StatusCode;
            response.Exception = result.Exception;
            // 結果を返す
            return response;
        }

        #endregion

        #region ユーザ役職取得のAPI

        /// <summary>ユーザ役職取得のURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfGetUserRole ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/get/user/role";
        }

        /// <summary>ユーザ役職を取得し、結果を返す。</summary>
        /// <returns>チェック結果。</returns>
        public UserRoleResponse GetUserRole ()
        {
            // Requires AccessToken to have been set. The four-argument HttpGet overload supplies
            // UTF-8 as the encoding, and failure events are raised for this call.
            Log.DebugFormat("GetUserRole()");

            // URLを組み立て
            string url = GetUrlOfGetUserRole();
            // アクセスの実行
            WebResultSet result = HttpGet(url, AccessToken, true, ContentType.unknown);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                // An OK reply that is not XML falls to the else branch. That branch returns a
                // response whose status is OK but which holds no parsed data.
                return UserRoleResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                return new UserRoleResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        #endregion

        #region 名刺画像アップロードのAPI

        /// <summary>名刺画像アップロードのURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfUpload ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/card/ocr/authorized";
        }

        /// <summary>名刺画像をアップロードし、結果を返す。</summary>
        /// <param name="cardsRRequest">CardsRリクエスト要求。</param>
        /// <returns>アップロードの結果。</returns>
        public CardsRResponse Upload (CardsRRequest cardsRRequest)
        {
            // Logs the request through its string form. Failure events are suppressed for the
            // upload, so the caller must inspect the returned statuses.
            Log.DebugFormat("Upload({0})", cardsRRequest);

            // URLを組み立て
            string url = GetUrlOfUpload();
            // PostDataを作製
            PostData postData = cardsRRequest.GetPostData();
            // アクセスの実行
            WebResultSet result = HttpPost(url, postData, false);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                // Only an OK XML reply is parsed. Any other outcome builds a status-only response
                // below.
                return CardsRResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                // Keeps the HTTP status and, when the transport failed with a WebException, its
                // WebExceptionStatus. That status is available even when no HTTP reply arrived, as
                // with a timeout or a name-resolution failure.
                CardsRResponse cardsRStatusResponse = new CardsRResponse();
                cardsRStatusResponse.HttpStatusCode = result.StatusCode;
                // GetType() compared with typeof matches only the exact type, so exceptions
                // derived from WebException are not unpacked here.
                if (result.Exception != null && result.Exception.GetType() == typeof(WebException))
                {
                    WebException exception = (WebException)result.Exception;
                    cardsRStatusResponse.WebExceptionStatusCode = exception.Status;
                }
                return cardsRStatusResponse;
            }
        }

        #endregion

        #region ユーザが所属するチーム一覧データ取得のAPI

        /// <summary>チーム一覧取得のURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfGetTeamList ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/get/team/list";
        }

        /// <summary>ユーザが所属するチーム一覧を取得し、結果を返す。</summary>
        /// <returns>チーム一覧</returns>
        public TeamsResponse GetTeamList ()
        {
            // Sends the stored AccessToken and lets HttpGet raise failure events. An OK reply that
            // is not XML is returned as a status-only response.
            Log.DebugFormat("GetTeamList()");

            // URLを組み立て
            string url = GetUrlOfGetTeamList();
            // アクセスの実行
            WebResultSet result = HttpGet(url, AccessToken, true, ContentType.unknown);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                return TeamsResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                return new TeamsResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        #endregion

        #region ユーザが所属するチームの指定された社員一覧データ取得の発行

        /// <summary>社員一覧取得のURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfGetMemberList ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/get/member/list";
        }

        /// <summary>ユーザが所属するチームの指定された社員一覧を取得し、結果を返す。</summary>
        /// <param name="membersRequest">社員一覧取得のためのリクエスト要求。</param>
        /// <returns>社員一覧</returns>
        public MembersResponse GetMemberList (MembersRequest membersRequest)
        {
            // Each call posts one page, described by the request's StartIndex and LimitCount, and
            // the method recurses until the reported total is covered.
            Log.DebugFormat("GetMemberList({0}", membersRequest);

            // URLを組み立て
            string url = GetUrlOfGetMemberList();
            // PostDataを作製
            PostData postData = membersRequest.GetPostData();
            // アクセスの実行
            WebResultSet result = HttpPost(url, postData);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml) 
            {
                MembersResponse response = MembersResponse.CreateInstanceFromXml(result.Data);
                // The method calls itself again while the server reports more members than the
                // pages fetched so far. Example with TotalCount 250, StartIndex 0 and LimitCount
                // 100: requests start at 0, 100 and 200. On the third page 250 > 300 is false,
                // which ends the recursion.
                if (response.TotalCount > (membersRequest.StartIndex + membersRequest.LimitCount)) 
                {
                    // The caller's request object is changed in place, so after the call its
                    // StartIndex points at the last page fetched: 200 in the example above.
                    membersRequest.StartIndex += membersRequest.LimitCount;
                    MembersResponse secondRes = GetMemberList(membersRequest);
                    // Each earlier page is inserted at the front of the later result. As the
                    // recursion unwinds, the list ends in the order 0, 100, 200, and the returned
                    // object's other fields come from the last page.
                    secondRes.Members.InsertRange(0, response.Members);
                    response = secondRes;
                }
                return response;
            }
            else
            {
                // If any page fails, this status-only object becomes the inner result that earlier
                // pages are inserted into.
                return new MembersResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        /// <summary>ユーザが所属するチームの指定された社員一覧を取得し、結果を返す。</summary>
        /// <param name="membersRequest">社員一覧取得のためのリクエスト要求。</param>
        /// <returns>社員一覧</returns>
        public MembersResponse GetOneTimeMemberList (MembersRequest membersRequest)
        {
            // Sends the same request as GetMemberList but returns only the one page asked for and
            // leaves StartIndex unchanged. The log text still uses the GetMemberList name.
            Log.DebugFormat("GetMemberList({0})", membersRequest);

            // URLを組み立て
            string url = GetUrlOfGetMemberList();
            // PostDataを作製
            PostData postData = membersRequest.GetPostData();
            // アクセスの実行
            WebResultSet result = HttpPost(url, postData);
            

            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                return MembersResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                return new MembersResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        #endregion

        #region FeliCa個社コード取得のAPI

        /// <summary>FeliCa個社コード取得のURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfGetFelicaMember ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/get/idmuser";
        }

        /// <summary>FeliCa個社コードを取得し、結果を返す。</summary>
        /// <param name="felicaRequest">FeliCa個社コードの取得要求。</param>
        /// <returns>取得結果。</returns>
        public FelicaResponse GetFelicaMember (FelicaRequest felicaRequest)
        {
            // Posts the request with failure events suppressed, so errors reach the caller only
            // through the returned HttpStatusCode.
            Log.DebugFormat("GetFelicaMember({0})", felicaRequest);

            // URLを組み立て
            string url = GetUrlOfGetFelicaMember();
            // PostDataを作製
            PostData postData = felicaRequest.GetPostData();
            // アクセスの実行
            WebResultSet result = HttpPost(url, postData, false);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                // Only an OK XML reply is parsed. Other replies give a response carrying just the
                // HTTP status.
                return FelicaResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                return new FelicaResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        #endregion

        #region FeliCa個社コード登録のAPI

        /// <summary>FeliCa個社コード登録のURIを組み立てる。</summary>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfSetFelicaMember ()
        {
            return $"{string.Format(HttpUrl, Stage)}/cardsR/rest/oauth/api/set/user/idm";
        }

        /// <summary>FeliCa個社コードを登録し、結果を返す。</summary>
        /// <param name="felicaRequest">FeliCa社員コードの登録要求。</param>
        /// <returns>登録結果。</returns>
        public FelicaResponse SetFelicaMember (FelicaRequest felicaRequest)
        {
            // Uses the same transport settings and reply handling as GetFelicaMember, but with a
            // separate endpoint path.
            Log.DebugFormat("SetFelicaMember({0})", felicaRequest);

            // URLを組み立て
            string url = GetUrlOfSetFelicaMember();
            // PostDataを作製
            PostData postData = felicaRequest.GetPostData();
            // アクセスの実行
            WebResultSet result = HttpPost(url, postData, false);
            // 応答されたXMLテキストをパース
            if (result.HttpStatusIsOk && result.IsXml)
            {
                return FelicaResponse.CreateInstanceFromXml(result.Data);
            }
            else
            {
                return new FelicaResponse()
                {
                    HttpStatusCode = result.StatusCode
                };
            }
        }

        #endregion

        #region アクセストークン再取得のURIを組み立てるメソッド

        /// <summary>アクセストークン再取得のURIを組み立てる。</summary>
        /// <param name="refreshToken">リフレッシュトークン。</param>
        /// <param name="clientId">クライアントID</param>
        /// <returns>生成したURI</returns>
        internal string GetUrlOfReGetAuthToken (string refreshToken, string clientId)
        {
            // The refresh token and client id are encoded the same way as the credentials in
            // GetUrlOfGetAccessToken, so the refresh token travels in the query string.
            return $"{string.Format(HttpUrl, Stage)}/accounts/rest/oauth/get/token?REFRESH_TOKEN={UrlValueEncode(refreshToken)}&CLIENT_ID={UrlValueEncode(clientId)}";
        }

        /// <summary>リフレッシュトークンを使ってアクセストークンの再取得</summary>
        /// <param name="refreshToken">リフレッシュトークン</param>
        /// <param name="clientId">クライアントID</param>
        /// <returns>再取得結果。アクセストークンも保有。</returns>
        public AccessTokenResponse GetAccessTokenByRefreshToken (string refreshToken ,string clientId)
        {
            // The refresh token is masked in the log. The request, parsing and status handling
            // below match GetAccessToken.
            Log.DebugFormat("GetAccessTokenByRefreshToken({0},{1})", "***" ,clientId);

            // URLを組み立て
            string url = GetUrlOfReGetAuthToken(refreshToken ,clientId);
            // アクセスの実行
            WebResultSet result = HttpGet(url, "", Encoding.UTF8, false, ContentType.json);
            // 応答されたXMLテキストをパース
            AccessTokenResponse response = new AccessTokenResponse();
            // A non-OK status keeps the empty response, which then receives only the status and
            // exception.
            if (result.HttpStatusIsOk)
            {
                if (result.IsXml)
                {
                    response = response.CreateInstanceFromXml(result.Data);
                }
                else
                {
                    response = response.CreateInstanceFromJson(result.Data);
                }
            }
            // The status and exception are set after parsing because the parsers return a fresh
            // object without them.
            response.StatusCode = result.StatusCode;
            response.Exception = result.Exception;
            // 結果を返す
            return response;
        }

        #endregion

        #region HTTP通信の実行

        /// <summary>HTTP GET通信を行い、応答されたコンテンツを返す</summary>
        /// <param name="url">アクセスするURI。</param>
        /// <param name="accessToken">Authorization headerのBearerトークン</param>
        /// <param name="failedEventEnabled">falseで WebRequest通信失敗イベントの通知やステータスバーの変更を抑止する</param>
        /// <param name="contentType">通信のコンテンツタイプ</param>
        /// <returns>応答のコンテンツ。</returns>
        internal WebResultSet HttpGet (string url ,string accessToken, bool failedEventEnabled = true ,ContentType contentType = ContentType.unknown)
        {
            // Fixes the encoding to UTF-8. The encoding is used only when contentType is json or
            // xml, to build the charset part of the header.
            return HttpGet(url, accessToken ,Encoding.UTF8, failedEventEnabled, contentType);
        }

        /// <summary>HTTP GET通信を行い、応答されたコンテンツを返す</summary>
        /// <param name="url">アクセスするURI。</param>
        /// <param name="accessToken">Authorization headerのBearerトークン</param>
        /// <param name="enc">JSONの場合はcharsetの指定。</param>
        /// <param name="failedEventEnabled">falseで WebRequest通信失敗イベントの通知やステータスバーの変更を抑止する</param>
        /// <param name="contentType">通信のコンテンツタイプ</param>
        /// <returns>応答のコンテンツ。</returns>
        internal WebResultSet HttpGet (string url, string accessToken, Encoding enc, bool failedEventEnabled = true ,ContentType contentType = ContentType.unknown)
        {
            // Only the part before '?' is logged, which keeps query values such as passwords and
            // tokens out of the log.
            Log.DebugFormat("HttpGet({0})", url.Split('?')[0]);
            // The result starts empty. Each path below sets StatusCode, and Data is filled only
            // when a reply body is read.
            WebResultSet webResultSet = new WebResultSet();

            try
            {
                // アクセス先を生成
                WebRequest request = GetWebRequest(url);
                // HTTPメソッド
                request.Method = "GET";
                // Returns an empty string for ContentType.unknown, in which case no Content-Type
                // header is set.
                string contentTypeStr = GetContentType(contentType, enc);
                if (!string.IsNullOrEmpty(contentTypeStr))
                {
                    request.ContentType = contentTypeStr;
                }
                // Authorization headerのBearerトークン
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // The header is added only when a token is given, so callers passing null or
                    // "" send an unauthenticated request.
                    request.Headers.Add(HttpRequestHeader.Authorization ,"Bearer " + accessToken);
                }

                // DefaultWebProxy is process-wide. It is reset from the system proxy settings on
                // each call, and the credentials assigned below stay on it for other requests in
                // the process.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();

                // With PreAuthenticate set, once authentication has succeeded for a URI, later
                // requests to it send the Authorization header up front instead of waiting for a
                // challenge.
                request.PreAuthenticate = true;
                //プロキシ設定からプロキシの認証タイプを取得
                string proxyAuthType = "";
                // Reads the auth type saved by the 407 handling in the catch block. A missing or
                // empty value leaves proxyAuthType empty, which selects the last branch.
                if (!string.IsNullOrEmpty(SystemData.GetProxyAuthType(ProxyDBPath)))
                {
                    proxyAuthType = SystemData.GetProxyAuthType(ProxyDBPath);
                }

                // Registers both Basic and Digest for the proxy address with the same user and
                // password, so either challenge can be answered. The cache is put on both the
                // request and the process-wide proxy.
                if (proxyAuthType == "BASIC" || proxyAuthType == "DIGEST")
                {
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {
                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);
                        // GetProxy returns the proxy that the system settings choose for this
                        // destination, so the cached credentials are keyed to that address.
                        Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(url));

                        CredentialCache cache = new CredentialCache();
                        cache.Add(proxyUri, "Basic", new NetworkCredential(username, password));
                        cache.Add(proxyUri, "Digest", new NetworkCredential(username, password));

                        request.Credentials = cache;
                        WebRequest.DefaultWebProxy.Credentials = cache;
                        Log.Debug("HttpGET: WebRequest DefaultWebProxy Credentials is : Basic");
                    }
                }
                else if (proxyAuthType == "NTLM" || proxyAuthType == "KERBEROS")
                {
                    // Sets a single NetworkCredential with the current Windows domain, on the
                    // proxy only. When no user name or password is stored, this branch sets no
                    // credentials.
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {
                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);

                        WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(username, password, Environment.UserDomainName);
                        Log.Debug("HttpGET: WebRequest DefaultWebProxy Credentials is : NTLM");
                    }
                }
                else
                {
                    // For an unknown or not yet detected type, a stored user and password are
                    // offered as Basic and Digest, as in the first branch. Otherwise the logged-on
                    // user's default credentials go to the proxy.
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {

                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);
                        Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(url));

                        CredentialCache cache = new CredentialCache();
                        cache.Add(proxyUri, "Basic", new NetworkCredential(username, password));
                        cache.Add(proxyUri, "Digest", new NetworkCredential(username, password));

                        request.Credentials = cache;
                        WebRequest.DefaultWebProxy.Credentials = cache;
                        Log.Debug("HttpGET: WebRequest DefaultWebProxy Credentials is : Basic, AuthType is Empty");
                    }
                    else 
                    {
                        // DefaultCredentials come from the current security context, which lets an
                        // NTLM or Kerberos proxy authenticate the user without a stored password.
                        WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                        Log.Debug("HttpGET: WebRequest DefaultWebProxy Credentials is : DefaultCredentials, AuthType is Empty");
                    }

                }

                // HttpWebRequest throws WebException for error statuses such as 4xx and 5xx, so
                // those go to the catch below. This block sees only statuses the framework
                // accepts, such as 2xx.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    webResultSet.StatusCode = response.StatusCode;
                    using (System.IO.Stream receiveStream = response.GetResponseStream())
                    {
                        // The body is always decoded as UTF-8, whatever charset the reply
                        // declares.
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(receiveStream, Encoding.UTF8))
                        {
                            // 応答されたデータを取得
                            webResultSet.Data = sr.ReadToEnd();
                            // 内容を判定
                            webResultSet.Parse();
                        }
                    }
                    // HTTP status 200 以外は異常
                    if (!webResultSet.HttpStatusIsOk)
                    {
                        // 通信失敗時の処理
                        if (failedEventEnabled && RequestFailed != null)
                        {
                            // A success status other than 200, such as 201 or 204, is reported to
                            // subscribers as a protocol error. The returned result still carries
                            // that status and the body.
                            WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(new WebException("HTTPステータスが200以外", null, WebExceptionStatus.ProtocolError, response));
                            // 失敗イベントを通知
                            RequestFailed(this, eventArgs);
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                // The status, if any, comes from the event args built from the exception.
                // Subscribers are notified before the headers are examined.
                WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(exception);
                webResultSet.StatusCode = eventArgs.HttpStatus;
                if (failedEventEnabled && RequestFailed != null)
                {
                    // 失敗イベントを通知
                    RequestFailed(this, eventArgs);
                }

                // Response Headerの中身の記録
                if (exception.Response != null && exception.Response.Headers != null)
                {
                    // Every response header is logged at error level. When the status is 407, the
                    // Proxy-Authenticate header is also checked so the proxy scheme can be stored.
                    for (int i = 0; i < exception.Response.Headers.Count; i++)
                    {
                        Log.Error(string.Format("\nHeader Name:{0}, Value :{1}", exception.Response.Headers.Keys[i] ,exception.Response.Headers[i]));
                        try
                        {
                            if (webResultSet.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                // Header names are compared upper-cased, so any casing of
                                // Proxy-Authenticate matches.
                                if (exception.Response.Headers.Keys[i].ToUpper() == "PROXY-AUTHENTICATE")
                                {
                                    // Checks run in the order BASIC, DIGEST, NTLM, KERBEROS, and
                                    // the first name the header text contains is stored. A value
                                    // of "NTLM, Basic" therefore stores BASIC, and a value naming
                                    // none of the four, such as Negotiate alone, stores nothing.
                                    if (exception.Response.Headers[i].ToUpper().Contains("BASIC"))
                                    {
                                        // The stored type takes effect on the next HttpGet or
                                        // HttpPost. This request is not retried.
                                        SystemData.SetProxyAuthType("BASIC", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("DIGEST"))
                                    {
                                        SystemData.SetProxyAuthType("DIGEST", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("NTLM"))
                                    {
                                        SystemData.SetProxyAuthType("NTLM", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("KERBEROS"))
                                    {
                                        SystemData.SetProxyAuthType("KERBEROS", ProxyDBPath);
                                    }
                                }
                            }
                        }
                        catch (Exception writeDbException)
                        {
                            // A database write error is logged and stored, but the assignment
                            // after the loop replaces it with the WebException.
                            Log.Error("WriteDB ProxyAuthType", writeDbException);
                            webResultSet.Exception = writeDbException;
                        }
                    }
                }
                Log.Error("HttpGet", exception);
                // The caller therefore sees the network failure in Exception, together with
                // whatever status the event args supplied.
                webResultSet.Exception = exception;
            }
            catch (Exception exception)
            {
                // Any other failure, such as an invalid URL passed to CreateHttp, takes the same
                // notification path without header inspection.
                WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(exception);
                webResultSet.StatusCode = eventArgs.HttpStatus;
                if (failedEventEnabled && RequestFailed != null)
                {
                    // 失敗イベントを通知
                    RequestFailed(this, eventArgs);
                }
                Log.Error("HttpGet", exception);
                webResultSet.Exception = exception;
            }
            // Logged for every outcome. The cast shows the numeric status next to its name, for
            // example 407 (ProxyAuthenticationRequired).
            Log.DebugFormat("StatusCode={0}({1})", (int)webResultSet.StatusCode, webResultSet.StatusCode);
            // The whole body is written to the debug log, or an empty entry when no body was read.
            Log.DebugFormat("Data={0}", webResultSet.Data);
            return webResultSet;
        }

        /// <summary>HTTP POST通信を行い、応答されたコンテンツを返す</summary>
        /// <param name="url">アクセスするURI。</param>
        /// <param name="postData">POSTするデータ。</param>
        /// <param name="failedEventEnabled">falseで WebRequest通信失敗イベントの通知やステータスバーの変更を抑止する</param>
        /// <returns>応答のコンテンツ。</returns>
        internal WebResultSet HttpPost (string url ,PostData postData ,bool failedEventEnabled = true)
        {
            // Unlike HttpGet, this logs the full URL including its query, together with the post
            // data's string form.
            Log.DebugFormat("HttpPost({0},{1})", url, postData);
            WebResultSet webResultSet = new WebResultSet();

            try
            {
                // アクセス先を生成
                WebRequest request = GetWebRequest(url);
                // HTTPメソッド
                request.Method = "POST";
                // CardsR API共通認証で使用
                request.ContentType = postData.GetContentType();
                // カード画像のバイナリデータ
                request.ContentLength = postData.GetSendSize();
                // Authorization headerのBearerトークン  
                request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + AccessToken);
                // Content type, length and Authorization must be set before GetRequestStream,
                // because HttpWebRequest rejects changes once the stream is opened. The header is
                // added even when AccessToken is null, which gives just "Bearer ".
                request.PreAuthenticate = true;

                // Resets the process-wide proxy from system settings, as in HttpGet. The
                // credential choice below follows the same branches.
                WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();

                //プロキシ設定からプロキシの認証タイプを取得
                string proxyAuthType = "";
                // Reads the auth type saved by earlier 407 handling. An empty value selects the
                // final branch.
                if (!string.IsNullOrEmpty(SystemData.GetProxyAuthType(ProxyDBPath)))
                {
                    proxyAuthType = SystemData.GetProxyAuthType(ProxyDBPath);
                }

                // Basic and Digest are registered for the proxy address returned by GetProxy for
                // this URL, on both the request and the shared proxy.
                if (proxyAuthType == "BASIC" || proxyAuthType == "DIGEST")
                {
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {
                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);
                        Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(url));

                        CredentialCache cache = new CredentialCache();
                        cache.Add(proxyUri, "Basic", new NetworkCredential(username, password));
                        cache.Add(proxyUri, "Digest", new NetworkCredential(username, password));

                        request.Credentials = cache;
                        WebRequest.DefaultWebProxy.Credentials = cache;
                        Log.Debug("HttpPost: WebRequest DefaultWebProxy Credentials is : Basic");
                    }
                }
                else if (proxyAuthType == "NTLM" || proxyAuthType == "KERBEROS")
                {
                    // The domain credential is set on the proxy only. Nothing is set when the user
                    // name or password is missing.
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {
                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);

                        WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(username, password, Environment.UserDomainName);
                        Log.Debug("HttpPost: WebRequest DefaultWebProxy Credentials is : NTLM");
                    }
                }
                else
                {
                    // Stored credentials are offered as Basic and Digest. Without them, the
                    // current user's default credentials are used.
                    if (!string.IsNullOrEmpty(SystemData.GetProxyUserName(ProxyDBPath)) && !string.IsNullOrEmpty(SystemData.GetProxyUserPW(ProxyDBPath)))
                    {
                        string username = SystemData.GetProxyUserName(ProxyDBPath);
                        string password = SystemData.GetProxyUserPW(ProxyDBPath);
                        Uri proxyUri = WebRequest.GetSystemWebProxy().GetProxy(new Uri(url));

                        CredentialCache cache = new CredentialCache();
                        cache.Add(proxyUri, "Basic", new NetworkCredential(username, password));
                        cache.Add(proxyUri, "Digest", new NetworkCredential(username, password));

                        request.Credentials = cache;
                        WebRequest.DefaultWebProxy.Credentials = cache;
                        Log.Debug("HttpPost: WebRequest DefaultWebProxy Credentials is : Basic, AuthType is Empty");
                    }
                    else
                    {
                        WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                        Log.Debug("HttpPost: WebRequest DefaultWebProxy Credentials is : DefaultCredentials, AuthType is Empty");
                    }

                }

                // The bytes written here must add up to the ContentLength taken from GetSendSize,
                // or HttpWebRequest raises an error when the stream closes.
                using (System.IO.Stream sendStream = request.GetRequestStream())
                {
                    // A JSON body goes out as one buffer. Other bodies are written piece by piece
                    // from the PostData fetch sequence.
                    if (postData.IsJson)
                    {
                        byte[] buffer = postData.GetSendBytesJsonData();
                        sendStream.Write(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        // Rewinds the fetch position, so a PostData object that was already sent
                        // starts again from its first piece.
                        postData.ResetFetchPointer();
                        for (; ; )
                        {
                            // 送信データを1件取得
                            byte[] buffer = postData.FetchSendBytes();
                            // nullならデータ終了
                            if (buffer == null)
                            {
                                // A null piece ends the body. An empty array only writes nothing,
                                // and the loop continues.
                                break;
                            }
                            // 送信
                            sendStream.Write(buffer, 0, buffer.Length);
                        }
                    }
                }

                // As in HttpGet, error statuses arrive as a WebException, and this block reads
                // only accepted replies, decoded as UTF-8.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    webResultSet.StatusCode = response.StatusCode;

                    using (System.IO.Stream receiveStream = response.GetResponseStream())
                    {
                        using (System.IO.StreamReader sr = new System.IO.StreamReader(receiveStream, Encoding.UTF8))
                        {
                            // 応答されたデータを取得
                            webResultSet.Data = sr.ReadToEnd();
                            // 内容を判定
                            webResultSet.Parse();
                        }
                    }
                    // HTTP status 200 以外は異常
                    if (!webResultSet.HttpStatusIsOk)
                    {
                        // 通信失敗時の処理
                        if (failedEventEnabled && RequestFailed != null)
                        {
                            // A non-200 success status is reported to subscribers as a protocol
                            // error, while the result keeps the status and body.
                            WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(new WebException("HTTPステータスが200以外", null, WebExceptionStatus.ProtocolError, response));
                            // 失敗イベントを通知
                            RequestFailed(this, eventArgs);
                        }
                    }
                }
            }
            catch (WebException exception)
            {
                // The status is taken from the event args, and the event is raised before the
                // headers are inspected.
                WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(exception);
                webResultSet.StatusCode = eventArgs.HttpStatus;
                if (failedEventEnabled && RequestFailed != null)
                {
                    // 失敗イベントを通知
                    RequestFailed(this, eventArgs);
                }

                if (exception.Response != null && exception.Response.Headers != null)
                {
                    for (int i = 0; i < exception.Response.Headers.Count; i++)
                    {
                        Log.Error(string.Format("\nHeader Name:{0}, Value :{1}", exception.Response.Headers.Keys[i], exception.Response.Headers[i]));
                        try
                        {
                            // Proxy-Authenticate is inspected only on a 407. The first of BASIC,
                            // DIGEST, NTLM and KERBEROS found in its value is stored for the next
                            // request.
                            if (webResultSet.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                            {
                                if (exception.Response.Headers.Keys[i].ToUpper() == "PROXY-AUTHENTICATE")
                                {
                                    if (exception.Response.Headers[i].ToUpper().Contains("BASIC"))
                                    {
                                        SystemData.SetProxyAuthType("BASIC", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("DIGEST"))
                                    {
                                        SystemData.SetProxyAuthType("DIGEST", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("NTLM"))
                                    {
                                        SystemData.SetProxyAuthType("NTLM", ProxyDBPath);
                                    }
                                    else if (exception.Response.Headers[i].ToUpper().Contains("KERBEROS"))
                                    {
                                        SystemData.SetProxyAuthType("KERBEROS", ProxyDBPath);
                                    }
                                }
                            }
                        }
                        catch (Exception writeDbException)
                        {
                            // The database error is logged and stored, then replaced by the
                            // WebException after the loop.
                            Log.Error("WriteDB ProxyAuthType", writeDbException);
                            webResultSet.Exception = writeDbException;
                        }
                    }
                }

                Log.Error("HttpPost", exception);
                webResultSet.Exception = exception;

            }
            catch (Exception exception)
            {
                // Non-Web failures, such as an I/O error while writing the body stream, raise the
                // event and are stored without header inspection.
                WebRequestFailedEventArgs eventArgs = new WebRequestFailedEventArgs(exception);
                webResultSet.StatusCode = eventArgs.HttpStatus;
                if (failedEventEnabled && RequestFailed != null)
                {
                    // 失敗イベントを通知
                    RequestFailed(this, eventArgs);
                }
                Log.Error("HttpPost", exception);
                webResultSet.Exception = exception;
            }
            // Runs for every outcome, logging the numeric and named status and then the body.
            Log.DebugFormat("StatusCode={0}({1})", (int)webResultSet.StatusCode, webResultSet.StatusCode);
            Log.DebugFormat("Data={0}", webResultSet.Data);
            return webResultSet;
        }

        /// <summary>コンテントタイプとチャーセットからコンテントタイプを取得して返す。</summary>
        /// <param name="type">コンテントタイプ。</param>
        /// <param name="encode">チャーセット。</param>
        /// <returns>
        /// コンテントタイプの取得結果
        /// </returns>
        private string GetContentType (ContentType type ,Encoding encode)
        {
            if (type == ContentType.unknown)
                return "";
            // The enum member names are lowercase, so a name becomes the media subtype directly;
            // xml with UTF-8 gives "application/xml; charset=utf-8". The encoding is read only on
            // this line, so null is allowed when type is unknown.
            return $"application/{System.Enum.GetName(typeof(ContentType), type)}; charset={encode.HeaderName}"; // application/json; charset=utf-8
        }

        /// <summary>HttpWebRequestのインスタンスを取得する。</summary>
        /// <param name="url">WebRequestを生成するためのURI。</param>
        /// <remarks>
        /// テストクラスでオーバーライドするメソッドであり、外部から利用しない内部メソッド。
        /// WebRequestクラスのCreateメソッドはBaseレイヤーのメソッドをオーバーライドするものであり、設計バックに反するためCreateHttpメソッドを使用。
        /// </remarks>
        /// <returns>WebRequestクラスのインスタンス。</returns>
        internal virtual WebRequest GetWebRequest (string url)
        {
            // CreateHttp returns an HttpWebRequest, which HttpGet and HttpPost depend on when they
            // cast the response to HttpWebResponse.
            return HttpWebRequest.CreateHttp(url);
        }

        #endregion

        #region 自クラスの型の宣言

        /// <summary>WebApiを実装する唯一のインスタンス</summary>
        private static WebApi _instance = null;

        #endregion
        
    }

    #endregion
}

#endregion

namespace DravoNor.FB.ApeosPlus.CardsR.Web
{
    /// <summary>JSONのアクセストークン取得クラス</summary>
    [DataContract(Namespace = "AccessTokenResponse")]
    public class AccessTokenResponse
    {
        #region log4net
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region パラメータの定義

        /// <summary>Accessトークン</summary>
        [DataMember(Name = "AccessToken")]
        public string AccessToken { get; set; }

        /// <summary>Refreshトークン</summary>
        [DataMember(Name = "RefreshToken")]
        public string RefreshToken { get; set; }

        /// <summary>ステータス</summary>
        [DataMember(Name = "Status")]
        public string Status { get; set; }

        /// <summary>有効期限：生存期間</summary>
        [DataMember(Name = "ExpiresIn")]
        public string ExpiresIn { get; set; }

        /// <summary>有効期限：取得日時からの有効期間</summary>
        [DataMember(Name = "ExpiresAt")]
        public string ExpiresAt { get; set; }

        #endregion

        /// <summary>送受信のステータスコード</summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>送受信のステータスコードがOkかどうか。</summary>
        /// <value> true:HTTPステータスコードが200です。false:HTTPステータスコードが200以外です。
        /// </value>
        public bool HttpStatusIsOk { get { return (StatusCode == HttpStatusCode.OK); } }

        /// <summary>送受信でエラーが発生した場合に格納される</summary>
        public Exception Exception { get; set; }

        /// <summary>送受信でエラーが発生した場合にtrueを返す。</summary>
        /// <value> true:Exception有です。 false:Exception無です。
        /// </value>
        public bool HasException { get { return (Exception != null); } }

        #region インスタンスのメソッド


        /// <summary>XMLテキストの解析</summary>
        /// <param name="xmlText">XMLテキスト。</param>
        /// <returns>
        /// 解析結果
        /// </returns>
        public AccessTokenResponse CreateInstanceFromXml (string xmlText)
        {
            // Builds a new object. The instance it is called on is neither read nor changed, and
            // the empty object is returned if parsing fails.
            AccessTokenResponse response = new AccessTokenResponse();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlText);
                // The root element must be AccessTokenResponse. If it is missing, node is null,
                // and the resulting NullReferenceException is caught, so an empty response is
                // returned.
                XmlNode node = doc.SelectSingleNode("/AccessTokenResponse");
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode itemNode = node.ChildNodes[i];
                    // Child names are matched case-insensitively, so AccessToken and accesstoken
                    // both fill AccessToken. Unknown elements are skipped, and for a repeated
                    // element the last value wins.
                    switch (itemNode.Name.ToLower())
                    {
                        case "status":
                            response.Status = itemNode.InnerText;
                            break;
                        case "accesstoken":
                            response.AccessToken = itemNode.InnerText;
                            break;
                        case "refreshtoken":
                            response.RefreshToken = itemNode.InnerText;
                            break;
                        case "expiresin":
                            response.ExpiresIn = itemNode.InnerText;
                            break;
                        case "expiresat":
                            response.ExpiresAt = itemNode.InnerText;
                            break;
                    }
                }
                return response;
            }
            catch (Exception exception)
            {
                // The full XML text is logged with the error. The partly filled response is
                // returned, so fields read before the failure are kept.
                Log.Error($"CreateInstanceFromXml({xmlText})", exception);
                return response;
            }
        }


        /// <summary>JSONデータの解析</summary>
        /// <param name="jsonData">JSONデータ。</param>
        /// <returns>
        /// 解析結果
        /// </returns>
        public AccessTokenResponse CreateInstanceFromJson(string jsonData)
        {
            AccessTokenResponse response = new AccessTokenResponse();
            try
            {
                // The serializer reads from a stream, so the text is first turned into UTF-8
                // bytes. A null jsonData makes GetBytes throw, and that error is caught below.
                using (MemoryStream ms = new MemoryStream(UTF8Encoding.UTF8.GetBytes(jsonData)))
                {
                    // JSON keys must match the DataMember names exactly, such as "AccessToken",
                    // and missing keys leave their properties null. StatusCode and Exception have
                    // no DataMember and keep their defaults, which is why WebApi assigns them
                    // after parsing.
                    DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(AccessTokenResponse));
                    // Returns the deserialized object, not the empty response created above.
                    return (AccessTokenResponse)deserializer.ReadObject(ms);
                }
            }
            catch (Exception exception)
            {
                // On malformed JSON the text is logged, and the empty response with all tokens
                // null is returned.
                Log.Error($"CreateInstanceFromJson({jsonData})", exception);
                return response;
            }
        }
        #endregion
    }
}
