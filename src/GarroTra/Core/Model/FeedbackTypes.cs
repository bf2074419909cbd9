/*
 * Kinds of feedback: none, received, refused, or carrying data.
 */
namespace GarroTra.Core.Model
{
    public enum FeedbackTypes
    {
        None = 0,
        Received = 1,
        Refuse = 2,
        Data = 3
    }
}
