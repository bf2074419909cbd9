/*
 * Upload file kinds numbered from 1, so the default value 0 matches no named member.
 */
namespace GarroTra.Core.Model
{
    public enum UploadFileTypes
    {
        Chat = 1,
        Avatar = 2,
        Feedback = 3,
        FAQ = 4,
        Notification = 5,
        contact = 6
    }
}
