/*
 * Read-only answer option with a title, correctness flag, ordinal and next-question ID, all
 * nullable.
 */
namespace Pelnetix.Models
{
    public interface IAnswer
    {
        public string? Title { get; }
        public bool? IsCorrectAnswer { get; }
        public string? NextQuestionID { get; }
        public string? Ordinal{ get; }
    }
}
