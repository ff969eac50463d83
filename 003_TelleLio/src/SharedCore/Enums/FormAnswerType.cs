/*
 * Form answer kinds stored as long: None is 0, and 1 to 7 name the kinds of answer input.
 */
namespace SharedCore.Enums
{
    public enum FormAnswerType : long
    {
        None = 0,
        Text = 1,
        MultiSelect = 2,
        MultiSelectWithOther = 3,
        SingleSelect = 4,
        SingleSelectWithOther = 5,
        Date = 6,
        PhotoUpload = 7
    }
}
