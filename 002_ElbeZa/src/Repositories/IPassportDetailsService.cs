/*
 * Contract for reading a passport's detail fields for a user and saving them. The update receives
 * the note service as an argument and allows a null user id.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IPassportDetailsService
    {
        List<PassportDetail> GetPassportDetails(string passportTypeName, int id, int userId);
        Passport UpdatePassportDetails(string passportTypeName, int id, int? userId, List<PassportDetail> passportDetails, INoteService noteService);
    }
}
