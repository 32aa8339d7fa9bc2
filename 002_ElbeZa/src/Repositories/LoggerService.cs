/*
 * Keeps timestamped log lines in one list that every method locks; Add stores nothing until
 * EnableLogger turns logging on, and Get returns a copy rather than the live list.
 */
namespace ElbeZa.Repositories
{
    /// <summary>
    /// Log lines kept in memory while logging is enabled; past the limit the oldest line goes.
    /// </summary>
    public class LoggerService : ILoggerService
    {
        private readonly List<string> _lines = new List<string>();
        private bool _enabled;
        private int _limit;

        public List<string> Get()
        {
            lock (_lines) return new List<string>(_lines);
        }

        public void Clear()
        {
            lock (_lines) _lines.Clear();
        }

        public void Add(string value)
        {
            lock (_lines)
            {
                if (!_enabled) return;
                _lines.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + value);
                // With limit 3 and three lines held, a fourth line makes the count 4 and
                // RemoveRange(0, 1) drops the oldest; a limit of 0 keeps nothing.
                if (_lines.Count > _limit) _lines.RemoveRange(0, _lines.Count - _limit);
            }
        }

        public void EnableLogger(bool enable, int limit)
        {
            lock (_lines)
            {
                _enabled = enable;
                _limit = limit;
                if (!enable) _lines.Clear();
            }
        }
    }
}
