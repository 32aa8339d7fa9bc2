/*
 * Authenticates users against ADM_UZYTKOWNIK, enforces concurrent-session licence limits through
 * rows in ADM_SESSION, and issues access and refresh token pairs. The password and domain login
 * paths look up the user outer-joined to its licence row and run the licence checks. The password
 * path then returns a claims identity; the domain path builds a UserToken, which inserts an
 * ADM_SESSION row and records the refresh token in an in-memory list. ExchangeRefreshToken accepts
 * an expired access token with a valid signature, matches the refresh token to its session, and
 * issues a new pair on the same session. A one-minute timer prunes inactive refresh tokens and
 * touches EXEC_DATE of sessions still holding tokens, so the two-minute stale-session purge spares
 * them.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Timers;
using ElbeZa.Entities;
using ElbeZa.Helpers;
using Microsoft.IdentityModel.Tokens;

namespace ElbeZa.Services;

public class AuthService : IAuthService
{
   private readonly IDBService _dbService;
   private readonly IConfigurationService _configurationService;
   private readonly IUtilsService _utilsService;
   private readonly ILicenceService _licenceService;
   /// <summary>
   /// Shared by request threads and the timer thread, so every access locks on the list itself;
   /// entries live only as long as this instance.
   /// </summary>
   private readonly List<RefreshToken> _refreshTokens;
   /// <summary>
   /// Its handler runs every 60000 ms on a thread-pool thread and keeps live sessions from being
   /// purged.
   /// </summary>
   private readonly System.Timers.Timer _timer;

   public AuthService(IDBService dbService, IConfigurationService configurationService, IUtilsService utilsService,
      ILicenceService licenceService)
   {
      _dbService = dbService;
      _configurationService = configurationService;
      _utilsService = utilsService;
      _licenceService = licenceService;
      _refreshTokens = new List<RefreshToken>();
      _timer = new System.Timers.Timer(60000); // 60 sek
      // The timer starts here, so pruning and session touching begin as soon as the service is
      // constructed.
      SetTimer();
   }

   ~AuthService()
   {
      _timer.Stop();
      _timer.Dispose();
   }

   /// <summary>
   /// Returns null for empty credentials, an unknown login, a wrong password or a failed session
   /// lookup; licence problems instead surface as HttpResponseException thrown from CheckLicence.
   /// </summary>
   public ClaimsIdentity UserAuthenticate(string schemeName, string userName, string password, string cylaViaId,
      string ipAddress, SessionAction sessionAction, bool checkLicence)
   {
      if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
      {
         return null;
      }

      // The (+) makes an Oracle outer join, so a user without a licence row still comes back with
      // ID_LICENCJA and REZERWACJA null; the login match is case-insensitive and only the first
      // row is used.
      var sqlUser =
         "select u.ID, u.HASLO, l.ID_ADM_LICENCJA_KOD as ID_LICENCJA, l.REZERWACJA from ADM_UZYTKOWNIK u, ADM_LICENCJA_UZYTKOWNIK l where u.ID = l.ID_ADM_UZYTKOWNIK (+) and Upper(u.USERLOGIN) = Upper(:USERLOGIN)";

      var parameters = new DBParameters();
      parameters.AddIn("USERLOGIN", userName);
      var recordsUser = _dbService.ExecuteQuery(sqlUser, parameters);
      if (recordsUser.Count > 0)
      {
         var userId = recordsUser[0].GetInt("ID", 0);
         // The stored value goes through DecodeString and is then compared with the supplied
         // password by ordinal, case-sensitive equality.
         var storedPassword = _utilsService.DecodeString(recordsUser[0].GetString("HASLO", ""));
         var licenceId = recordsUser[0].GetInt("ID_LICENCJA");
         if (password == storedPassword)
         {
            var diskSerialNumberCheck = false;
            // With checkLicence set, a non-empty cylaViaId replaces the quota check with a lookup
            // for an existing CYLAVIA session having that SID; with checkLicence false the
            // password alone admits the user.
            if (checkLicence)
            {
               if (!string.IsNullOrEmpty(cylaViaId))
               {
                  diskSerialNumberCheck = CheckCylaViaSession(cylaViaId);
               }
               else
               {
                  // REZERWACJA equal to 1 marks a reserved seat, which skips the reserved-seat
                  // check in CheckLicence.
                  diskSerialNumberCheck = CheckLicence(licenceId, recordsUser[0].GetInt("REZERWACJA", 0) == 1, userId,
                     sessionAction);
               }
            }
            else
            {
               diskSerialNumberCheck = true;
            }

            if (diskSerialNumberCheck)
            {
               // licence_id is an empty string when the user has no licence row; the claim-based
               // CreateUserToken then fails int.TryParse on it and returns null.
               var claimsIdentity = new ClaimsIdentity(new[]
               {
                  new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
                  new Claim(ClaimTypes.Name, userName),
                  new Claim("licence_id", licenceId.HasValue ? licenceId.Value.ToString() : "")
               }, schemeName);
               if (!string.IsNullOrEmpty(cylaViaId))
               {
                  claimsIdentity.AddClaim(new Claim("cylavia_id", cylaViaId));
               }

               return claimsIdentity;
            }
         }
      }

      return null;
   }

   /// <summary>
   /// No password is checked here. CheckLicence throws when licenceId is null, so licenceId.Value
   /// below is reached only with a value, and a null session id makes CreateUserToken open a new
   /// session.
   /// </summary>
   public UserToken DomainUserAuthenticate(string domainUserName, string ipAddress, string hostName,
      SessionAction sessionAction)
   {
      if (string.IsNullOrEmpty(domainUserName))
      {
         return null;
      }

      var sqlUser =
         "select u.ID, u.USERLOGIN, l.ID_ADM_LICENCJA_KOD as ID_LICENCJA, l.REZERWACJA from ADM_UZYTKOWNIK u, ADM_LICENCJA_UZYTKOWNIK l where u.ID = l.ID_ADM_UZYTKOWNIK (+) and Upper(UZYTKOWNIK_DOMENY) = Upper(:UZYTKOWNIK_DOMENY)";
      var parameters = new DBParameters();
      parameters.AddIn("UZYTKOWNIK_DOMENY", domainUserName);
      var recordsUser = _dbService.ExecuteQuery(sqlUser, parameters);
      if (recordsUser.Count > 0)
      {
         var userId = recordsUser[0].GetInt("ID", 0);
         var licenceId = recordsUser[0].GetInt("ID_LICENCJA");
         if (CheckLicence(licenceId, recordsUser[0].GetInt("REZERWACJA", 0) == 1, userId, sessionAction))
         {
            return CreateUserToken(userId, recordsUser[0].GetString("USERLOGIN", ""), licenceId.Value, ipAddress,
               hostName, null);
         }
      }

      return null;
   }

   /// <summary>
   /// Returns null when any claim is missing or the user id or licence id is not an integer.
   /// </summary>
   public UserToken CreateUserToken(Claim claimUserId, Claim claimUserName, Claim claimLicenceId, string ipAddress,
      string hostName, int? admSessionId)
   {
      if (claimUserId != null && claimUserName != null && claimLicenceId != null &&
          int.TryParse(claimUserId.Value, out int userId) && int.TryParse(claimLicenceId.Value, out int licenceId))
      {
         return CreateUserToken(userId, claimUserName.Value, licenceId, ipAddress, hostName, admSessionId);
      }

      return null;
   }

   /// <summary>
   /// A null admSessionId means a fresh login and inserts a new ADM_SESSION row; a refresh passes
   /// the existing id so the same row is kept. The refresh token is registered against that session
   /// id before returning.
   /// </summary>
   private UserToken CreateUserToken(int userId, string userName, int licenceId, string ipAddress, string hostName,
      int? admSessionId)
   {
      if (!admSessionId.HasValue)
      {
         // Utwórz nową sesję ADM
         admSessionId = CreateAdmSessionId(userId, userName, ipAddress, hostName);
      }

      var userRole = _licenceService.GetUserRole(licenceId);
      var result = new UserToken(userId, userName, userRole, ipAddress, admSessionId.Value);
      result.CreateAccessToken(_configurationService.GetSecretKey(), licenceId);
      result.CreateRefreshToken(32);
      AddRefreshToken(result.RefreshToken, result.AdmSessionId, ipAddress);
      return result;
   }

   /// <summary>
   /// Lifetime is not validated, so an expired access token is accepted, but ValidateToken throws
   /// if the signature does not verify with the configured secret; the algorithm must also be
   /// HS256.
   /// </summary>
   public UserToken ExchangeRefreshToken(ExchangeRefreshToken exchangeRefreshToken, HostInfo hostInfo)
   {
      var tokenValidationParameters = new TokenValidationParameters
      {
         ValidateIssuerSigningKey = true,
         IssuerSigningKey = new SymmetricSecurityKey(Encoding.ASCII.GetBytes(_configurationService.GetSecretKey())),
         ValidateIssuer = false,
         ValidateAudience = false,
         ValidateLifetime = false
      };

      var claimsPrincipal = new JwtSecurityTokenHandler().ValidateToken(exchangeRefreshToken.AccessToken,
         tokenValidationParameters, out var securityToken);
      if (securityToken is not JwtSecurityToken jwtSecurityToken ||
          !jwtSecurityToken.Header.Alg.Equals("HS256", StringComparison.InvariantCultureIgnoreCase))
      {
         return null;
      }

      if (claimsPrincipal == null)
      {
         return null;
      }

      // The refresh token must be in the list, active, and belong to the same session as the
      // access token's adm_session_id claim; otherwise null is returned.
      if (HasValidRefreshToken(exchangeRefreshToken.RefreshToken,
             claimsPrincipal.FindFirst(claim => claim.Type == "adm_session_id")))
      {
         var claimUserId = claimsPrincipal.FindFirst(claim =>
            claim.Type == ClaimTypes.NameIdentifier);
         var claimIpAddress = claimsPrincipal.FindFirst(claim => claim.Type == "ip_address");
         var claimAdmSessionId = claimsPrincipal.FindFirst(claim => claim.Type == "adm_session_id");

         if (claimIpAddress != null && claimUserId != null && claimAdmSessionId != null &&
             int.TryParse(claimAdmSessionId.Value, out int admSessionId))
         {
            // Sprawdź IP
            if (claimIpAddress.Value == hostInfo.Ip)
            {
               // Czy istnieje Adm Session?
               if (!CheckAdmSession(admSessionId))
               {
                  throw new HttpResponseException("Brak sesji użytkownika", HttpStatusCode.Forbidden);
               }

               var result = CreateUserToken(claimUserId,
                  claimsPrincipal.FindFirst(claim => claim.Type == ClaimTypes.Name), claimsPrincipal.FindFirst(claim =>
                     claim.Type == "licence_id"), claimIpAddress.Value, hostInfo.Name, admSessionId);
               if (result != null)
               {
                  // Removing the old token only after the new pair is registered makes a repeated
                  // exchange with it fail the HasValidRefreshToken check.
                  RemoveRefreshToken(exchangeRefreshToken.RefreshToken);
                  return result;
               }
            }
            else
            {
               throw new HttpResponseException("Niepoprawny adres IP", HttpStatusCode.Forbidden);
            }
         }
      }

      return null;
   }

   /// <summary>
   /// A missing claim throws 403, a non-integer value is ignored; all refresh tokens of the session
   /// are dropped before its row is deleted.
   /// </summary>
   public void Logout(Claim claimAdmSessionId)
   {
      if (claimAdmSessionId == null)
      {
         throw new HttpResponseException("", HttpStatusCode.Forbidden);
      }

      if (int.TryParse(claimAdmSessionId.Value, out int admSessionId))
      {
         lock (_refreshTokens)
         {
            _refreshTokens.RemoveAll(token => token.AdmSessionId == admSessionId);
         }
         DeleteFromAdmSessionById(admSessionId);
      }
   }

   /// <summary>
   /// Matches SID without any PROGRAM filter and returns the first row's ID, or null when none
   /// matches.
   /// </summary>
   public int? getAdmSessionIdByCylaViaId(string cylaViaId)
   {
      var sql = "select ID from ADM_SESSION where SID=:SID";
      var parameters = new DBParameters();
      parameters.AddIn("SID", cylaViaId);
      var recordsAdmSession = _dbService.ExecuteQuery(sql, parameters);
      if (recordsAdmSession.Count > 0)
      {
         return recordsAdmSession[0].GetInt("ID");
      }

      return null;
   }

   private bool HasValidRefreshToken(string refreshToken, Claim claimAdmSessionId)
   {
      lock (_refreshTokens)
      {
         // Session ids are compared as text with the claim value; a null claim never matches.
         return _refreshTokens.Any(token => token.Token == refreshToken &&
            token.AdmSessionId.ToString() == claimAdmSessionId?.Value && token.Active);
      }
   }

   private void AddRefreshToken(string token, int admSessionId, string remoteIpAddress)
   {
      lock (_refreshTokens)
      {
         // Pruning on every add keeps the list from growing between timer ticks; the new token
         // carries a UTC time ten minutes ahead.
         _refreshTokens.RemoveAll(b => !b.Active);
         _refreshTokens.Add(new RefreshToken(token, DateTime.UtcNow.AddMinutes(10), admSessionId, remoteIpAddress));
      }
   }

   private void RemoveRefreshToken(string refreshToken)
   {
      lock (_refreshTokens)
      {
         // When nothing matches, Find yields null and Remove(null) returns false without changing
         // the list.
         _refreshTokens.Remove(_refreshTokens.Find(token => token.Token == refreshToken));
      }
   }

   /// <summary>
   /// Never returns false: each rejection is an exception, 403 with code 0 for a missing licence
   /// and code 1 for a user already logged in. Stale rows are purged first so they do not count,
   /// then sessionAction is applied, then the quota is checked.
   /// </summary>
   private bool CheckLicence(int? licenceId, bool reservation, int userId, SessionAction sessionAction)
   {
      if (!licenceId.HasValue)
      {
         throw new HttpResponseException("Brak licencji", HttpStatusCode.Forbidden, 0);
      }

      DeleteFromAdmSessionByExecDate();
      var licence = _licenceService.getLicenceById(licenceId.Value);
      if (licence == null)
      {
         throw new HttpResponseException("Brak licencji", HttpStatusCode.Forbidden, 0);
      }

      // Counts this program's sessions held by any user whose licence code has the given licence
      // type; CheckUserLoggedIn appends a per-user filter to it.
      var sql =
         "select Count(*) as CNT from ADM_SESSION s, ADM_LICENCJA_UZYTKOWNIK lu, ADM_LICENCJA_KOD lk where s.ID_ADM_UZYTKOWNIK=lu.ID_ADM_UZYTKOWNIK and lu.ID_ADM_LICENCJA_KOD=lk.id and lk.TYP_LICENCJI=:TYP_LICENCJI and Upper(s.PROGRAM) = Upper(:PROGRAM)";
      // DELETE drops the user's own sessions before counting so they can take over; NEW skips the
      // already-logged-in check; any other action refuses a user who already has a session.
      if (sessionAction == SessionAction.DELETE)
      {
         // usuń sesję użytkownika
         DeleteFromAdmSessionByUserId(userId);
      }
      else if (sessionAction != SessionAction.NEW)
      {
         // sprawdź czy użytkownik jest zalogowany
         CheckUserLoggedIn(licence.Type, userId, sql);
      }

      // sprawdź czy są wolne miejsca
      var sessionCount = GetSessionCount(licence.Type, licence.Count, sql);
      // Reserved users need only a free session slot; others must also leave room for users
      // holding reserved seats.
      if (!reservation)
      {
         CheckNotUsedLicences(licence.Id, licence.Count, sessionCount);
      }

      return true;
   }

   /// <summary>
   /// SID is a new GUID with hyphens stripped. START_DATE and EXEC_DATE use database time,
   /// ID_ADM_KOMPUTER is null when no computer has that network name, and the new ID comes back
   /// through the RETURNING clause or a 400 is thrown.
   /// </summary>
   private int CreateAdmSessionId(int userId, string userName, string ipAddress, string hostName)
   {
      var sql =
         "insert into ADM_SESSION (DATA, START_DATE, EXEC_DATE, SID, USERNAME, COMPUTER, IP, HOST, STYPE, ID_ADM_KOMPUTER, ID_ADM_UZYTKOWNIK, PROGRAM_ID, PROGRAM, PROJEKT_ID, PROJEKT, MAP_SID, PROGRAM_WERSJA) values(:DATA, (SELECT SYSDATE FROM DUAL), (SELECT SYSDATE FROM DUAL), :SID, :USERNAME, :COMPUTER, :IP, :HOST, :STYPE, (SELECT ID FROM ADM_KOMPUTER WHERE NAZWA_SIECIOWA=:HOST), :ID_ADM_UZYTKOWNIK, :PROGRAM_ID, :PROGRAM, :PROJEKT_ID, :PROJEKT, :MAP_SID, :PROGRAM_WERSJA) returning ID into :ID";
      var parameters = new DBParameters();
      parameters.AddIn("DATA", " ");
      parameters.AddIn("SID", Guid.NewGuid().ToString().Replace("-", ""));
      parameters.AddIn("USERNAME", userName);
      parameters.AddIn("COMPUTER", hostName);
      parameters.AddIn("IP", ipAddress);
      parameters.AddIn("HOST", hostName);
      parameters.AddIn("STYPE", 0);
      parameters.AddIn("ID_ADM_UZYTKOWNIK", userId);
      parameters.AddIn("PROGRAM_ID", 111);
      parameters.AddIn("PROGRAM", "FastWeb");
      parameters.AddIn("PROJEKT_ID", 222);
      parameters.AddIn("PROJEKT", "FastWeb");
      parameters.AddIn("MAP_SID", "");
      parameters.AddIn("PROGRAM_WERSJA", "1");
      _dbService.ExecuteNonQuery(sql, parameters, false, "ID", out var returningId);
      if (!returningId.HasValue)
      {
         throw new HttpResponseException(string.Format("Nie można zapisać tabeli {0}", "ADM_SESSION"),
            HttpStatusCode.BadRequest);
      }

      return returningId.Value;
   }

   private void DeleteFromAdmSessionById(int admSessionId)
   {
      var sql = "delete from ADM_SESSION where ID = :ID";
      var parameters = new DBParameters();
      parameters.AddIn("ID", admSessionId);
      _dbService.ExecuteNonQuery(sql, parameters, false);
   }

   private void DeleteFromAdmSessionByExecDate()
   {
      // 1/24/30 of a day is two minutes, twice the timer interval, so a session survives one
      // missed tick; only this program's rows are purged.
      var sql =
         "delete from ADM_SESSION where EXEC_DATE < SYSDATE - (1/24/30) and Upper(PROGRAM) = Upper(:PROGRAM)";
      var parameters = new DBParameters();
      parameters.AddIn("PROGRAM", "FastWeb");
      _dbService.ExecuteNonQuery(sql, parameters, false);
   }

   private void DeleteFromAdmSessionByUserId(int userId)
   {
      var sql =
         "delete from ADM_SESSION where ID_ADM_UZYTKOWNIK = :ID_ADM_UZYTKOWNIK and Upper(PROGRAM) = Upper(:PROGRAM)";
      var parameters = new DBParameters();
      parameters.AddIn("ID_ADM_UZYTKOWNIK", userId);
      parameters.AddIn("PROGRAM", "FastWeb");
      _dbService.ExecuteNonQuery(sql, parameters, false);
   }

   /// <summary>
   /// A count above zero means the user already has a session; getting no row at all is treated as
   /// a read failure with 400.
   /// </summary>
   private void CheckUserLoggedIn(int licenceType, int userId, string sql)
   {
      sql = sql + " and s.ID_ADM_UZYTKOWNIK=:ID_ADM_UZYTKOWNIK";
      var parameters = new DBParameters();
      parameters.AddIn("TYP_LICENCJI", licenceType);
      parameters.AddIn("PROGRAM", "FastWeb");
      parameters.AddIn("ID_ADM_UZYTKOWNIK", userId);
      var recordsAdmSession = _dbService.ExecuteQuery(sql, parameters);
      if (recordsAdmSession.Count > 0)
      {
         if (recordsAdmSession[0].GetInt("CNT", 0) > 0)
         {
            throw new HttpResponseException("Użytkownik jest już zalogowany", HttpStatusCode.Forbidden, 1);
         }
      }
      else
      {
         throw new HttpResponseException(string.Format("Nie można odczytać tabeli {0}", "ADM_SESSION"),
            HttpStatusCode.BadRequest);
      }
   }

   /// <summary>
   /// Example: licence count 5 with 5 counted sessions gives 5 &lt;= 5 and throws; with 4 sessions
   /// it returns 4.
   /// </summary>
   private int GetSessionCount(int licenceType, int licenceCount, string sql)
   {
      var sessionCount = 0;
      var parameters = new DBParameters();
      parameters.AddIn("TYP_LICENCJI", licenceType);
      parameters.AddIn("PROGRAM", "FastWeb");
      var recordsAdmSession = _dbService.ExecuteQuery(sql, parameters);
      if (recordsAdmSession.Count > 0)
      {
         sessionCount = recordsAdmSession[0].GetInt("CNT", 0);
         if (licenceCount <= sessionCount)
         {
            throw new HttpResponseException("Przekroczona ilość dostępnych sesji", HttpStatusCode.Forbidden);
         }
      }
      else
      {
         throw new HttpResponseException(string.Format("Nie można odczytać tabeli {0}", "ADM_SESSION"),
            HttpStatusCode.BadRequest);
      }

      return sessionCount;
   }

   /// <summary>
   /// Example: licence count 5, 2 reserved users and 2 sessions gives 5 &lt;= 4, so login proceeds;
   /// with 3 sessions 5 &lt;= 5 throws.
   /// </summary>
   private void CheckNotUsedLicences(int licenceId, int licenceCount, int sessionCount)
   {
      var sql =
         "select Count(*) as CNT from ADM_LICENCJA_UZYTKOWNIK where REZERWACJA = 1 and ID_ADM_LICENCJA_KOD = :ID_ADM_LICENCJA_KOD";
      var parameters = new DBParameters();
      parameters.AddIn("ID_ADM_LICENCJA_KOD", licenceId);
      var records = _dbService.ExecuteQuery(sql, parameters);
      if (records.Count > 0)
      {
         var licenceCountCheck = records[0].GetInt("CNT", 0);
         if (licenceCount <= licenceCountCheck + sessionCount)
         {
            throw new HttpResponseException("Przekroczona ilość dostępnych sesji", HttpStatusCode.Forbidden);
         }
      }
      else
      {
         throw new HttpResponseException(
            string.Format("Nie można odczytać tabeli {0}", "ADM_LICENCJA_UZYTKOWNIK"),
            HttpStatusCode.BadRequest);
      }
   }

   /// <summary>
   /// Timer do usuwania nieaktywnych tokenów
   /// </summary>
   private void SetTimer()
   {
      _timer.Elapsed += OnTimedEvent;
      _timer.AutoReset = true;
      _timer.Enabled = true;
   }

   /// <summary>
   /// Session ids are copied inside the lock and the update runs outside it, so request threads are
   /// not held up by the query. Touching EXEC_DATE keeps sessions with live refresh tokens out of
   /// the two-minute purge; a session with several tokens simply appears more than once in the IN
   /// list.
   /// </summary>
   private void OnTimedEvent(Object source, ElapsedEventArgs e)
   {
      List<int> list;
      lock (_refreshTokens)
      {
         _refreshTokens.RemoveAll(token => !token.Active);
         list = _refreshTokens.Select(token => token.AdmSessionId).ToList();
      }
      if (list.Count > 0)
      {
         var sql = $"update ADM_SESSION set EXEC_DATE = (SELECT SYSDATE FROM DUAL) where ID in ({string.Join(",", list)})";
         _dbService.ExecuteNonQuery(sql);
      }
   }

   /// <summary>
   /// Checks existence by ID for any program.
   /// </summary>
   private bool CheckAdmSession(int id)
   {
      var sql = "select ID from ADM_SESSION where ID = :ID";
      var parameters = new DBParameters();
      parameters.AddIn("ID", id);
      var records = _dbService.ExecuteQuery(sql, parameters);
      return records.Count > 0;
   }

   /// <summary>
   /// Only sessions whose PROGRAM is CYLAVIA, compared case-insensitively, satisfy this check.
   /// </summary>
   private bool CheckCylaViaSession(string id)
   {
      var sql = "select ID from ADM_SESSION where SID = :SID and Upper(PROGRAM) = Upper(:PROGRAM)";
      var parameters = new DBParameters();
      parameters.AddIn("SID", id);
      parameters.AddIn("PROGRAM", "CYLAVIA");
      var records = _dbService.ExecuteQuery(sql, parameters);
      return records.Count > 0;
   }
}
