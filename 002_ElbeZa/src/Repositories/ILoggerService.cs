/*
 * Contract for a string log that can be read, cleared, appended to, and turned on or off with a
 * limit.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface ILoggerService
    {
        List<string> Get();
        void Clear();
        void Add(string value);
        void EnableLogger(bool enable, int limit);
    }
}
