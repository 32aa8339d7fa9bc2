/*
 * Keeps a shared list of connected users with one entry per user id, where each user id is read
 * from the caller's claims. Each entry holds its connection id and any Oracle session ids attached
 * later. Every read and write of the list runs under one Mutex that is released in finally. Calls
 * whose claims yield no user id return without touching the list.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading;
using ElbeZa.Entities;
using ElbeZa.Helpers;

namespace ElbeZa.Services
{
    public class ConnectedUserService : IConnectedUserService
    {
        /// <summary>
        /// Each method takes and releases the Mutex on the same thread, as a Mutex requires, and
        /// finally releases it even when an exception is thrown.
        /// </summary>
        private readonly Mutex mutex = new Mutex();
        private readonly List<ConnectedUser> _connectedUsers = new List<ConnectedUser>();
        public void AddConnectedUser(ClaimsPrincipal claims, string connectionId) {
            var userId = Utils.GetUserIdFromClaims(claims);
            if (userId == null)
                return;

            this.mutex.WaitOne();
            try
            {
                var actualUserIndex = this._connectedUsers.FindIndex(connectedUser => connectedUser.UserId == userId.Value);
                // Reconnecting replaces the old entry: if connection A is stored, a new connection
                // B first removes A's entry, so a later close of A finds nothing to remove.
                if (actualUserIndex > -1)
                    this._connectedUsers.RemoveAt(actualUserIndex);

                this._connectedUsers.Add(new ConnectedUser(userId.Value, connectionId));
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }

        public void RemoveConnectedUser(ClaimsPrincipal claims, string connectionId) {
            var userId = Utils.GetUserIdFromClaims(claims);
            if (userId == null)
                return;

            this.mutex.WaitOne();
            try
            {
                // Only the entry of the closed connection goes: a connection that replaced it stays.
                var actualUserIndex = this._connectedUsers.FindIndex(connectedUser => connectedUser.UserId == userId.Value && connectedUser.ConnectionId == connectionId);
                if (actualUserIndex > -1)
                    this._connectedUsers.RemoveAt(actualUserIndex);
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }

        public ConnectedUser GetConnectedUserBySessionId(int sessionId) {
            this.mutex.WaitOne();
            try
            {
                // Returns null when no entry lists the session id.
                return this._connectedUsers.Find(connectedUser => connectedUser.OracleSessionIds.Contains(sessionId));
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }

        public void AddOracleSessionId(ClaimsPrincipal claims, int oracleSessionId) {
            var userId = Utils.GetUserIdFromClaims(claims);
            if (userId == null)
                return;

            this.mutex.WaitOne();
            try
            {
                var actualUser = this._connectedUsers.Find(connectedUser => connectedUser.UserId == userId);
                // A user without an entry is skipped, so the session id is dropped.
                if (actualUser != null)
                {
                    actualUser.AddOracleSessionId(oracleSessionId);
                }
            }
            finally
            {
                this.mutex.ReleaseMutex();
            }
        }
    }
}
