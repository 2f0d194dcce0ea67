/*
 * Holds a settable title string and a settable category string.
 */
namespace pelneza.EraQuiz
{
    public class SectionInfo
        {
        public string  Title   { get; set; }
        public string  Category { get; set; }
        }
}
