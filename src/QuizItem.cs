/*
 * Holds one quiz question: its 時代 and 部分 labels, question text, four choices, an Answer number, a
 * 難易度 number and an explanation, all fixed once constructed except SelectAnswer.
 */
namespace pelneza
{
    public class QuizItem
    {
        /// <summary>
        /// The single constructor assigns every property, so the "" defaults below are always
        /// replaced, by null too if null is passed.
        /// </summary>
        public int ID { get; init; }
        public string 時代 { get; init; } = "";
        public string 部分 { get; init; } = "";
        public string Question { get; init; } = "";
        public string Choice1 { get; init; } = "";
        public string Choice2 { get; init; } = "";
        public string Choice3 { get; init; } = "";
        public string Choice4 { get; init; } = "";
        /// <summary>
        /// The only property writable after construction; it holds 0 until other code sets it.
        /// </summary>
        public int SelectAnswer { get; set; } = 0;
        public int Answer { get; init; }
        public int 難易度 { get; init; }
        public string Explanation { get; init; } = "";

        /// <summary>
        /// クイズアイテムの完全なコンストラクタ
        /// </summary>
        public QuizItem(
            int id,
            string zidai,
            string section,
            string question,
            string choice1,
            string choice2,
            string choice3,
            string choice4,
            int answer,
            int nanido,
            string explanation)
        {
            ID = id;
            時代 = zidai;
            部分 = section;
            Question = question;
            Choice1 = choice1;
            Choice2 = choice2;
            Choice3 = choice3;
            Choice4 = choice4;
            SelectAnswer = 0; // デフォルト値を明示的にセット
            Answer = answer;
            難易度 = nanido;
            Explanation = explanation;
        }
    }
}
