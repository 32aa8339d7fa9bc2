/*
 * Listens for Oracle change notifications on REST_NOTIFICATION and turns each inserted row into
 * cache resets and SignalR messages to clients. The constructor registers a query-based
 * OracleDependency once. Each later insert reaches ChangeEventHandler, which rereads the row by
 * ROWID, dispatches on NOTIFICATION_TYPE, deletes old rows and logs the result. SESSION_ID
 * identifies the session whose connected user is left out of some broadcasts. SCHEMAELEMENT_IDS
 * carries a comma-separated id list for clients or services.
 */
using ElbeZa.Entities;
using ElbeZa.Repositories;
using ElbeZa.Services;
using Microsoft.AspNetCore.SignalR;
using Oracle.ManagedDataAccess.Client;
namespace ElbeZa.Helpers
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Lets this service push messages to NotificationHub clients from outside the hub.
        /// </summary>
        private readonly IHubContext<NotificationHub> _hubContext;
        private readonly IConfigurationService _configurationService;
        private readonly IConnectedUserService _connectedUserService;
        private readonly IViewService _viewService;
        private readonly IDBService _dbService;
        private readonly IPaintTemplateService _paintTemplateService;
        private readonly IPassportTypeService _passportTypeService;
        private readonly IAdmSessionService _admSessionService;
        private readonly ILoggerService _loggerService;
        private readonly ICacheService _cacheService;

        public NotificationService(
             IHubContext<NotificationHub> hubContext,
             IConfigurationService configurationService,
             IConnectedUserService connectedUserService,
             IViewService viewService,
             IDBService dbService,
             IPaintTemplateService paintTemplateService,
             IPassportTypeService passportTypeService,
            IAdmSessionService admSessionService,
            ILoggerService loggerService,
            ICacheService cacheService)
        {
            _hubContext = hubContext;
            _configurationService = configurationService;
            _connectedUserService = connectedUserService;
            _viewService = viewService;
            _dbService = dbService;
            _paintTemplateService = paintTemplateService;
            _passportTypeService = passportTypeService;
            _admSessionService = admSessionService;
            _loggerService = loggerService;
            _cacheService = cacheService;

            // A registration failure is only logged; the service is still constructed but never
            // receives notifications.
            try
            {
                string dependencySQL = "select * from REST_NOTIFICATION";

                using (OracleConnection oConn = new OracleConnection(_configurationService.GetConnectionString()))
                {
                    OracleCommand oCmd = new OracleCommand(dependencySQL, oConn);
                    oConn.Open();

                    // The static port must be set before the OracleDependency is created, since
                    // the dependency is bound when constructed.
                    OracleDependency.Port = _configurationService.GetNotificationPort();
                    OracleDependency dependency = new OracleDependency(oCmd);
                    dependency.QueryBasedNotification = true;
                    // AddRowid makes each notification carry the changed row's ROWID, which the
                    // handler needs to reread the row.
                    oCmd.AddRowid = true;
                    // Not notified once and no timeout, so the registration keeps firing for every
                    // later change instead of expiring.
                    oCmd.Notification.IsNotifiedOnce = false;
                    oCmd.Notification.Timeout = 0;

                    dependency.OnChange += new OnChangeEventHandler(ChangeEventHandler);

                    // Executing the command is what registers the dependency with the database.
                    oCmd.ExecuteNonQuery();

                    _loggerService.Add("Notification registered");
                }
            }
            catch (Exception ex)
            {
                _loggerService.Add("Notification exception: " + Utils.ReadFullErrorMessage(ex));
            }
        }

        /// <summary>
        /// Only Insert notifications are handled, one detail row at a time; updates and deletes,
        /// including those caused by the pruning below, are ignored.
        /// </summary>
        private void ChangeEventHandler(object sender, OracleNotificationEventArgs args)
        {
            for (int i = 0; i < args.Details.Rows.Count; i++)
            {
                if (args.Info == OracleNotificationInfo.Insert)
                {
                    // These defaults stay when the row is no longer found: no session, empty ids,
                    // and type -1, which matches no case and logs as Unknown.
                    int? notificationSessionId = null;
                    string schemaElementIds = "";
                    int notificationType = -1;

                    string selectSQL = "select * from REST_NOTIFICATION where ROWID = :ROW_ID";
                    using (OracleConnection oConn = new OracleConnection(_configurationService.GetConnectionString()))
                    {
                        oConn.Open();
                        OracleCommand oCmd = new OracleCommand(selectSQL, oConn);
                        oCmd.BindByName = true;
                        // The Rowid column of the notification details identifies the inserted
                        // row.
                        oCmd.Parameters.Add("ROW_ID", args.Details.Rows[i]["Rowid"]);
                        OracleDataReader odr = oCmd.ExecuteReader();
                        try
                        {
                            if (odr.Read())
                            {
                                notificationSessionId = ConversionUtils.StringToInt(odr["SESSION_ID"].ToString());
                                schemaElementIds = odr["SCHEMAELEMENT_IDS"].ToString();
                                notificationType = ConversionUtils.StringToInt(odr["NOTIFICATION_TYPE"].ToString(), -1);
                            }
                        }
                        finally
                        {
                           // The reader is closed even if reading a column throws; the connection
                           // is disposed by the using block.
                           odr.Close();
                        }
                    }

                    // Distinct runs on the raw text before parsing and non-numeric pieces are
                    // skipped, so "5,7,5,x" gives [5, 7]; since int.TryParse accepts surrounding
                    // spaces, "5, 5" gives [5, 5].
                    var ids = schemaElementIds.Split(',')
                     .Distinct()
                     .Where(id => int.TryParse(id, out _))
                     .Select(id => Convert.ToInt32(id))
                     .ToList();

                    switch (notificationType)
                    {
                        case 1: // Elementy graficzne
                            // With no session id nothing is sent. Otherwise every client except
                            // the session's connected user gets the raw id string, or all clients
                            // if that session has no connected user.
                            if (notificationSessionId is not null)
                            {
                                var connectedUser = _connectedUserService.GetConnectedUserBySessionId((int)(notificationSessionId));
                                if (connectedUser is not null)
                                    _hubContext.Clients.AllExcept(connectedUser.ConnectionId).SendAsync("ReloadMap", schemaElementIds);
                                else
                                    _hubContext.Clients.All.SendAsync("ReloadMap", schemaElementIds);
                            }
                            break;
                        case 2: // Warstwy na podstawie widoku
                            // Both caches are cleared before clients are told, so any reload they
                            // trigger reads fresh data.
                            _paintTemplateService.ClearPaintTemplate();
                            _viewService.ClearLayerNrsByView();
                            // Sends the parsed ids, so duplicates and non-numeric pieces are gone,
                            // unlike case 1, which forwards the raw string.
                            _hubContext.Clients.All.SendAsync("ReloadPaintTemplate", string.Join(",", ids.ToArray()));
                            break;
                        case 3: // Definicja widoku
                            // Only the view cache is dropped; no client is notified.
                            _viewService.ClearViews();
                            break;
                        case 4: // Uprawnienia
                            // Rereads the licence data, then tells all clients to reload the map
                            // with an empty id list.
                            _dbService.ReadAdmLicence();
                            _hubContext.Clients.All.SendAsync("ReloadMap", "");
                            break;
                        case 5: // Uprawnienia do typów paszportów
                            // Treats the whole raw text as one schema type id rather than a list.
                            var schemaTypeId  = ConversionUtils.StringToInt(schemaElementIds);
                            _passportTypeService.ClearPassportTypes(schemaTypeId);
                            break;
                        case 6: // Atrybuty graficze
                            _paintTemplateService.ClearPaintTemplate();
                            // Maps schema element ids to passport type ids and skips ids with no
                            // passport type, e.g. [5, 7] where only 7 has passport type 12 sends
                            // "12".
                            var passportTypeIds = ids
                                .Select(schemaelementId => _passportTypeService.GetPassportTypeBySchemaTypeId(schemaelementId))
                                .Where(passportType => passportType != null)
                                .Select(passportType => passportType.Id)
                                .ToArray();
                            _hubContext.Clients.All.SendAsync("ReloadPaintTemplate", string.Join(",", passportTypeIds));
                            break;
                        case 7: // Usunięcie sesji
                            // Revokes every listed id as a session.
                            ids.ForEach((data) =>
                            {
                                _admSessionService.revokeAdmSession(data);
                            });
                            break;
                        case 8: // Zmiana zdjęć
                            // Same targeting as case 1 but with no payload; without a session id
                            // nothing is sent.
                            if (notificationSessionId is not null)
                            {
                                var connectedUser = _connectedUserService.GetConnectedUserBySessionId((int)(notificationSessionId));
                                if (connectedUser is not null)
                                    _hubContext.Clients.AllExcept(connectedUser.ConnectionId).SendAsync("ReloadPictures");
                                else
                                    _hubContext.Clients.All.SendAsync("ReloadPictures");
                            }
                            break;
                        case 9: // Restart aplikacji
                            // Clears the global caches through the cache service; clients are not
                            // notified.
                            _cacheService.ClearAll();
                            break;
                    }

                    // 1/24/6 of a day is ten minutes, so rows older than that are deleted. This
                    // runs after every inserted row, even one of unknown type.
                    selectSQL = "delete from REST_NOTIFICATION where NOTIFICATION_DATE < SYSDATE - (1/24/6)";
                    using (OracleConnection oConn = new OracleConnection(_configurationService.GetConnectionString()))
                    {
                        oConn.Open();
                        OracleCommand oCmd = new OracleCommand(selectSQL, oConn);
                        oCmd.ExecuteNonQuery();
                    }

                    // Logs the readable type name with the parsed ids, not the raw string.
                    _loggerService.Add("Notification: " + NotificationTypeToString(notificationType) + "; " + string.Join(",", ids.ToArray()));
                }
            }
        }

        /// <summary>
        /// Readable labels for the same codes the handler switches on; any other value, including
        /// the default -1, gives "Unknown".
        /// </summary>
        private string NotificationTypeToString(int notificationType)
        {
            switch (notificationType)
            {
                case 1: return "Elementy graficzne";
                case 2: return "Warstwy na podstawie widoku";
                case 3: return "Definicja widoku";
                case 4: return "Uprawnienia";
                case 5: return "Uprawnienia do typów paszportów";
                case 6: return "Atrybuty graficze";
                case 7: return "Usunięcie sesji";
                case 8: return "Zmiana zdjęć";
                case 9: return "Restart aplikacji";
                default: return "Unknown";
            } 
        }
    }
}
