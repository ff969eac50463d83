/*
 * Kinds of form item, stored as long and numbered 1 to 4.
 */
namespace SharedCore.Enums
{
    public enum FormQuestionType : long
    {
        Title = 1,
        Text = 2, 
        Question = 3,
        FollowUpQuestion = 4
    }
}
