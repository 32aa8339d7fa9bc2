/*
 * Contract for fetching a user's notes, returned as passports, either as a list or singly by id. A
 * single note may be null.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface INoteService
    {
        List<Passport> GetNotes(string passportTypeName, int passportId, int userId);
        Passport? GetNote(int id, int userId);
    }
}
