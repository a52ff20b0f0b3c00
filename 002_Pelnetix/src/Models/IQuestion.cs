/*
 * Describes a question with an id, a title, an explanation and a replaceable array of answers. It
 * adds two default-implemented helpers. One builds a JSON-style fragment keyed by id and title
 * that lists each answer title with an empty value. The other turns an answer index into a letter
 * label.
 */
namespace Pelnetix.Models
{
    public interface IQuestion
    {
        string QuestionID { get; }

        string QuestionTitle { get; }

        string AnswerExplanation { get; }

        IAnswer[] Answers { get; set; }

        object Clone();

        /// <summary>
        /// Builds a fragment, not a full JSON document. For id q1, title T and answers X and Y, it
        /// yields "q1":{"T":{"X" : "","Y" : ""}}. An empty Answers array gives "q1":{"T":{}}.
        /// Values are joined in as raw text.
        /// </summary>
        public string GetJSONString()
        {
            string jsonString = "";
            jsonString += "\"" + this.QuestionID + "\":{";
            jsonString += "\"" + this.QuestionTitle + "\":{";
            int indexI = 0;
            foreach (IAnswer answer in this.Answers)
            {
                jsonString += "\"" + answer.Title + "\" : \"\"";
                // A comma follows every answer except the last, so the final entry has no trailing
                // separator.
                jsonString += (indexI != this.Answers.Length - 1 ? "," : "");

                indexI++;
            }

            jsonString += "}}";
            return jsonString;
        }

        /// <summary>
        /// Indexes 0 to 9 map to the labels A. through J. Any other value, including negatives and
        /// 10 or more, falls back to A. the same as index 0.
        /// </summary>
        public static string OrdinalForInt(int i)
        {
            string ordinal = "A.";

            switch(i)
            {
                case 0:
                    ordinal = "A.";
                    break;
                case 1:
                    ordinal = "B.";
                    break;
                case 2:
                    ordinal = "C.";
                    break;
                case 3:
                    ordinal = "D.";
                    break;
                case 4:
                    ordinal = "E.";
                    break;
                case 5:
                    ordinal = "F.";
                    break;
                case 6:
                    ordinal = "G.";
                    break;
                case 7:
                    ordinal = "H.";
                    break;
                case 8:
                    ordinal = "I.";
                    break;
                case 9:
                    ordinal = "J.";
                    break;
                default:
                    ordinal = "A.";
                    break;
            }

            return ordinal;
        }
    }
}
