/*
 * Contract for reading, adding, replacing and deleting file attachments keyed by a passport type
 * name and record id. GetAttachmentData returns the file name through an out parameter.
 */
using ElbeZa.Entities;
using System.Data.SqlTypes;

namespace ElbeZa.Repositories
{
    public interface IAttachmentService
    {
        List<Attachment> GetAttachments(string passportTypeName, int id);
        byte[] GetAttachmentData(int id, out string fileName);
        bool AddAttachment(string nazwa_typu, int id, string fileName, byte[] data);
        void UpdateAttachment(int id, string fileName, byte[] data);
        bool DeleteAttachment(int id);
    }
}
