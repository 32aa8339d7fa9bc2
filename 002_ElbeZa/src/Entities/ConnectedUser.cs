/*
 * Tracks one client connection: the user id, the hub connection id that NotificationService uses
 * to exclude it, and a capped, duplicate-free list of Oracle session ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElbeZa.Entities
{
    public class ConnectedUser
    {
        public int UserId {  get; set; }
        public string ConnectionId { get; set; }
        public List<int> OracleSessionIds { get; set; }
        public ConnectedUser(int userId, string connectionId)
        {
            UserId = userId;
            ConnectionId = connectionId;
            OracleSessionIds = new List<int>();
        }

        public void AddOracleSessionId(int id)
        {
            // The cap check runs before the duplicate check, so adding an id already present at
            // 100 entries still evicts the oldest one.
            if (OracleSessionIds.Count >= 100) // zabezpieczenie na wypadek sytuacji, kiedy klient nie wysyła requestów GetAdmSession i revokeAdmSession
                OracleSessionIds.RemoveAt(0);
            if (!OracleSessionIds.Contains(id))
                OracleSessionIds.Add(id);
        }

        public void RemoveOracleSessionId(int id)
        {
            // Only the first match is removed; an unknown id changes nothing.
            OracleSessionIds.Remove(id);
        }
    }
}
