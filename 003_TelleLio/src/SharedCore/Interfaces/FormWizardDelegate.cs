/*
 * Callbacks a form wizard screen implements so shared form code can render one page at a time.
 * That code clears the screen, adds title, text and question items, and shows or hides the next,
 * previous, save-and-exit and submit buttons. It also reports photo upload progress.
 * CurrentFormQuestionId and CurrentPageAnswer carry the current question and its answer between
 * the two sides.
 */
using System.Collections.Generic;
using SharedCore.Helpers;

namespace SharedCore.Interfaces;

public interface FormWizardDelegate
{
    long CurrentFormQuestionId { get; set; }

    List<string> CurrentPageAnswer { get; }
    
    void ClearScreen();

    void ExitWizard();
    
    void AddItem_Title(string pText);

    void AddItem_Text(string pText);

    /// <summary>
    /// There is one AddQuestionItem method for each FormAnswerType kind other than None.
    /// </summary>
    void AddQuestionItem_Text(string pTextPrompt, bool pShowRequired, 
        List<string> pAnswer);

    void AddQuestionItem_MultiSelect(string pTextPrompt, List<string> pOptions, 
        bool pShowRequired, List<string> pAnswer);

    void AddQuestionItem_MultiSelectOther(string pTextPrompt, List<string> pOptions, 
        bool pShowRequired, List<string> pAnswer);

    void AddQuestionItem_SingleSelect(string pTextPrompt, List<string> pOptions, 
        bool pShowRequired, List<string> pAnswer);

    void AddQuestionItem_SingleSelectOther(string pTextPrompt, List<string> pOptions, 
        bool pShowRequired, List<string> pAnswer);
    
    void AddQuestionItem_DatePicker(string pTextPrompt, bool pShowRequired, 
        List<string> pAnswer);

    /// <summary>
    /// Takes a photo count instead of an answer list, unlike the other question items.
    /// </summary>
    void AddQuestionItem_PhotoUploader(string pTextPrompt, bool pShowRequired, 
        long pNumberOfPhotos);

    void ToggleNextButton(bool pShow);

    void TogglePreviousButton(bool pShow);

    void ToggleSaveAndExitButton(bool pShow);
    
    void ToggleSubmitButton(bool pShow);
    
    void BeginUploadProgress();
    
    void ShowCurrentUploadProgress(double pCurrentProgress);
    
    void HideUploadProgress();
}
